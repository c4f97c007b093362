/*
 * Checks the coin flip at a table through the Play host, and CoinFlipRules.Resolve directly; a
 * winning bet returns 1.9 times its stake.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NorvaDor.Tests
{
    public class CoinFlipTests
    {
        [Fact]
        public void TailsBetsAtTheTableSettleOnARealRandomSide()
        {
            Play.Fresh(2000);
            var table = Play.Build("Coin Flip Table");
            Play.Look(table);
            Play.Sit();
            var sides = new HashSet<string>();
            // The side is random, so rounds repeat, at most 30, until both have come up.
            for (int round = 0; round < 30 && sides.Count < 2; round++)
            {
                int before = Play.Coins;
                Play.Shown.Clear();
                Play.Use(alt: true);
                Assert.True(Play.Saw("Viking bets Tails"));
                Assert.Equal(before - 50, Play.Coins);
                Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
                bool tails = Play.Saw("The coin lands on Tails! Winners: Viking.");
                Assert.True(tails || Play.Saw("The coin lands on Heads! Losers: Viking."));
                // Alt-use bets 50 on Tails; a win returns 50 × 1.9 = 95, so coins end 45 up, and a
                // loss leaves them 50 down.
                Assert.Equal(tails ? before + 45 : before - 50, Play.Coins);
                sides.Add(tails ? "Tails" : "Heads");
            }
            Assert.Equal(2, sides.Count);
        }

        [Fact]
        public void ResolvePaysMatchingSidesAndNamesWinnersAndLosers()
        {
            var bets = new List<CoinFlipBet>
            {
                new CoinFlipBet { Peer = 1, Name = "Ana", Heads = true, Bet = 50 },
                new CoinFlipBet { Peer = 2, Name = "Bo", Heads = false, Bet = 50 },
                new CoinFlipBet { Peer = 3, Name = "Cy", Heads = true, Bet = 30 },
            };
            var result = CoinFlipRules.Resolve(bets, true, 1.9f);
            Assert.Equal(new[] { 95, 0, 57 }, result.Payments.Select(p => p.Payout));
            // Notes give the net: 95 - 50 = 45 and 57 - 30 = 27.
            Assert.Equal(new[] { "You won 45 coins!", "You lost 50 coins.", "You won 27 coins!" }, result.Payments.Select(p => p.Note));
            Assert.Equal("The coin lands on Heads! Winners: Ana, Cy. Losers: Bo.", result.Announcement);
            // With no winners, the Winners part is left out of the announcement.
            Assert.Equal("The coin lands on Tails! Losers: Ana.", CoinFlipRules.Resolve(bets.Take(1).ToList(), false, 1.9f).Announcement);
        }
    }
}
