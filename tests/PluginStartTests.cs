/*
 * Loads the plug-in host, then checks that the piece manager lists each of nine casino piece
 * prefabs and the command manager lists each of five casino console commands.
 */
using System.Linq;
using Jotunn.Managers;
using Xunit;

namespace NorvaDor.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void PluginRegistersItsPiecesAndConsoleCommands()
        {
            // Fresh is what loads the plug-in, so it has to run before the managers are read.
            Play.Fresh();
            var pieces = PieceManager.Instance.Pieces.Select(p => p.PiecePrefab.name).ToList();
            foreach (var name in new[] { "piece_casino_table", "piece_casino_blackjack", "piece_casino_slots", "piece_casino_ridethebus",
                                         "piece_casino_craps", "piece_casino_roulette", "piece_casino_bank", "piece_casino_pavilion", "piece_casino_carpet" })
                Assert.Contains(name, pieces);
            var commands = CommandManager.Instance.CustomCommands.Select(c => c.Name).ToList();
            foreach (var name in new[] { "casino_sounds", "casino_sound", "casino_jackpot", "casino_highrollers", "casino_poker" })
                Assert.Contains(name, commands);
        }
    }
}
