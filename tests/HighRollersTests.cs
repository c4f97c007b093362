/*
 * Checks the High Rollers' board and its console commands through the Play host, and
 * HighRollerList directly. The list holds one best win per name, case ignored, highest first, up
 * to Max entries.
 */
using System.Linq;
using Xunit;

namespace NorvaDor.Tests
{
    public class HighRollersTests
    {
        [Fact]
        public void ABigWinGoesOnTheBoardAndTheConsoleShowsAddsAndWipesIt()
        {
            Play.Fresh(100);
            // The board is cleared first so earlier wins don't show.
            Play.Console("casino_highrollers clear");
            var board = Play.Build("High Rollers' Board");
            Play.Goto(3f, 0f);
            var slots = Play.Build("Slot Machine");
            Play.Look(slots);
            Play.Sit();
            Play.Console("casino_jackpot");
            Play.Use();
            Play.Wait(CasinoPlugin.SpinSeconds.Value + 1);
            // Board lines read rank, the name in yellow, coins with thousands separators, then the
            // game.
            Assert.Matches(@"1\. <color=yellow>Viking</color>  [\d,]+ coins  \(Slot Machine\)", Play.Look(board));

            Play.Console("casino_highrollers add 99999 Astrid");
            // Coins that don't parse as a number give the usage line.
            Play.Console("casino_highrollers add many Bjorn");
            Assert.True(Play.Saw("Usage: casino_highrollers add <coins> <name>"));
            Play.Shown.Clear();
            Play.Console("casino_highrollers");
            Assert.Equal("[console] 1. Astrid  99,999  (Console)", Play.Shown[0]);
            Assert.StartsWith("[console] 2. Viking", Play.Shown[1]);
            Play.Console("casino_highrollers clear");
            Assert.DoesNotContain("Astrid", Play.Look(board));
            Play.Console("casino_highrollers");
            Assert.True(Play.Saw("No wins on the board yet."));
        }

        [Fact]
        public void SoundCommandsListAndPlayTheGamesSoundPrefabs()
        {
            Play.Fresh();
            Play.Console("casino_sounds coin");
            Assert.True(Play.Saw("[console] sfx_coins_pile_placed, sfx_coins_placed"));
            Play.Console("casino_sound sfx_lever");
            Assert.True(Play.Saw("[sound] sfx_lever"));
            Play.Console("casino_sound no_such_sound");
            Assert.True(Play.Saw("No prefab called no_such_sound"));
            Play.Console("casino_sound");
            Assert.True(Play.Saw("Usage: casino_sound <name> (while in a world)"));
        }

        [Fact]
        public void TheListKeepsTheBestWinPerNameHighestFirstAndTrimsToMax()
        {
            var list = new HighRollerList();
            Assert.True(list.Offer("Ana", 300, "Slots"));
            Assert.True(list.Offer("Bo", 500, "Craps"));
            // 'ana' at 200 is refused as below Ana's 300; 'ANA' at 900 replaces that entry and its
            // spelling.
            Assert.False(list.Offer("ana", 200, "Roulette"));
            Assert.True(list.Offer("ANA", 900, "Roulette"));
            Assert.False(list.Offer("<>", 900, "Roulette"));
            Assert.Equal(new[] { "ANA", "Bo" }, list.Entries.Select(e => e.Name));
            // Max entries from 1000 up push out ANA and Bo, so the lowest is 1000, and a tie with
            // the lowest is refused.
            for (int i = 0; i < HighRollerList.Max; i++) list.Offer("P" + i, 1000 + i, "Slots");
            Assert.Equal(HighRollerList.Max, list.Entries.Count);
            Assert.Equal(1000, list.Lowest);
            Assert.False(list.Offer("Late", 1000, "Slots"));
            Assert.Equal(list.Entries.Select(e => e.Coins).OrderByDescending(c => c), list.Entries.Select(e => e.Coins));
            // A line with -5 coins appended to the encoded text leaves the decoded entries equal.
            var again = HighRollerList.Decode(list.Encode() + "-5\tSlots\tCheat\n");
            Assert.Equal(list.Entries, again.Entries);
        }
    }
}
