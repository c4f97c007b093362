/*
 * Turns a list of bet amounts into BetPanel cells and opens BetPanel with itself as host and label
 * source. Add takes a cell's Id, which is the bet's index, stores it as the selection and passes
 * it to pick, so pick and status see indices, not amounts. LabelFor wraps the selected cell's
 * label in '> <'. Chips, Available, CanTakeBack and ClearMine give fixed answers, so this window
 * only chooses a bet and holds no stakes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The bet-size window of a one-player machine: a button for each bet the machine allows, the
    /// chosen one marked. It stays open while stillOpen says so, or until closed.
    /// </summary>
    public sealed class BetSizePanel : BetPanel.IHost, BetPanel.ILabels
    {
        private const int PerRow = 5;

        private readonly string title;
        private readonly Action<int> pick;
        private readonly Func<int, string> status;
        private readonly Func<bool> stillOpen;
        private int selected;

        private BetSizePanel(string title, int selected, Action<int> pick, Func<int, string> status, Func<bool> stillOpen)
        {
            this.title = title;
            this.selected = selected;
            this.pick = pick;
            this.status = status;
            this.stillOpen = stillOpen;
        }

        public static void Open(string title, int[] bets, int selected, Action<int> pick, Func<int, string> status, Func<bool> stillOpen)
        {
            var cells = new List<BetPanel.Cell>();
            for (int i = 0; i < bets.Length; i++)
                cells.Add(new BetPanel.Cell { Id = i, Label = bets[i].ToString("N0"), X = 2f * (i % PerRow), Y = i / PerRow, W = 2f });
            BetPanel.Open(new BetSizePanel(title, selected, pick, status, stillOpen), cells,
                2f * Mathf.Min(bets.Length, PerRow), Mathf.Ceil(bets.Length / (float)PerRow));
        }

        public string Title { get { return title; } }
        public string Status() { return status(selected); }
        public int Chips(int id) { return 0; }
        public bool Available(int id) { return true; }
        public bool CanTakeBack { get { return false; } }
        public void ClearMine() { }
        public bool StillOpen() { return stillOpen(); }
        public string LabelFor(int id, string label) { return id == selected ? "> " + label + " <" : label; }

        public void Add(int id)
        {
            selected = id;
            pick(id);
        }
    }
}
