/*
 * Handles one cheat console command with three forms: clear, add, or, with any other first word or
 * none, a listing.
 */
using Jotunn.Entities;
using Jotunn.Managers;

namespace NorvaDor
{
    /// <summary>
    /// The High Rollers' Board from the console: list it, wipe it, or put a win on it without playing one.
    /// </summary>
    public class HighRollersCommand : ConsoleCommand
    {
        public override string Name => "casino_highrollers";
        public override string Help => "[add <coins> <name> | clear] - show, add to or wipe the High Rollers' Board";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            string kind = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (kind == "clear")
            {
                // This only sends the request; the server decides whether to wipe, and the message
                // below prints either way.
                HighRollers.Clear();
                Console.instance.Print("The High Rollers' Board has been wiped.");
                return;
            }

            if (kind == "add")
            {
                if (args.Length < 3 || !long.TryParse(args[1], out long amount) || amount <= 0)
                {
                    Console.instance.Print("Usage: casino_highrollers add <coins> <name>");
                    return;
                }
                // The remaining words make the name: add 5000 Big Winner reports a win for Big
                // Winner.
                string name = string.Join(" ", args, 2, args.Length - 2);
                // Goes through Report, so a win no higher than the lowest kept win, once the list
                // is full, is never sent.
                HighRollers.Report(name, amount, "Console");
                Console.instance.Print("Reported a win of " + amount.ToString("N0") + " coins for " + name + ". It goes on the board if it beats what is there.");
                return;
            }

            // Lists every kept win, up to Max, not only the Shown few; on a client the getter may
            // also ask the server, so a fresh list can appear on the next run.
            var entries = HighRollers.List.Entries;
            if (entries.Count == 0)
            {
                Console.instance.Print("No wins on the board yet.");
            }
            for (int slot = 0; slot < entries.Count; slot++)
            {
                Console.instance.Print((slot + 1) + ". " + entries[slot].Name + "  " + entries[slot].Coins.ToString("N0") + "  (" + entries[slot].Game + ")");
            }
        }
    }
}
