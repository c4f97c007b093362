using System.Collections.Generic;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace NorvaDor
{
    /// <summary>
    /// Parts of a table that aren't specific to any one game:
    /// seats, stakes, the house bank, payouts, countdowns and messages.
    /// </summary>
    public abstract class CasinoTableBase : MonoBehaviour, Interactable, Hoverable
    {
        protected const string KeyBet = "casino_bet";

        private const string KeyChairs = "casino_chairs";
        private const string KeySeatsBuiltIn = "casino_seats";
        private const string KeyHouse = "casino_house";
        private const string KeyHold = "casino_hold";
        private const string KeyBank = "casino_bank";
        internal const string KeySeats = "casino_who";

        private const float AnnounceRange = 20f;

        protected const string UseKey = "[<color=yellow><b>$KEY_Use</b></color>]";
        protected const string AltUseKey = "[<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>]";

        protected ZNetView nview;
        private Piece piece;

        public static readonly List<CasinoTableBase> All = new List<CasinoTableBase>();

        protected virtual UnityEngine.Vector3[] SeatSpots { get { return null; } }
        protected virtual float[] SeatYaws { get { return null; } }

        protected abstract string TableName { get; }
        protected abstract int ConfiguredBet { get; }
        protected abstract float[] SeatAngles { get; }

        /// <summary>Wires up this game's network messages. Runs during Awake so both sides agree.</summary>
        protected abstract void RegisterGameRpcs();
        protected abstract string GameHoverText(ZDO zdo);
        protected abstract void OnPlayerInteract(Player player, bool alt);

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            piece = GetComponent<Piece>();

            // The built-in seats are hidden when seats are switched off in the config.
            if (!CasinoPlugin.SpawnChairs.Value)
            {
                Transform seats = transform.Find("Seats");
                if (seats != null)
                {
                    seats.gameObject.SetActive(false);
                }
            }

            if (nview == null || nview.GetZDO() == null)
            {
                return;
            }
            All.Add(this);

            nview.Register<int, bool>("Casino_House", RPC_House);
            nview.Register<int, string>("Casino_Payout", RPC_Payout);
            nview.Register<string>("Casino_Announce", RPC_Announce);
            nview.Register<string>("Casino_Private", RPC_Private);
            nview.Register<int>("Casino_Sound", RPC_Sound);
            nview.Register<long>("Casino_Won", RPC_Won);
            RegisterGameRpcs();

            if (nview.IsOwner() && nview.GetZDO().GetInt(KeyBet, 0) == 0)
            {
                nview.GetZDO().Set(KeyBet, ConfiguredBet);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Start()
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            ZDO zdo = nview.GetZDO();
            // One-shot: delete the loose chairs that older versions spawned around the table.
            if (zdo.GetBool(KeyChairs, false) && !zdo.GetBool(KeySeatsBuiltIn, false))
            {
                Invoke(nameof(ClearOldChairs), 5f);
            }
            else if (!zdo.GetBool(KeySeatsBuiltIn, false))
            {
                zdo.Set(KeySeatsBuiltIn, true);
            }
        }

        protected virtual float SeatRadius { get { return CasinoPlugin.ChairRadius.Value; } }

        internal float[] SeatLayout { get { return SeatAngles; } }
        internal float SeatDistance { get { return SeatRadius; } }

        protected virtual float[] SeatRadii { get { return null; } }
        internal float[] SeatDistances { get { return SeatRadii; } }

        internal Vector3[] SeatPlaces { get { return SeatSpots; } }
        internal float[] SeatTurns { get { return SeatYaws; } }

        /// <summary>
        /// Removes loose player chairs that older versions spawned, to hand the table over to
        /// the built-in seats. Only built chairs at the seat spots go; casino tables are left alone.
        /// </summary>
        private void ClearOldChairs()
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            nview.GetZDO().Set(KeySeatsBuiltIn, true);
            if (!CasinoPlugin.SpawnChairs.Value)
            {
                return;
            }

            HashSet<ZNetView> removed = new HashSet<ZNetView>();
            foreach (float angle in SeatAngles)
            {
                Vector3 direction = transform.rotation * Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
                Vector3 spot = transform.position + direction * SeatRadius + Vector3.up * 0.4f;
                Collider[] hits = Physics.OverlapSphere(spot, 0.45f);
                foreach (Collider collider in hits)
                {
                    Chair chair = collider.GetComponentInParent<Chair>();
                    ZNetView view = chair != null ? chair.GetComponentInParent<ZNetView>() : null;
                    if (view == null || view == nview || !view.IsValid())
                    {
                        continue;
                    }
                    if (view.GetComponent<Piece>() == null || view.GetComponent<CasinoTableBase>() != null)
                    {
                        continue;
                    }
                    removed.Add(view);
                }
            }
            foreach (ZNetView view in removed)
            {
                view.ClaimOwnership();
                ZNetScene.instance.Destroy(view.gameObject);
            }
            if (removed.Count > 0)
            {
                CasinoPlugin.Log.LogInfo(TableName + ": cleared " + removed.Count
                    + " old loose chair(s); the seats are part of the table now.");
            }
        }

        public string GetHoverName()
        {
            return TableName;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            if (nview == null || !nview.IsValid() || !LookingAtGame)
            {
                return "";
            }
            if (BetPanel.IsOpen)
            {
                return "";
            }
            return Localization.instance.Localize(
                GameHoverText(nview.GetZDO()) + HouseHoverLine() + WinningsHoverLine());
        }

        /// <summary>
        /// Collects winnings that didn't fit in the pack, as far as the pack now holds them.
        /// Returns what's still waiting.
        /// </summary>
        internal static long CollectWinnings(Player player)
        {
            long moved = CoinUtil.Collect(player);
            long left = CoinUtil.Owed(player);
            player.Message(MessageHud.MessageType.Center, moved <= 0
                ? "You can't carry any more. Make room and collect again."
                : left > 0
                    ? "Collected " + moved.ToString("N0") + " coins. " + left.ToString("N0") + " still waiting."
                    : "Collected " + moved.ToString("N0") + " coins.");
            return left;
        }

        /// <summary>
        /// On every casino table's hover: winnings waiting for you, and what to collect with;
        /// and collects when you press the key.
        /// </summary>
        internal static string WinningsHoverLine()
        {
            Player player = Player.m_localPlayer;
            long owed = CoinUtil.Owed(player);
            if (owed <= 0)
            {
                return "";
            }
            if (CasinoPlugin.CollectKey.Value.IsDown() && !TextInput.IsVisible() && !Console.IsVisible())
            {
                if (Chat.instance == null || !Chat.instance.HasFocus())
                {
                    owed = CollectWinnings(player);
                    if (owed <= 0)
                    {
                        return "";
                    }
                }
            }
            return "\nWinnings waiting: " + owed.ToString("N0") + " coins   [<color=yellow><b>"
                + CasinoPlugin.CollectKey.Value.MainKey + "</b></color>] Collect";
        }

        /// <summary>Player id of whoever built this table.</summary>
        internal long Creator
        {
            get { return piece != null ? piece.GetCreator() : 0L; }
        }

        /// <summary>Coins held from the bank for the round in play, or 0.</summary>
        internal long Hold
        {
            get
            {
                if (nview == null || !nview.IsValid())
                {
                    return 0L;
                }
                return nview.GetZDO().GetLong(KeyHold, 0L);
            }
        }

        /// <summary>Whether this table pays out from the creator's shared bank.</summary>
        private bool UsesBank
        {
            get { return nview != null && nview.IsValid() && nview.GetZDO().GetInt(KeyHouse, 0) == 1; }
        }

        /// <summary>The bank this table plays from, or null if it has infinite coins or no bank is built.</summary>
        internal HouseBank Bank
        {
            get
            {
                if (!UsesBank)
                {
                    return null;
                }
                string remembered = nview.GetZDO().GetString(KeyBank, "");
                return remembered.Length > 0 ? HouseBank.FindFor(this, remembered) : HouseBank.FindFor(this);
            }
        }

        /// <summary>Whether a round is in play, so the house can't be switched.</summary>
        protected virtual bool Busy { get { return false; } }

        /// <summary>How many coins the bank keeps free to cover this game's next win.</summary>
        protected virtual int BankCoverNeeded { get { return 0; } }

        /// <summary>On the table's own hover: the house toggle, for its builder or an admin.</summary>
        private string HouseHoverLine()
        {
            bool mine = piece != null && piece.IsCreator() || CasinoAccess.LocalIsAdmin;
            if (!mine)
            {
                return "";
            }
            bool bankBuilt = HouseBank.FindFor(this) != null;
            bool onBank = Bank != null;
            string key = "[<color=yellow><b>" + CasinoPlugin.HouseKey.Value.MainKey + "</b></color>]";
            string line = onBank
                ? "\nHouse: the bank   " + key + " Use infinite coins"
                : (bankBuilt ? "\nHouse: infinite coins   " + key + " Use the bank" : "\nHouse: infinite coins (no bank of the builder's nearby)");
            if (onBank || bankBuilt)
            {
                if (CasinoPlugin.HouseKey.Value.IsDown() && !TextInput.IsVisible() && !Console.IsVisible())
                {
                    if (Chat.instance == null || !Chat.instance.HasFocus())
                    {
                        nview.InvokeRPC("Casino_House", onBank ? 0 : 1, CasinoAccess.LocalIsAdmin);
                    }
                }
            }
            return line;
        }

        private void RPC_House(long sender, int mode, bool admin)
        {
            if (!nview.IsOwner())
            {
                return;
            }
            if (!CasinoAccess.PeerIsAdmin(sender) && CasinoAccess.PlayerIdOfPeer(sender) != Creator)
            {
                return;
            }
            if (Busy)
            {
                Tell(sender, "Finish the hand first.");
                return;
            }
            if (mode == 1)
            {
                HouseBank bank = HouseBank.FindFor(this);
                if (bank == null)
                {
                    Tell(sender, "There is no bank of the builder's within "
                        + CasinoPlugin.BankRadius.Value.ToString("0") + " metres.");
                    return;
                }
                // The bank has to have enough free coins to cover a win.
                int needed = BankCoverNeeded;
                if (bank.Available < needed)
                {
                    Tell(sender, "The bank can't back " + TableName + " yet: it needs "
                        + needed.ToString("N0") + " free coins to cover a win.");
                    return;
                }
            }
            nview.GetZDO().Set(KeyHouse, mode == 1 ? 1 : 0);
            nview.GetZDO().Set(KeyBank, mode == 1 ? HouseBank.FindFor(this).Id : "");
            Tell(sender, mode == 1
                ? TableName + " now plays against the bank."
                : TableName + " now plays with infinite coins.");
        }

        /// <summary>
        /// Checks the bank can cover a worst-case payout and holds it; false if it can't.
        /// Only the owner calls this.
        /// </summary>
        protected bool HouseTake(long peer, int bet, int maxPayout)
        {
            ZDO zdo = nview.GetZDO();
            if (zdo.GetInt(KeyHouse, 0) != 1)
            {
                return true;
            }
            HouseBank bank = Bank;
            if (bank == null)
            {
                // The bank was taken apart: fall back to infinite coins from here on.
                zdo.Set(KeyHouse, 0);
                zdo.Set(KeyBank, "");
                return true;
            }
            if (zdo.GetString(KeyBank, "").Length == 0)
            {
                zdo.Set(KeyBank, bank.Id);
            }
            // The stake covers part of the payout; the bank must have the rest free.
            if (bank.Available < System.Math.Max(0, maxPayout - bet))
            {
                Refund(peer, bet, "The house can't cover that bet: its top prize is "
                    + maxPayout.ToString("N0") + " coins. Stake returned.");
                return false;
            }
            bank.Add(bet);                       // the stake goes in
            zdo.Set(KeyHold, zdo.GetLong(KeyHold, 0L) + System.Math.Max(bet, maxPayout)); // and comes back out if it's won
            return true;
        }

        /// <summary>Releases a round's reservation without paying out. Owner only.</summary>
        protected void HouseRelease()
        {
            ZDO zdo = nview.GetZDO();
            if (zdo.GetLong(KeyHold, 0L) != 0L)
            {
                zdo.Set(KeyHold, 0L);
            }
        }

        /// <summary>
        /// Whether the player is looking at the game itself. Overrides can narrow what counts.
        /// </summary>
        protected virtual bool LookingAtGame { get { return true; } }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold)
            {
                return false;
            }
            Player player = user as Player;
            if (player == null || player != Player.m_localPlayer)
            {
                return false;
            }
            if (nview == null || !nview.IsValid() || !LookingAtGame)
            {
                return false;
            }
            if (CasinoPlugin.RequireSeated.Value && !player.IsSitting() && !player.IsAttached())
            {
                player.Message(MessageHud.MessageType.Center, "Take a seat at the table to play.");
                return true;
            }
            OnPlayerInteract(player, alt);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>Where the local player is sitting at this table, if they are.</summary>
        internal bool LocalSeat(out SeatInfo seat)
        {
            seat = new SeatInfo { Slot = -1, Flags = "" };
            if (nview == null || !nview.IsValid())
            {
                return false;
            }
            return BetPiles.FindSeat(nview.GetZDO().GetString(KeySeats, ""), ZNet.GetUID(), out seat);
        }

        /// <summary>The seat nearest the player.</summary>
        protected int NearestSeat(Player player)
        {
            Vector3 local = transform.InverseTransformPoint(player.transform.position);
            float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            return CardTables.NearestSeat(angle, SeatAngles);
        }

        /// <summary>Takes the stake. False if the player can't pay.</summary>
        protected bool TakeStake(Player player, out int bet)
        {
            bet = nview.GetZDO().GetInt(KeyBet, ConfiguredBet);
            if (CoinUtil.TryTake(player, bet))
            {
                return true;
            }
            player.Message(MessageHud.MessageType.Center, "You need " + bet + " coins to play.");
            return false;
        }

        // --- the countdown before a hand is played out ---

        private float deadline = -1f;
        private int lastShown = -1;
        private const string KeyLeft = "casino_left";

        /// <summary>
        /// Starts the countdown that plays a hand out if nobody acts.
        /// </summary>
        protected void StartTimer(int seconds)
        {
            deadline = Time.time + seconds;
            lastShown = -1;
        }

        /// <summary>Stops the countdown; the table shows no timer until one is started again.</summary>
        protected void StopTimer()
        {
            deadline = -1f;
            lastShown = -1;
            nview.GetZDO().Set(KeyLeft, 0);
        }

        /// <summary>True once a running timer reaches zero. Owner only; false if none is started.</summary>
        protected bool TimerExpired()
        {
            if (deadline < 0f)
            {
                return false;
            }
            int shown = Mathf.Max(0, Mathf.CeilToInt(deadline - Time.time));
            if (shown != lastShown)
            {
                lastShown = shown;
                nview.GetZDO().Set(KeyLeft, shown);
                OnCountdown(shown);
            }
            return Time.time >= deadline;
        }

        /// <summary>Runs whenever the shown seconds change, so a game can warn everyone watching.</summary>
        protected virtual void OnCountdown(int secondsLeft)
        {
        }

        /// <summary>Seconds left on a table's play-it-now countdown, or 0 if none is running.</summary>
        protected static int SecondsLeft(ZDO zdo)
        {
            return zdo.GetInt(KeyLeft, 0);
        }

        /// <summary>Seconds until the running countdown reaches zero, or -1 if none is running.</summary>
        protected float TimeLeft
        {
            get { return deadline < 0f ? -1f : Mathf.Max(0f, deadline - Time.time); }
        }

        // --- sending things back to the player ---

        protected void Refund(long peer, int amount, string note)
        {
            nview.InvokeRPC(peer, "Casino_Payout", amount, note);
        }

        protected void Pay(long peer, int amount, string note)
        {
            if (amount > 0 && Hold > 0L)
            {
                HouseBank bank = Bank;
                if (bank != null)
                {
                    bank.Add(-amount); // the bank pays what it covered
                }
            }
            nview.InvokeRPC(peer, "Casino_Payout", amount, note);
        }

        /// <summary>
        /// A prize paid without touching the bank.
        /// </summary>
        protected void PayBonus(long peer, int amount, string note)
        {
            nview.InvokeRPC(peer, "Casino_Payout", amount, note);
        }

        /// <summary>Reports what the player just won (coins above the stake) to the high rollers.</summary>
        protected void Won(long peer, long coins)
        {
            if (coins > 0L)
            {
                nview.InvokeRPC(peer, "Casino_Won", coins);
            }
        }

        protected void Tell(long peer, string text)
        {
            nview.InvokeRPC(peer, "Casino_Private", text);
        }

        /// <summary>Shows the same line to everyone near this table.</summary>
        protected void Announce(string text)
        {
            nview.InvokeRPC(ZNetView.Everybody, "Casino_Announce", text);
        }

        /// <summary>Plays a cue for everyone near this table.</summary>
        protected void Sound(CasinoSound cue)
        {
            nview.InvokeRPC(ZNetView.Everybody, "Casino_Sound", (int)cue);
        }

        /// <summary>Plays a cue for one player only.</summary>
        protected void Sound(long peer, CasinoSound cue)
        {
            nview.InvokeRPC(peer, "Casino_Sound", (int)cue);
        }

        /// <summary>Pays a finished hand and plays the win or loss cue.</summary>
        protected void PayOutcome(long peer, int payout, int bet, string note, bool big = false)
        {
            Pay(peer, payout, note);
            Won(peer, payout - bet);
            if (payout <= 0)
            {
                Sound(peer, CasinoSound.Lose);
            }
            else if (payout > bet)
            {
                Sound(peer, big || payout >= bet * 5 ? CasinoSound.BigWin : CasinoSound.Win);
            }
        }

        /// <summary>Plays a sound just on this player's own ears (bet changes, lock-ins).</summary>
        protected void LocalSound(CasinoSound cue)
        {
            CasinoSounds.Play(cue, transform.position);
        }

        private void RPC_Payout(long sender, int amount, string note)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            long spilled = CoinUtil.Give(player, amount);
            if (spilled > 0L)
            {
                note += "\n" + spilled.ToString("N0")
                    + " coins didn't fit in your pack. Look at any casino table and press "
                    + CasinoPlugin.CollectKey.Value.MainKey + " to collect them.";
            }
            player.Message(MessageHud.MessageType.Center, note);
        }

        private void RPC_Won(long sender, long coins)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            HighRollers.Report(player.GetPlayerName(), coins, TableName);
        }

        private void RPC_Private(long sender, string text)
        {
            Player player = Player.m_localPlayer;
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, text);
            }
        }

        private void RPC_Sound(long sender, int cue)
        {
            CasinoSounds.Play((CasinoSound)cue, transform.position);
        }

        private void RPC_Announce(long sender, string text)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            if (Vector3.Distance(player.transform.position, transform.position) > AnnounceRange)
            {
                return;
            }
            player.Message(MessageHud.MessageType.TopLeft, text);
        }
    }
}
