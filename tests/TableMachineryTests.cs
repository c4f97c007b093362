/*
 * Every test builds a coin flip table with a 50-coin stake that wins 45, and reads the hover text
 * and captured messages. A House Bank is filled through the text prompt, and H at the table
 * switches the house to the bank. The bank holds the stake and the top prize while a hand is open,
 * and winnings past the pack limit are held until J collects them.
 */
using UnityEngine;
using Xunit;

namespace NorvaDor.Tests
{
    /// <summary>Seats, stakes, countdown, payouts, the house bank and held winnings, played at the
    /// coin flip table as a person would in the example.</summary>
    public class TableMachineryTests
    {
        static GameObject SeatedAtCoinFlip(int coins)
        {
            Play.Fresh(coins);
            var table = Play.Build("Coin Flip Table");
            Play.Look(table);
            Play.Sit();
            return table;
        }

        [Fact]
        public void StakeNeedsASeatAndEnoughCoins()
        {
            Play.Fresh(30);
            var table = Play.Build("Coin Flip Table");
            Play.Look(table);
            Play.Use();
            // Use without a seat is refused.
            Assert.True(Play.Saw("Take a seat at the table to play."));
            Play.Sit();
            Play.Use();
            // 30 is below the 50 stake, so nothing is taken.
            Assert.True(Play.Saw("You need 50 coins to play."));
            Assert.Equal(30, Play.Coins);
        }

        [Fact]
        public void StakeIsTakenARepeatIsRefundedAndTheHandIsPaidAfterTheCountdown()
        {
            var table = SeatedAtCoinFlip(1000);
            Play.Use();
            // A second join refunds the stake, leaving only one stake taken: 950.
            Play.Use(alt: true);
            Assert.True(Play.Saw("You're already in this hand, stake returned."));
            Assert.Equal(950, Play.Coins);
            Assert.Contains("In this hand: 1", Play.Look(table));
            Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
            Assert.True(Play.Saw("Flip in 1..."));
            // A win returns the stake plus 45: 950 + 95 = 1045.
            Assert.Equal(Play.Saw("You won 45 coins!") ? 1045 : 950, Play.Coins);
            Assert.True(Play.Saw("You won 45 coins!") || Play.Saw("You lost 50 coins."));
        }

        [Fact]
        public void BankBacksATableItsBuilderSwitchesToIt()
        {
            Play.Fresh(1000);
            var table = Play.Build("Coin Flip Table");
            Play.Goto(4f, 0f);
            var bank = Play.Build("House Bank");
            Play.Look(bank);
            Play.Use();
            // Typing answers the bank's deposit prompt: 1000 - 40 = 960.
            Play.Type("40");
            Assert.Equal(960, Play.Coins);
            Assert.Contains("Balance: 40 coins", Play.Look(bank));

            Play.Goto(0f, 0f);
            Play.Look(table);
            // A balance of 40 can't cover a 45 win, so the switch is refused.
            Play.Key(KeyCode.H);
            Assert.True(Play.Saw("it needs 45 free coins to cover a win"));
            Play.Look(bank);
            Play.Use();
            // Topping up by 460 brings the balance to 500.
            Play.Type("460");
            Play.Look(table);
            Play.Key(KeyCode.H);
            Assert.Contains("House: the bank", Play.Look(table));

            Play.Sit();
            // The 50 stake goes into the bank (550), and 95, the stake plus the win, is held while
            // the hand is open.
            Play.Use();
            string held = Play.Look(bank);
            Assert.Contains("Balance: 550 coins", held);
            Assert.Contains("Held for hands in play: 95", held);
            Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
            string after = Play.Look(bank);
            // A win pays 95 out of the bank: 550 - 95 = 455.
            Assert.Contains(Play.Saw("You won 45 coins!") ? "Balance: 455 coins" : "Balance: 550 coins", after);
            Assert.DoesNotContain("Held", after);
        }

        [Fact]
        public void BankCannotBeRemovedUntilItIsEmpty()
        {
            Play.Fresh(1000);
            var bank = Play.Build("House Bank");
            Play.Look(bank);
            Play.Use();
            Play.Type("300");
            Assert.False(Play.Player.RemovePiece(bank.GetComponent<Piece>()));
            Assert.True(Play.Saw("Empty the bank before removing it."));
            // The alt use withdraws; once the empty answer has been given the bank is empty and
            // removal succeeds.
            Play.Use(alt: true);
            Play.Type("");
            Assert.True(Play.Player.RemovePiece(bank.GetComponent<Piece>()));
        }

        [Fact]
        public void BankRefusesABetItCannotCover()
        {
            Play.Fresh(1000);
            var table = Play.Build("Coin Flip Table");
            Play.Goto(4f, 0f);
            var bank = Play.Build("House Bank");
            Play.Look(bank);
            Play.Use();
            // 45 just covers a win, so the switch is accepted; withdrawing 10 then leaves 35.
            Play.Type("45");
            Play.Look(table);
            Play.Key(KeyCode.H);
            Play.Look(bank);
            Play.Use(alt: true);
            Play.Type("10");
            Play.Goto(0f, 0f);
            Play.Look(table);
            Play.Sit();
            Play.Use();
            Assert.True(Play.Saw("The house can't cover that bet: its top prize is 95 coins. Stake returned."));
            // 1000 - 45 deposited + 10 withdrawn = 965; the refused stake was returned.
            Assert.Equal(965, Play.Coins);
            Assert.DoesNotContain("Held", Play.Look(bank));
        }

        [Fact]
        public void WinningsThatDoNotFitAreHeldAndCollectedWithJ()
        {
            var table = SeatedAtCoinFlip(2990);
            // The pack holds 3000 coins; a win on 2990 - 50 = 2940 returns 95, making 3035, so 35
            // can't fit. Up to 30 rounds are tried until a win happens.
            for (int round = 0; round < 30 && !Play.Saw("didn't fit in your pack"); round++)
            {
                Play.SetCoins(2990);
                Play.Use();
                Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
            }
            Assert.Equal(3000, Play.Coins);
            long owed = CoinUtil.Owed(Play.Player);
            Assert.True(owed > 0);
            Assert.Contains("Winnings waiting: " + owed, Play.Look(table));
            // Joining again takes 50 (3000 becomes 2950) so there is room; J then collects owed
            // coins only up to the pack limit, e.g. 2950 + 35 = 2985.
            Play.Use();
            Play.Key(KeyCode.J);
            Assert.True(Play.Saw("Collected "));
            Assert.Equal(System.Math.Min(3000, 2950 + owed), Play.Coins);
        }
    }
}
