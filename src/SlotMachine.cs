/*
 * Runs a three-reel slot machine whose state lives in the networked object's ZDO, so every client
 * reads the same bets, spin state and results. A client picks a bet index locally, takes the coins
 * and sends Slots_Spin to the owner. The owner checks the bet, reserves house cover, grows the
 * jackpot, rolls the reels and writes the target before flipping the state to spinning. Update
 * then waits out the timer and calls Finish, which pays, takes any jackpot share out of the bank
 * or global pot, and clears the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NorvaDor
{
    /// <summary>
    /// Three reels, a single seat, and a sign to choose your bet. Reels come from <see cref="SlotRules"/>.
    /// </summary>
    public partial class SlotMachine : CasinoTableBase
    {
        private const int TwoStagMultiplier = 2;
        /// <summary>
        /// ZDO keys; the internal ones are read by other code, so renaming them changes what
        /// clients see.
        /// </summary>
        private const string KeyBets = "slots_bets";
        internal const string KeyState = "slots_state";
        private const string KeyWho = "slots_who";
        internal const string KeyReels = "slots_reels";
        internal const string KeyLast = "slots_last";
        internal const string KeyTarget = "slots_target";
        internal const string KeyDuration = "slots_dur";

        /// <summary>
        /// One-shot flag: the next owner-side spin lands on three of the last symbol, and the flag
        /// is cleared as it is used.
        /// </summary>
        internal static bool ForceJackpot;

        private static readonly string[] Symbols = SlotRules.Symbols;
        private static readonly int[] TripleMultipliers = SlotRules.TripleMultipliers;

        private readonly System.Random rng = new System.Random();

        /// <summary>
        /// Per-client choice into the sign's bet list; it is clamped wherever it is used because
        /// the list stored on the sign can shrink.
        /// </summary>
        private int betIndex;

        // ---- server-side spin ----
        private bool spinning;
        /// <summary>
        /// Owner-only spin state, valid between RPC_Spin and Finish.
        /// </summary>
        private long spinPeer;
        private int spinBet;
        private string spinName;
        private int[] spinReels;

        private int SpinReel() => SlotRules.SpinReel(rng);

        private static int PayoutMultiplier(int[] reels) => SlotRules.PayoutMultiplier(reels);

        /// <summary>
        /// What a spin at this bet could win: the bet times the top triple multiplier, plus the
        /// bet's share of the pot measured against the sign's largest bet.
        /// </summary>
        private long JackpotAt(int bet)
        {
            // Example: bet 10 on a sign whose largest bet is 50, with a pot of 123456 hundredths,
            // adds 1234 * 10 / 50 = 246 coins to the triple prize.
            int big = Math.Max(bet, LargestBet);
            return (long) bet * TripleMultipliers.Max()
                 + (JackpotHundredths / 100 * bet) / big;
        }

        /// <summary>The sign's highest bet sizes the sign's pot, whoever is playing.</summary>
        private int LargestBet
        {
            get
            {
                bool valid = nview != null && nview.IsValid();
                // Falls back to 10, matching ParseBets' fallback for an empty list.
                if (!valid) return 10;
                return ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Max();
            }
        }

        /// <summary>The jackpot at the sign's largest bet.</summary>
        internal long JackpotOnSign => JackpotAt(LargestBet);

        /// <summary>
        /// In hundredths of a coin, as <see cref="HouseBank.PotHundredths"/>. Reads the floor's
        /// shared bank when there is one, the global pot otherwise.
        /// </summary>
        private long JackpotHundredths => Bank != null ? Bank.PotHundredths : GlobalJackpot.Value;

        /// <summary>Into the floor's bank when there is one, the global pot elsewhere.</summary>
        internal void AddToJackpot(long hundredths)
        {
            if (Bank != null) Bank.AddPot(hundredths);
            else GlobalJackpot.Add(hundredths);
        }

        protected override string TableName => "Slot Machine";

        protected override int ConfiguredBet => ParseBets(CasinoPlugin.SlotsBets.Value)[0];

        protected override float[] SeatAngles => new[] { 0f };

        protected override float SeatRadius => CasinoPlugin.SlotsSeatDistance.Value;

        protected override bool Busy => spinning;

        protected override int BankCoverNeeded
        {
            get
            {
                // Example: if the second-largest multiplier were 25, a smallest bet of 10 needs
                // 240 coins of cover, the prize less the stake already paid in.
                int smallest = ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Min();
                return smallest * SecondPrize - smallest;
            }
        }

        /// <summary>
        /// Second element in descending order, so a duplicated top multiplier counts twice; the
        /// array needs at least two entries or First throws.
        /// </summary>
        private static int SecondPrize => TripleMultipliers.OrderByDescending(m => m).Skip(1).First();

        protected override void RegisterGameRpcs()
        {
            // Registered on every peer; only the owner seeds the bet list, and only when the sign
            // has none yet.
            nview.Register<int, string>("Slots_Spin", RPC_Spin);
            if (nview.IsOwner() && nview.GetZDO().GetString(KeyBets, "").Length != 0) return;
            // Fresh sign gets the configured bets.
            if (nview.IsOwner()) nview.GetZDO().Set(KeyBets, CasinoPlugin.SlotsBets.Value);
        }

        // ---- UI / sync ----

        private static int[] ParseBets(string text)
        {
            // Example: "5, x, -3, 20" gives [5, 20]; text with no positive number gives [10], so
            // callers can always use Max, Min and index 0.
            List<int> bets = new List<int>();
            foreach (string piece in text.Split(','))
                if (int.TryParse(piece.Trim(), out int b) && b > 0) bets.Add(b);
            if (bets.Count == 0) bets.Add(10);
            return bets.ToArray();
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int[] bets = ParseBets(zdo.GetString(KeyBets, "10"));
            int bet = bets[Mathf.Clamp(betIndex, 0, bets.Length - 1)];
            bool spinning = zdo.GetInt(KeyState, 0) == 1;
            // Blank lines that push the hover text down; negative config values count as zero.
            string drop = new string('\n', Mathf.Max(0, CasinoPlugin.SlotsHoverDrop.Value));
            if (spinning) return $"{drop}Spinning for {zdo.GetString(KeyWho, "someone")}...";
            return $"{drop}Bet: {bet} coins   Jackpot: {JackpotAt(bet):N0}\n[<color=yellow><b>$KEY_Use</b></color>] Spin   [<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Choose bet";
        }

        /// <summary>Symbols tick through the reels, each reel two symbols apart.</summary>
        private static string SpinningReels()
        {
            // Advances ten symbols a second; with six symbols and tick 7 the reels show indices 1,
            // 3 and 5.
            int tick = (int) (Time.time * 10f);
            return string.Join(" | ", Enumerable.Range(0, 3)
                .Select(i => Symbols[(tick + i * 2) % Symbols.Length]).ToArray());
        }

        private static string ReelsText(string stored)
        {
            // Stored text is comma-separated symbol indices; int.Parse throws on anything else.
            if (stored.Length == 0) return "- | - | -";
            return string.Join(" | ", stored.Split(',').Select(s => Symbols[int.Parse(s)]).ToArray());
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            ZDO zdo = nview.GetZDO();
            int[] bets = ParseBets(zdo.GetString(KeyBets, "10"));
            betIndex = Mathf.Clamp(betIndex, 0, bets.Length - 1);

            if (alt)
            {
                // The last callback keeps the panel open only while this is the living local
                // player within 5 m, since 25 is the squared distance.
                BetSizePanel.Open("Slot machine - choose your bet", bets, betIndex,
                    sel =>
                    {
                        betIndex = sel;
                        CasinoSounds.Play(CasinoSound.Select, transform.position,
                            CasinoSounds.SlotVolume);
                        player.Message(MessageHud.MessageType.Center,
                            "Bet: " + bets[sel] + " coins");
                    },
                    i => "Betting " + bets[i].ToString("N0") + " coins a spin.   Jackpot at that"
                        + " bet: " + JackpotAt(bets[i]).ToString("N0"),
                    () => player != null
                          && player == Player.m_localPlayer
                          && !player.IsDead()
                          && (player.transform.position - transform.position).sqrMagnitude
                              <= 25f);
                return;
            }

            // Quick check against the synced state; a spin that arrives while the owner is already
            // busy is still refunded in RPC_Spin.
            if (zdo.GetInt(KeyState, 0) == 1)
            {
                player.Message(MessageHud.MessageType.Center, "The machine is busy.");
                return;
            }

            int bet = bets[betIndex];
            // Coins leave the player before the request is sent, which is why every rejection in
            // RPC_Spin returns the stake.
            if (!CoinUtil.TryTake(player, bet))
            {
                player.Message(MessageHud.MessageType.Center, "You need " + bet + " coins to play.");
                return;
            }
            nview.InvokeRPC("Slots_Spin", bet, player.GetPlayerName());
        }

        // ---- server ----

        private void Update()
        {
            // Only the owner runs spins; other clients just render the ZDO.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();

            if (!spinning)
            {
                // An idle owner clears a leftover spinning state, which it can inherit with
                // ownership since the spinning field is not synced, and releases the house cover
                // every frame.
                if (zdo.GetInt(KeyState, 0) != 0) zdo.Set(KeyState, 0);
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
            if (!nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();
            if (spinning)
            {
                // Two spins in the same moment; the second walks away with its coins.
                Refund(sender, bet, "The machine is busy, stake returned.");
                return;
            }
            int[] bets = ParseBets(zdo.GetString(KeyBets, "10"));
            // The bet must be one the sign offers now, not just one the client thinks it offers.
            if (!bets.Contains(bet))
            {
                Refund(sender, bet, "That bet isn't allowed here, stake returned.");
                return;
            }
            // Reserves cover for the second prize; when this fails the spin stops here, before any
            // jackpot growth or state change.
            if (!HouseTake(sender, bet, bet * SecondPrize)) return;

            // Config is in whole coins, clamped to 0..100000 and stored as hundredths.
            int perSpin = Mathf.Clamp(CasinoPlugin.SlotsJackpotPerSpin.Value, 0, 100000);
            if (perSpin > 0) AddToJackpot(perSpin * 100L);

            spinning = true;
            spinPeer = sender;
            spinBet = bet;
            spinName = playerName;

            // Roll it now, store it early so every client has the same target.
            spinReels = new[] { SpinReel(), SpinReel(), SpinReel() };
            // Overrides the roll after it is drawn, so the rng is still advanced.
            if (ForceJackpot)
            {
                ForceJackpot = false;
                spinReels = new[] { Symbols.Length - 1, Symbols.Length - 1, Symbols.Length - 1 };
            }
            zdo.Set(KeyWho, playerName);
            // Target and duration are written before state becomes 1, so a client that sees the
            // spin start already has where it lands.
            zdo.Set(KeyTarget, string.Join(",", spinReels.Select(i => i.ToString()).ToArray()));
            zdo.Set(KeyDuration, (float) CasinoPlugin.SpinSeconds.Value);
            zdo.Set(KeyState, 1);

            // Update calls Finish once this expires.
            StartTimer(CasinoPlugin.SpinSeconds.Value);
        }

        private void Finish()
        {
            StopTimer();
            // Copies the spin fields before spinning is cleared, so a spin accepted during payout
            // cannot overwrite them.
            int[] reels = spinReels;
            int bet = spinBet;
            long peer = spinPeer;
            string playerName = spinName;

            bool trips = reels[0] == reels[1] && reels[1] == reels[2];
            int mult = PayoutMultiplier(reels);
            int payout = bet * mult;
            // Net result: a payout equal to the bet reads "WIN +0".
            string last = payout > 0 ? "WIN +" + (payout - bet) : "LOSE -" + bet;

            // Cleared before paying, so a payout that throws still leaves the machine free.
            spinning = false;
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyReels, string.Join(",", reels.Select(i => i.ToString()).ToArray()));
            zdo.Set(KeyLast, playerName + ": " + last);
            zdo.Set(KeyState, 0);
            try
            {
                string msg = trips && reels[0] == Symbols.Length - 1
                    ? "JACKPOT! Three " + Symbols[reels[0]] + "! You won " + (payout - bet) + " coins!"
                    : trips
                        ? "Three " + Symbols[reels[0]] + "! You won " + (payout - bet) + " coins!"
                        : payout > 0
                            ? "Two Stags! You won " + (payout - bet) + " coins."
                            : "No luck. You lost " + bet + ".";
                Pay(peer, payout, msg);

                // The top triple also pays the spin's share of the pot, scaled by where the bet
                // sits against the sign's largest bet.
                long bonus = 0;
                if (trips && reels[0] == Symbols.Length - 1)
                {
                    // Example: pot 50000 hundredths, bet 10, largest bet 50 gives 50000 * 10 / 50
                    // / 100 = 100 coins, and 10000 hundredths leave the pot.
                    int big = ParseBets(zdo.GetString(KeyBets, "10")).Max();
                    long pot = JackpotHundredths;
                    // Capped at int.MaxValue because PayBonus takes an int.
                    bonus = Math.Min(int.MaxValue, pot * bet / Math.Max(bet, big) / 100);
                    if (bonus > 0)
                    {
                        // At the largest bet the whole pot is emptied, including the hundredths
                        // lost to truncation; smaller bets take exactly the bonus paid.
                        AddToJackpot(bet >= big ? -pot : -bonus * 100);
                        PayBonus(peer, (int) bonus,
                            "JACKPOT! Three " + Symbols[reels[0]] + "! You won "
                            + (payout - bet + bonus).ToString("N0") + " coins, "
                            + bonus.ToString("N0") + " of it from the jackpot!");
                        zdo.Set(KeyLast, playerName + ": WIN +" + (payout - bet + bonus));
                    }
                }
                // Net for the player including the jackpot share; a loss passes minus the bet.
                Won(peer, (long) payout - bet + bonus);
                // Indexes the third multiplier, so the array must hold at least three.
                if (trips && mult >= TripleMultipliers[2])
                    Announce(playerName + " hit three " + Symbols[reels[0]] + " and won "
                        + (payout - bet + bonus).ToString("N0") + " coins!");
            }
            catch (Exception ex)
            {
                CasinoPlugin.Log.LogError("Slots payout failed: " + ex);
            }
            // Runs after the catch as well, so the house cover is released even when paying fails.
            HouseRelease();
        }
    }
}
