using System;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    // A three reel slot machine. Players stake a bet, the reels spin for a while, and the outcome
    // pays by the odds in SlotRules.
    //
    // State variables: "slots_bets" the allowed bets as a comma list, "slots_state" 0 idle or
    // 1 spinning, "slots_who" the spinner's name, "slots_reels" the three outcome indices, "slots_last"
    // the "name: WIN +amount" banner text.
    public partial class SlotMachine : CasinoTableBase
    {
        private const int TwoStagMultiplier = 2;

        private const string KeyBets = "slots_bets";
        internal const string KeyState = "slots_state";
        private const string KeyWho = "slots_who";
        internal const string KeyReels = "slots_reels";
        internal const string KeyLast = "slots_last";
        internal const string KeyTarget = "slots_target";
        internal const string KeyDuration = "slots_dur";

        // When set, the next spin that starts lands on a triple of the jackpot symbol.
        internal static bool ForceJackpot;

        private readonly System.Random rng = new System.Random();
        private static readonly string[] Symbols = SlotRules.Symbols;
        private static readonly int[] TripleMultipliers = SlotRules.TripleMultipliers;

        private int betIndex;
        private bool spinning;
        private long spinPeer;
        private int spinBet;
        private string spinName;
        private int[] spinReels;

        private int SpinReel()
        {
            return SlotRules.SpinReel(rng);
        }

        private static int PayoutMultiplier(int[] reels)
        {
            return SlotRules.PayoutMultiplier(reels);
        }

        // The jackpot shown for a bet: the top triple prize plus a share of the pot scaled
        // against the largest allowed bet.
        private long JackpotAt(int bet)
        {
            int largestBet = Math.Max(bet, LargestBet);
            return (long)bet * TripleMultipliers.Max()
                + JackpotHundredths / 100L * bet / largestBet;
        }

        // The machine's biggest allowed bet: the bet that decides the jackpot's value.
        private int LargestBet
        {
            get
            {
                if (nview != null && nview.IsValid())
                {
                    return ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Max();
                }
                return 10;
            }
        }

        // The jackpot at the largest allowed bet.
        internal long JackpotOnSign
        {
            get { return JackpotAt(LargestBet); }
        }

        // The pot in 100ths of a coin: the house bank's pot, or the global one while no bank
        // is present.
        private long JackpotHundredths
        {
            get
            {
                HouseBank bank = Bank;
                return bank != null ? bank.PotHundredths : GlobalJackpot.Value;
            }
        }

        internal void AddToJackpot(long hundredths)
        {
            HouseBank bank = Bank;
            if (bank != null)
            {
                bank.AddPot(hundredths);
            }
            else
            {
                GlobalJackpot.Add(hundredths);
            }
        }

        protected override string TableName { get { return "Slot Machine"; } }
        protected override int ConfiguredBet { get { return ParseBets(CasinoPlugin.SlotsBets.Value)[0]; } }
        protected override float[] SeatAngles { get { return new[] { 0f }; } }
        protected override float SeatRadius { get { return CasinoPlugin.SlotsSeatDistance.Value; } }
        protected override bool Busy { get { return spinning; } }

        // The bank has to cover the second best triple at the smallest bet, less the stake.
        protected override int BankCoverNeeded
        {
            get
            {
                int minBet = ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Min();
                return minBet * SecondPrize - minBet;
            }
        }

        private static int SecondPrize
        {
            get { return TripleMultipliers.OrderByDescending(m => m).Skip(1).First(); }
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, string>("Slots_Spin", RPC_Spin);

            if (nview.IsOwner() && nview.GetZDO().GetString(KeyBets, "").Length == 0)
            {
                nview.GetZDO().Set(KeyBets, CasinoPlugin.SlotsBets.Value);
            }
        }

        private static int[] ParseBets(string text)
        {
            var bets = new System.Collections.Generic.List<int>();
            foreach (string part in text.Split(','))
            {
                int value;
                if (int.TryParse(part.Trim(), out value) && value > 0)
                {
                    bets.Add(value);
                }
            }
            if (bets.Count == 0)
            {
                bets.Add(10);
            }
            return bets.ToArray();
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int[] bets = ParseBets(zdo.GetString(KeyBets, "10"));
            int bet = bets[Mathf.Clamp(betIndex, 0, bets.Length - 1)];
            bool spinning = zdo.GetInt(KeyState, 0) == 1;
            string drop = new string('\n', Mathf.Max(0, CasinoPlugin.SlotsHoverDrop.Value));

            if (spinning)
            {
                return drop + "Spinning for " + zdo.GetString(KeyWho, "someone") + "...";
            }
            return drop + "Bet: " + bet + " coins   Jackpot: " + JackpotAt(bet).ToString("N0") + "\n" +
                   "[<color=yellow><b>$KEY_Use</b></color>] Spin   " +
                   "[<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Change bet";
        }

        // Cycles the symbols by Time.time while the reels spin.
        private static string SpinningReels()
        {
            int tick = (int)(Time.time * 10f);
            return string.Join(" | ", Enumerable.Range(0, 3)
                .Select(i => Symbols[(tick + (i * 2)) % Symbols.Length]).ToArray());
        }

        private static string ReelsText(string stored)
        {
            if (stored.Length == 0)
            {
                return "- | - | -";
            }
            return string.Join(" | ", stored.Split(',').Select(s => Symbols[int.Parse(s)]).ToArray());
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            ZDO zdo = nview.GetZDO();
            int[] bets = ParseBets(zdo.GetString(KeyBets, "10"));
            betIndex = Mathf.Clamp(betIndex, 0, bets.Length - 1);

            if (alt)
            {
                betIndex = (betIndex + 1) % bets.Length;
                CasinoSounds.Play(CasinoSound.Select, transform.position, CasinoSounds.SlotVolume);
                player.Message(MessageHud.MessageType.Center, "Bet: " + bets[betIndex] + " coins");
                return;
            }

            if (zdo.GetInt(KeyState, 0) == 1)
            {
                player.Message(MessageHud.MessageType.Center, "The machine is busy.");
                return;
            }

            int bet = bets[betIndex];
            if (!CoinUtil.TryTake(player, bet))
            {
                player.Message(MessageHud.MessageType.Center, "You need " + bet + " coins to play.");
                return;
            }

            nview.InvokeRPC("Slots_Spin", bet, player.GetPlayerName());
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }

            ZDO zdo = nview.GetZDO();

            if (!spinning)
            {
                // Clears a spinning state that no running spin on this owner backs.
                if (zdo.GetInt(KeyState, 0) != 0)
                {
                    zdo.Set(KeyState, 0);
                }
                HouseRelease();
                return;
            }

            if (TimerExpired())
            {
                Finish();
            }
        }

        private void RPC_Spin(long sender, int bet, string playerName)
        {
            if (!nview.IsOwner())
            {
                return;
            }

            ZDO zdo = nview.GetZDO();

            if (spinning)
            {
                Refund(sender, bet, "The machine is busy, stake returned.");
                return;
            }
            // Only bets from the machine's list are accepted.
            if (!ParseBets(zdo.GetString(KeyBets, "10")).Contains(bet))
            {
                Refund(sender, bet, "That bet isn't allowed here, stake returned.");
                return;
            }
            if (!HouseTake(sender, bet, bet * SecondPrize))
            {
                return;
            }

            // Every played round seeds the pot first.
            int seed = Mathf.Clamp(CasinoPlugin.SlotsJackpotPerSpin.Value, 0, 100000);
            if (seed > 0)
            {
                AddToJackpot(seed * 100L);
            }

            spinning = true;
            spinPeer = sender;
            spinBet = bet;
            spinName = playerName;

            // The outcome is decided up front so the reels can land on it.
            spinReels = new[] { SpinReel(), SpinReel(), SpinReel() };
            if (ForceJackpot)
            {
                // Guaranteed triple of the jackpot symbol.
                ForceJackpot = false;
                spinReels = new[] { Symbols.Length - 1, Symbols.Length - 1, Symbols.Length - 1 };
            }
            zdo.Set(KeyWho, playerName);
            zdo.Set(KeyTarget, string.Join(",", spinReels.Select(i => i.ToString()).ToArray()));
            zdo.Set(KeyDuration, (float)CasinoPlugin.SpinSeconds.Value);
            zdo.Set(KeyState, 1);
            StartTimer(CasinoPlugin.SpinSeconds.Value);
        }

        private void Finish()
        {
            StopTimer();
            int[] rolled = spinReels;
            int bet = spinBet;
            long peer = spinPeer;
            string name = spinName;
            bool triple = rolled[0] == rolled[1] && rolled[1] == rolled[2];
            int multiplier = PayoutMultiplier(rolled);
            int prize = bet * multiplier;
            string banner = prize > 0 ? "WIN +" + (prize - bet) : "LOSE -" + bet;

            spinning = false;
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyReels, string.Join(",", rolled.Select(i => i.ToString()).ToArray()));
            zdo.Set(KeyLast, name + ": " + banner);
            zdo.Set(KeyState, 0);

            // A spin always ends, even if paying out the coins throws, so nobody is left waiting.
            try
            {
                string message;
                if (triple && rolled[0] == (Symbols.Length - 1))
                {
                    message = "JACKPOT! Three " + Symbols[rolled[0]] + "! You won " + (prize - bet) + " coins!";
                }
                else if (triple)
                {
                    message = "Three " + Symbols[rolled[0]] + "! You won " + (prize - bet) + " coins!";
                }
                else if (prize > 0)
                {
                    message = "Two Stags! You won " + (prize - bet) + " coins.";
                }
                else
                {
                    message = "No luck. You lost " + bet + ".";
                }

                Pay(peer, prize, message);

                long bonus = 0;
                if (triple && rolled[0] == (Symbols.Length - 1))
                {
                    // The largest bet takes the whole pot; a smaller bet takes a share in
                    // proportion to the largest bet, paid in whole coins.
                    int max = ParseBets(zdo.GetString(KeyBets, "10")).Max();
                    long pot = JackpotHundredths;
                    bonus = Math.Min(int.MaxValue, pot * bet / Math.Max(bet, max) / 100L);
                    if (bonus > 0)
                    {
                        AddToJackpot(bet >= max ? -pot : -bonus * 100L);
                        PayBonus(peer, (int)bonus, "JACKPOT! Three " + Symbols[rolled[0]] + "! You won " +
                                                   (prize - bet + bonus).ToString("N0") + " coins, " +
                                                   bonus.ToString("N0") + " of it from the jackpot!");
                        zdo.Set(KeyLast, name + ": WIN +" + (prize - bet + bonus));
                    }
                }

                Won(peer, (long)prize - bet + bonus);

                if (triple && multiplier >= TripleMultipliers[2])
                {
                    Announce(name + " hit three " + Symbols[rolled[0]] + " and won " +
                             (prize - bet + bonus).ToString("N0") + " coins!");
                }
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogError("Slots payout failed: " + e);
            }

            HouseRelease();
        }
    }
}
