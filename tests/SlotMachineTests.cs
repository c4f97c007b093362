/*
 * Drives the slot machine: the idle jingle near a player, one spin's stake, jackpot growth and
 * payout, and a jackpot armed from the console that pays a share of the pot for one spin only.
 * PaytablePaysTriplesAndExactlyTwoStags checks SlotRules.PayoutMultiplier and
 * SlotRules.ReelForRoll directly.
 */
using Xunit;

namespace NorvaDor.Tests
{
    public class SlotMachineTests
    {
        static UnityEngine.GameObject SeatedAtSlots()
        {
            Play.Fresh(2000);
            var machine = Play.Build("Slot Machine");
            Play.Look(machine);
            Play.Sit();
            return machine;
        }

        [Fact]
        public void AnIdleMachinePlaysAJingleToAPlayerNearby()
        {
            Play.Fresh();
            Play.Build("Slot Machine");
            Play.Wait(20f);
            // An idle machine near the player logs a jingle sound within 20 seconds.
            Assert.Matches(@"\[sound\] casino_jingle_\d+ at", string.Join("\n", Play.Shown));
        }

        [Fact]
        public void SpinStakesTheBetPaysThePaytableAndGrowsTheJackpot()
        {
            SeatedAtSlots();
            long pot = GlobalJackpot.Value;
            Play.Use();
            // The bet is 10: 2000 becomes 1990.
            Assert.Equal(1990, Play.Coins);
            Assert.Equal(pot + 100 * CasinoPlugin.SlotsJackpotPerSpin.Value, GlobalJackpot.Value);
            Play.Wait(CasinoPlugin.SpinSeconds.Value + 1);
            string note = Play.Shown.Find(s => s.Contains("You won") || s.Contains("You lost"));
            Assert.NotNull(note);
            // The "You won" figure is the gain over the stake, so the end balance is 2000 plus
            // that, or 2000 - 10 on a loss.
            int net = note.Contains("You lost") ? -10 : int.Parse(System.Text.RegularExpressions.Regex.Match(note, @"You won (\d+)").Groups[1].Value);
            Assert.Equal(2000 + net, Play.Coins);
        }

        [Fact]
        public void ArmedJackpotHitsThreeOdinsAndPaysTheBetsShareOfThePot()
        {
            var machine = SeatedAtSlots();
            Play.Console("casino_jackpot add 5000");
            Assert.True(Play.Saw("Added 5000 coins to that machine's jackpot."));
            // A non-number amount only prints usage.
            Play.Console("casino_jackpot add lots");
            Assert.True(Play.Saw("Usage: casino_jackpot add <coins>"));
            // With no arguments the command arms the next spin; ForceJackpot is false again after
            // it.
            Play.Console("casino_jackpot");
            Play.Look(machine);
            Play.Use();
            long pot = GlobalJackpot.Value;
            Play.Wait(CasinoPlugin.SpinSeconds.Value + 1);
            // Integer division truncates: a pot of 600000 gives 600000 × 10 / 500 / 100 = 120. The
            // pot drops by share × 100, and 2490 is 250 × 10 less the stake.
            long share = pot * 10 / 500 / 100;
            Assert.True(Play.Saw("JACKPOT! Three Odin! You won " + (2490 + share).ToString("N0") + " coins, " + share.ToString("N0") + " of it from the jackpot!"));
            Assert.Equal(pot - share * 100, GlobalJackpot.Value);
            Assert.False(SlotMachine.ForceJackpot);

            Play.Shown.Clear();
            // A second spin no longer hits the jackpot.
            Play.Use();
            Play.Wait(CasinoPlugin.SpinSeconds.Value + 1);
            Assert.False(Play.Saw("from the jackpot"));
        }

        [Fact]
        public void PaytablePaysTriplesAndExactlyTwoStags()
        {
            // Three of symbol 4 pay 250 and three of 0 pay 4; exactly two of symbol 0 pay 2, while
            // a pair of 1s pays nothing.
            Assert.Equal(250, SlotRules.PayoutMultiplier(new[] { 4, 4, 4 }));
            Assert.Equal(4, SlotRules.PayoutMultiplier(new[] { 0, 0, 0 }));
            Assert.Equal(2, SlotRules.PayoutMultiplier(new[] { 0, 3, 0 }));
            Assert.Equal(0, SlotRules.PayoutMultiplier(new[] { 1, 1, 0 }));
            // Roll boundaries: 10 gives symbol 0, 11 gives 1, and 31 gives 4.
            Assert.Equal(0, SlotRules.ReelForRoll(10));
            Assert.Equal(1, SlotRules.ReelForRoll(11));
            Assert.Equal(4, SlotRules.ReelForRoll(31));
        }
    }
}
