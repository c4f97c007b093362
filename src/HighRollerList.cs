using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NorvaDor
{
    /// <summary>
    /// A win on the board
    /// </summary>
    public struct HighRoller
    {
        public string Name;
        public long Coins;
        public string Game;
    }

    /// <summary>
    /// The rolls lists, and the text they save and send as. Biggest win first, ties broken by the earlier win.
    /// </summary>
    public sealed class HighRollerList
    {
        /// <summary>
        /// How many are kept. More than is shown, so a new win can climb the board without a record.
        /// </summary>
        public const int Max = 10;

        /// <summary>
        /// How many the stone tables list. The Casino Manager sees every saved win.
        /// </summary>
        public const int Shown = 5;

        /// <summary>
        /// The longest a name is kept.
        /// </summary>
        public const int MaxName = 24;

        /// <summary>
        /// The longest the game name is kept.
        /// </summary>
        public const int MaxGame = 24;

        private readonly List<HighRoller> entries = new List<HighRoller>();

        public IList<HighRoller> Entries => entries;

        /// <summary>
        /// The coins on offer for taking one of the kept wins off the board
        /// </summary>
        public long Lowest => entries.Count >= Max ? entries[entries.Count - 1].Coins : 0;

        /// <summary>
        /// Strips control characters the saved text could not carry, caps the length, and drops a win that should not be kept.<para/>
        /// A name that is already there keeps its best win. Returns whether the board changed.
        /// </summary>
        public bool Offer(string name, long coins, string game)
        {
            name = Clean(name, MaxName);
            game = Clean(game, MaxGame);
            if (name.Length == 0 || coins <= 0)
            {
                return false;
            }

            int held = entries.FindIndex(entry =>
                string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase));
            if (held >= 0)
            {
                if (entries[held].Coins >= coins)
                {
                    return false;
                }
                entries.RemoveAt(held);
            }
            else if (entries.Count >= Max && coins <= entries[entries.Count - 1].Coins)
            {
                return false;
            }

            int slot = 0;
            while (slot < entries.Count && entries[slot].Coins >= coins)
            {
                slot++;
            }
            entries.Insert(slot, new HighRoller { Name = name, Coins = coins, Game = game });

            if (entries.Count > Max)
            {
                entries.RemoveRange(Max, entries.Count - Max);
            }
            return true;
        }

        public void Clear()
        {
            entries.Clear();
        }

        /// <summary>
        /// Plain tab separated lines, so the world file stays readable
        /// </summary>
        public string Encode()
        {
            StringBuilder text = new StringBuilder();
            foreach (HighRoller entry in entries)
            {
                text.Append(entry.Coins.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(entry.Game).Append('\t')
                    .Append(entry.Name).Append('\n');
            }
            return text.ToString();
        }

        /// <summary>
        /// The reverse of <see cref="Encode"/><para/>
        /// Offered rather than restored so a file carrying a non positive amount, or more wins than <see cref="Max"/>, cannot put a list in that no normal win could
        /// </summary>
        public static HighRollerList Decode(string text)
        {
            HighRollerList list = new HighRollerList();
            if (string.IsNullOrEmpty(text))
            {
                return list;
            }
            foreach (string raw in text.Split('\n'))
            {
                string[] fields = raw.TrimEnd('\r').Split('\t');
                long coins;
                if (fields.Length >= 3 && long.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out coins))
                {
                    list.Offer(fields[2], coins, fields[1]);
                }
            }
            return list;
        }

        private static string Clean(string text, int max)
        {
            if (text == null)
            {
                return "";
            }

            StringBuilder kept = new StringBuilder();
            foreach (char letter in text)
            {
                if (!char.IsControl(letter) && letter != '<' && letter != '>')
                {
                    kept.Append(letter);
                }
            }
            string cleaned = kept.ToString().Trim();
            return cleaned.Length <= max ? cleaned : cleaned.Substring(0, max).TrimEnd();
        }
    }
}
