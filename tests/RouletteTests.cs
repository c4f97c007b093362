/*
 * Plays roulette through the seated betting panel: placing chips up to the per-bet cap, settling
 * on the pocket read back from the shown text, not replaying a spin that finished while the player
 * was away, and refusing a chip without coins. The last test checks RouletteRules directly,
 * covering which pockets each bet wins and its return multiples.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorvaDor.Tests
{
    public class RouletteTests
    {
        [Fact]
        public void ChipsPlacedOnThePanelAreSettledOnTheSpunPocket()
        {
            Play.Fresh(1000);
            var table = Play.Build("Roulette Table");
            Play.Look(table);
            Play.Sit();
            Play.Use();
            // Each click places one 10-coin chip on that bet.
            foreach (var label in new[] { "17", "Red", "Odd", "1st 12" }) StandIn.Ui.Click(label);
            // One click more than the cap on 0, so the last chip is refused and returned.
            for (int i = 0; i <= CasinoPlugin.RouletteMaxChips.Value; i++) StandIn.Ui.Click("0");
            Play.Step();
            Assert.True(Play.Saw("That's the most chips allowed on one bet. Chip returned."));
            // Four single chips plus the capped zero bet, 10 coins each.
            Assert.Equal(1000 - 10 * (4 + CasinoPlugin.RouletteMaxChips.Value), Play.Coins);
            StandIn.Ui.Click("Close");
            // The betting window, plus time for the spin to finish.
            Play.Wait(CasinoPlugin.RouletteBetSeconds.Value + 15);
            // The pocket is read from the last "The ball lands on" line.
            int n = int.Parse(Regex.Match(Play.Shown.Last(s => s.Contains("The ball lands on")), @"lands on (\d+)").Groups[1].Value);
            var bets = new[] { 17, RouletteRules.Red, RouletteRules.Odd, RouletteRules.Dozen1 };
            // ReturnMultiple includes the stake, so each winning 10-coin chip returns 10 ×
            // multiple, and the chips on 0 return 36 each.
            int back = bets.Where(b => RouletteRules.Wins(b, n)).Sum(b => 10 * RouletteRules.ReturnMultiple(b))
                     + (n == 0 ? 10 * CasinoPlugin.RouletteMaxChips.Value * 36 : 0);
            // Owed is added because winnings that don't fit in the pack are held rather than paid
            // in.
            Assert.Equal(1000 - 10 * (4 + CasinoPlugin.RouletteMaxChips.Value) + back, Play.Coins + CoinUtil.Owed(Play.Player));
            Assert.Contains("Last number: " + RouletteRules.Call(n), Play.Look(table));
        }

        [Fact]
        public void ASpinFinishedWhileThePlayerWasAwayIsNotReplayedOnReturn()
        {
            Play.Fresh(1000);
            var table = Play.Build("Roulette Table");
            Play.Look(table);
            Play.Sit();
            Play.Use();
            StandIn.Ui.Click("Red");
            StandIn.Ui.Click("Close");
            // Stands up and walks 60 units away before the spin happens.
            Play.Player.AttachStop();
            Play.Goto(0f, 60f);
            Play.Wait(CasinoPlugin.RouletteBetSeconds.Value + 15);
            Assert.True(Play.Saw("No more bets!"));
            Play.Shown.Clear();
            Play.Goto(0f, 0f);
            Play.Wait(10f);
            // No coin sound on return shows that the finished spin isn't replayed.
            Assert.False(Play.Saw("[sound] sfx_coins_placed"));
        }

        [Fact]
        public void AChipNeedsItsCoins()
        {
            // 5 coins is less than one 10-coin chip.
            Play.Fresh(5);
            var table = Play.Build("Roulette Table");
            Play.Look(table);
            Play.Sit();
            Play.Use();
            StandIn.Ui.Click("Red");
            Assert.True(Play.Saw("You need 10 coins for a chip."));
            StandIn.Ui.Click("Close");
        }

        [Fact]
        public void BetsCoverTheirPocketsAndZeroLosesEveryOutsideBet()
        {
            // 0 wins only for the straight bet on 0; every bet index from Red up to BetCount - 1
            // loses there.
            Assert.True(RouletteRules.Wins(0, 0));
            for (int bet = RouletteRules.Red; bet < RouletteRules.BetCount; bet++) Assert.False(RouletteRules.Wins(bet, 0));
            Assert.True(RouletteRules.Wins(RouletteRules.Red, 1) && RouletteRules.Wins(RouletteRules.Black, 2));
            Assert.True(RouletteRules.Wins(RouletteRules.Low, 18) && RouletteRules.Wins(RouletteRules.High, 19));
            // The second dozen starts at 13, and the first column ends at 34, not 35.
            Assert.True(RouletteRules.Wins(RouletteRules.Dozen1 + 1, 13) && !RouletteRules.Wins(RouletteRules.Dozen1 + 1, 12));
            Assert.True(RouletteRules.Wins(RouletteRules.Column1, 34) && !RouletteRules.Wins(RouletteRules.Column1, 35));
            // Every pocket from 1 to 36 is in exactly one dozen and one column, and is exactly one
            // of red or black.
            for (int pocket = 1; pocket <= 36; pocket++)
            {
                Assert.Equal(1, Enumerable.Range(RouletteRules.Dozen1, 3).Count(b => RouletteRules.Wins(b, pocket)));
                Assert.Equal(1, Enumerable.Range(RouletteRules.Column1, 3).Count(b => RouletteRules.Wins(b, pocket)));
                Assert.NotEqual(RouletteRules.Wins(RouletteRules.Red, pocket), RouletteRules.Wins(RouletteRules.Black, pocket));
            }
            // Straight 36, even-money bets 2, dozens and columns 3, stake included.
            Assert.Equal(new[] { 36, 2, 2, 3, 3 }, new[] { 36, RouletteRules.Red, RouletteRules.High, RouletteRules.Dozen1, RouletteRules.Column1 + 2 }.Select(RouletteRules.ReturnMultiple));
            Assert.False(RouletteRules.Valid(RouletteRules.BetCount));
        }
    }
}
