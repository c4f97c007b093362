/*
 * Keeps a coin balance and a separate slot jackpot pool on a placed piece's ZDO, and lets nearby
 * casino tables by the same crafter draw on it. Balance and pot changes go through Add or AddPot.
 * The ZDO owner writes them directly, and any other peer forwards them by RPC to the owner.
 * Withdrawals are always decided on the owner, which checks the caller and the free balance, then
 * RPCs the coins back to the requester. A Harmony prefix blocks removal of a bank that still holds
 * a balance, and HouseBankModel builds the chest's visuals, collider and damage immunity onto the
 * prefab.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace NorvaDor
{
    // House Bank — a per-casino chest of coins the tables borrow from.
    // Every table of the same crafter inside the bank's radius shares the balance.
    // Its owner (the crafter, or an admin) can deposit and withdraw.
    public class HouseBank : MonoBehaviour, Interactable, Hoverable
    {
        /// <summary>
        /// Registry of every live bank with a ZDO, searched by FindFor; entries are added in Awake
        /// and removed in OnDestroy.
        /// </summary>
        internal static readonly List<HouseBank> All = new List<HouseBank>();

        /// <summary>
        /// ZDO keys; the balance is stored in whole coins, the pot in hundredths of a coin.
        /// </summary>
        private const string KeyBalance = "bank_balance";
        private const string KeyPot = "bank_potc";
        private ZNetView nview;
        private Piece piece;

        /// <summary>
        /// A bank whose view has no ZDO is neither listed nor given RPC handlers, so FindFor never
        /// returns it and RPCs sent to it have no handler here.
        /// </summary>
        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            piece = GetComponent<Piece>();
            if (nview == null || nview.GetZDO() == null) return;

            All.Add(this);
            nview.Register<long>("Bank_Add", RPC_Add);
            nview.Register<long>("Bank_Pot", RPC_Pot);
            nview.Register<long, bool>("Bank_Withdraw", RPC_Withdraw);
            nview.Register<long>("Bank_Give", RPC_Give);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        /// <summary>
        /// Checked before every ZDO read, so the read-only properties fall back to 0 or an empty
        /// string instead of touching a missing ZDO.
        /// </summary>
        private bool Valid => nview != null && nview.IsValid();

        /// <summary>
        /// The crafter's player id, matched against a table's creator in FindFor and against the
        /// peer's player id in RPC_Withdraw.
        /// </summary>
        internal long Creator => piece != null ? piece.GetCreator() : 0L;
        internal string Id => Valid ? nview.GetZDO().m_uid.ToString() : "";

        // ---------- balance ----------

        internal long Balance => Valid ? nview.GetZDO().GetLong(KeyBalance, 0L) : 0L;

        // The slot jackpot pool, in hundredths of a coin. It never mixes with the
        // ordinary balance a player withdraws.
        internal long PotHundredths => Valid ? nview.GetZDO().GetLong(KeyPot, 0L) : 0L;

        /// <summary>
        /// Integer division truncates, so 250 hundredths shows as a pot of 2 coins.
        /// </summary>
        internal long Pot => PotHundredths / 100L;

        // Feeds the jackpot pool.
        internal void AddPot(long hundredths)
        {
            // The owner applies the change directly; any other peer sends it to the bank's owner,
            // and RPC_Pot checks ownership again on arrival.
            if (!Valid || hundredths == 0) return;
            if (nview.IsOwner()) ApplyPot(hundredths);
            else nview.InvokeRPC("Bank_Pot", hundredths);
        }

        private void ApplyPot(long hundredths)
        {
            ZDO zdo = nview.GetZDO();
            // Clamped at zero, so a draw larger than the pool leaves 0 rather than a negative
            // pool.
            zdo.Set(KeyPot, Math.Max(0L, zdo.GetLong(KeyPot, 0L) + hundredths));
        }

        private void RPC_Pot(long sender, long hundredths)
        {
            if (nview.IsOwner()) ApplyPot(hundredths);
        }

        // Coins the house has promised away — in-flight hands' hold. Withdrawals
        // never reach into these.
        internal long Held
        {
            get
            {
                long total = 0;
                foreach (CasinoTableBase table in CasinoTableBase.All)
                {
                    // Sums the Hold of every table whose Bank is this instance, so it is
                    // recomputed on each read rather than stored.
                    if (table != null && table.Hold > 0 && table.Bank == this) total += table.Hold;
                }

                return total;
            }
        }

        // Withdrawable right now.
        internal long Available => Math.Max(0L, Balance - Held);

        /// <summary>
        /// Local-only check: the local player crafted the piece, or is an admin; withdrawals are
        /// checked again on the owner.
        /// </summary>
        private bool LocalCanManage => (piece != null && piece.IsCreator()) || CasinoAccess.LocalIsAdmin;

        // The bank serving a table: same crafter, within BankRadius. When several
        // overlap, the nearest. Null while the table has no bank in reach.
        internal static HouseBank FindFor(CasinoTableBase table, string id)
        {
            long creator = table.Creator;
            float radius = Mathf.Max(1f, CasinoPlugin.BankRadius.Value);

            foreach (HouseBank bank in All)
            {
                if (bank == null || !bank.Valid || bank.Creator != creator || bank.Id != id) continue;
                return (bank.transform.position - table.transform.position).sqrMagnitude <= radius * radius ? bank : null;
            }

            return null;
        }

        internal static HouseBank FindFor(CasinoTableBase table)
        {
            long creator = table.Creator;
            float radius = Mathf.Max(1f, CasinoPlugin.BankRadius.Value);
            HouseBank best = null;
            // Starting bestSqr at the squared radius both excludes banks out of range and, as
            // closer banks are found, keeps only the nearest one; a tie at equal distance goes to
            // the later one in the list.
            float bestSqr = radius * radius;

            foreach (HouseBank bank in All)
            {
                if (bank == null || !bank.Valid || bank.Creator != creator) continue;
                float sqr = (bank.transform.position - table.transform.position).sqrMagnitude;
                if (sqr <= bestSqr) { bestSqr = sqr; best = bank; }
            }

            return best;
        }

        // ---------- balance changes (owner simulates) ----------

        internal void Add(long delta)
        {
            // Same owner-or-RPC routing as AddPot; a delta of zero sends nothing.
            if (!Valid || delta == 0) return;
            if (nview.IsOwner()) Apply(delta);
            else nview.InvokeRPC("Bank_Add", delta);
        }

        private void Apply(long delta)
        {
            ZDO zdo = nview.GetZDO();
            // Clamped at zero, so taking more than the balance leaves 0.
            zdo.Set(KeyBalance, Math.Max(0L, zdo.GetLong(KeyBalance, 0L) + delta));
        }

        private void RPC_Add(long sender, long delta)
        {
            if (nview.IsOwner()) Apply(delta);
        }

        // ---------- Hoverable ----------

        public string GetHoverName()
        {
            return "House Bank";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            if (!Valid) return "";

            // Players who can't manage the bank see no numbers at all, only the locked notice.
            if (!LocalCanManage)
            {
                return "House Bank\n<color=#a0a0a0>Locked. Only its owner can open it.</color>";
            }

            long held = Held;
            string text = "House Bank\nBalance: " + Balance.ToString("N0") + " coins";
            if (held > 0) text += "\nHeld for hands in play: " + held.ToString("N0");
            if (Pot > 0)
                text += "\nSlot jackpot (prize money, not yours to withdraw): " + Pot.ToString("N0");
            // The $KEY_ tokens are swapped for the player's bound keys by the Localize call below.
            text += "\n[<color=yellow><b>$KEY_Use</b></color>] Deposit   [<color=yellow><b>$KEY_AltPlace</b></color> + " +
                    "<color=yellow><b>$KEY_Use</b></color>] Withdraw";
            return Localization.instance.Localize(text);
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // A held use is declined so the prompt opens once per press.
            if (hold) return false;
            Player player = user as Player;
            if (player == null || player != Player.m_localPlayer || !Valid) return false;

            if (!LocalCanManage)
            {
                player.Message(MessageHud.MessageType.Center, "This bank isn't yours.");
                return true;
            }

            // Alt opens a withdraw prompt showing Available, and a plain use opens a deposit
            // prompt showing the coins carried; the actual amount is handled in
            // AmountPrompt.SetText.
            string prompt = alt
                ? "Withdraw how many coins? (" + Available.ToString("N0") + " free, leave empty for all)"
                : "Deposit how many coins? (you carry " + CoinUtil.Count(player).ToString("N0") +
                  ", leave empty for all)";

            // The 12 limits the characters typed into the prompt.
            TextInput.instance.RequestText(new AmountPrompt(this, alt), prompt, 12);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void Deposit(Player player, long amount)
        {
            // The input may be long.MaxValue for "all", and capping it at the carried count first
            // keeps the int cast in range.
            int amt = (int)Math.Min(amount, CoinUtil.Count(player));
            if (amt <= 0 || !CoinUtil.TryTake(player, amt))
            {
                player.Message(MessageHud.MessageType.Center, "You have no coins to deposit.");
                return;
            }

            // Coins are removed from the inventory before the bank is credited, and only if
            // TryTake succeeded.
            Add(amt);
            player.Message(MessageHud.MessageType.Center, "Deposited " + amt.ToString("N0") + " coins.");
        }

        private void RequestWithdraw(long amount)
        {
            // The local admin flag goes along with the request, but RPC_Withdraw checks the
            // sender's rights itself.
            nview.InvokeRPC("Bank_Withdraw", amount, CasinoAccess.LocalIsAdmin);
        }

        private void RPC_Withdraw(long sender, long amount, bool admin)
        {
            // Only the owner decides withdrawals, so the balance check and the debit happen where
            // the ZDO is written.
            if (!nview.IsOwner()) return;
            if (!CasinoAccess.PeerIsAdmin(sender) && CasinoAccess.PlayerIdOfPeer(sender) != Creator) return; // only the crafter, unless an admin

            // For example, asking for 1000 with 300 available gives 300 and leaves the held coins
            // in the balance; "all" arrives as long.MaxValue and also resolves to Available.
            long give = Math.Min(amount, Available);
            if (give <= 0)
            {
                // A zero reply lets the requester show the "no free coins" message.
                nview.InvokeRPC(sender, "Bank_Give", 0L);
                return;
            }

            // The debit happens before the coins are sent, so a second request checked after this
            // one sees the lower balance.
            Apply(-give);
            nview.InvokeRPC(sender, "Bank_Give", give);
        }

        private void RPC_Give(long sender, long amount)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            if (amount <= 0)
            {
                player.Message(MessageHud.MessageType.Center, "There are no free coins in the bank.");
                return;
            }

            // Coins that don't fit in the inventory are credited back to the bank through Add. For
            // example, withdrawing 300 with room for 250 gives 250 and returns 50.
            long overflow = CoinUtil.GiveWhatFits(player, amount);
            if (overflow > 0) Add(overflow);

            string text = "Withdrew " + (amount - overflow).ToString("N0") + " coins.";
            if (overflow > 0) text += " You can't carry more, so " + overflow.ToString("N0") + " went back in the bank.";
            player.Message(MessageHud.MessageType.Center, text);
        }

        // ---------- removal ----------

        // Asked by Player.CheckCanRemovePiece: only its owner may remove the bank,
        // and only once it is empty.
        internal string RemovalBlock()
        {
            if (!Valid) return null;
            if (!LocalCanManage) return "Only its owner can remove this bank.";
            if (Balance > 0) return "Empty the bank before removing it.";
            return null;
        }

        /// <summary>
        /// Receives the typed amount from the game's text input and sends it on as a deposit or a
        /// withdraw request, depending on which prompt was opened.
        /// </summary>
        private sealed class AmountPrompt : TextReceiver
        {
            private readonly HouseBank bank;
            private readonly bool withdraw;

            public AmountPrompt(HouseBank bank, bool withdraw)
            {
                this.bank = bank;
                this.withdraw = withdraw;
            }

            public string GetText()
            {
                return "";
            }

            public void SetText(string text)
            {
                if (bank == null || !bank.Valid) return;
                Player player = Player.m_localPlayer;
                if (player == null) return;

                // Strips thousands separators and spaces, so "1,000" and "1 000" both parse as
                // 1000.
                text = (text ?? "").Trim().Replace(",", "").Replace(" ", "");
                long amount;

                if (text.Length == 0 || text.Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    // Empty input or "all" means as much as possible; Deposit and RPC_Withdraw cap
                    // it at what is actually carried or available.
                    amount = long.MaxValue;
                }
                else if (!long.TryParse(text, out amount) || amount <= 0)
                {
                    player.Message(MessageHud.MessageType.Center, "That isn't a number of coins.");
                    return;
                }

                if (withdraw) bank.RequestWithdraw(amount);
                else bank.Deposit(player, amount);
            }
        }
    }

    /// <summary>
    /// Harmony prefix on the game's piece-removal check; __0 is the piece being removed.
    /// </summary>
    [HarmonyPatch(typeof(Player), "CheckCanRemovePiece")]
    internal static class BankRemovalPatch
    {
        private static bool Prefix(Player __instance, Piece __0, ref bool __result)
        {
            HouseBank bank = __0 != null ? __0.GetComponent<HouseBank>() : null;
            string block = bank != null ? bank.RemovalBlock() : null;
            // Returning true lets the original check run for every piece that isn't a bank, or a
            // bank that allows removal.
            if (block == null) return true;

            __instance.Message(MessageHud.MessageType.Center, block);
            // Returning false skips the original, so this false result alone decides that the
            // piece stays.
            __result = false;
            return false;
        }
    }

    // A big strongbox of wood, steel and gold — something tables short of money
    // can dip into.
    public static class HouseBankModel
    {
        /// <summary>
        /// Name of the child transform that holds every visual part built below.
        /// </summary>
        public const string RootName = "HouseBankVisual";

        public static void Build(GameObject prefab)
        {
            // Clears the prefab's existing visuals before the new parts are added under the root.
            TableModelKit.Strip(prefab);

            Transform root = TableModelKit.Root(prefab, RootName);
            Texture2D tex = TableModelKit.WoodTexture();
            Material wood = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), tex, 0.15f);
            Material woodDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), tex, 0.12f);
            Material metal = TableModelKit.Make(new Color(0.20f, 0.21f, 0.24f), null, 0.45f, 0.7f);
            Material gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material dark = TableModelKit.Make(new Color(0.04f, 0.04f, 0.05f), null, 0.1f, 0f);

            // Rotates a cylinder's length axis from Y onto X. With the default cylinder 2 units
            // tall, a Y scale of 0.50 spans the 1.0-wide body, and the X scale becomes the lid's
            // height.
            Quaternion lieFlat = Quaternion.Euler(0f, 0f, 90f);

            // Feet lift the chest off the ground.
            foreach (float x in new[] { -0.40f, 0.40f })
                foreach (float z in new[] { -0.22f, 0.22f })
                    TableModelKit.Part(root, "Foot", PrimitiveType.Cube, new Vector3(x, 0.03f, z),
                        new Vector3(0.16f, 0.06f, 0.14f), Vector3.zero, wood);

            // The body covers y 0.06 to 0.50, resting on feet that reach 0.06. The lid is centred
            // on the body's top edge, so its lower half sits inside the body.
            TableModelKit.Part(root, "Body", PrimitiveType.Cube, new Vector3(0f, 0.28f, 0f),
                new Vector3(1.0f, 0.44f, 0.60f), Vector3.zero, woodDark);
            TableModelKit.Part(root, "Lid", PrimitiveType.Cylinder, new Vector3(0f, 0.50f, 0f),
                new Vector3(0.46f, 0.50f, 0.60f), lieFlat, wood);

            // A steel rim band.
            TableModelKit.Part(root, "LidRim", PrimitiveType.Cube, new Vector3(0f, 0.50f, 0f),
                new Vector3(1.02f, 0.03f, 0.62f), Vector3.zero, metal);

            // Steel straps binding the chest, over body and lid.
            foreach (float sx in new[] { -0.34f, 0f, 0.34f })
            {
                TableModelKit.Part(root, "Band", PrimitiveType.Cube, new Vector3(sx, 0.28f, 0f),
                    new Vector3(0.07f, 0.45f, 0.62f), Vector3.zero, metal);
                // A Y scale of 0.035 makes each lid band 0.07 long, the same width as the body
                // band beneath it.
                TableModelKit.Part(root, "LidBand", PrimitiveType.Cylinder,
                    new Vector3(sx, 0.50f, 0f), new Vector3(0.48f, 0.035f, 0.62f), lieFlat, metal);
            }

            // End caps close the lid cylinders' flat ends.
            foreach (float ex in new[] { -0.50f, 0.50f })
            {
                TableModelKit.Part(root, "EndCap", PrimitiveType.Cube, new Vector3(ex, 0.28f, 0f),
                    new Vector3(0.03f, 0.45f, 0.62f), Vector3.zero, metal);
                // A Y scale of 0.015 gives a 0.03-thick disc, matching the end cap's thickness.
                TableModelKit.Part(root, "LidEnd", PrimitiveType.Cylinder,
                    new Vector3(ex, 0.50f, 0f), new Vector3(0.48f, 0.015f, 0.62f), lieFlat, metal);
                // Set at ±0.53, just outside the ±0.50 end caps, and turned to point along Z.
                TableModelKit.Part(root, "Handle", PrimitiveType.Cylinder,
                    new Vector3(ex * 1.06f, 0.30f, 0f), new Vector3(0.03f, 0.10f, 0.03f),
                    Quaternion.Euler(90f, 0f, 0f), gold);
            }

            // The lock, on the +Z side.
            const float zFace = 0.30f;
            // Small Z offsets past the 0.30 front face stack the plate, the hasp and the keyhole
            // in front of one another.
            TableModelKit.Part(root, "LockPlate", PrimitiveType.Cube,
                new Vector3(0f, 0.43f, zFace + 0.012f), new Vector3(0.16f, 0.18f, 0.02f),
                Vector3.zero, gold);
            TableModelKit.Part(root, "LockHasp", PrimitiveType.Cube,
                new Vector3(0f, 0.53f, zFace + 0.020f), new Vector3(0.07f, 0.10f, 0.02f),
                Vector3.zero, gold);
            TableModelKit.Part(root, "Keyhole", PrimitiveType.Cylinder,
                new Vector3(0f, 0.43f, zFace + 0.022f), new Vector3(0.035f, 0.003f, 0.035f),
                Quaternion.Euler(90f, 0f, 0f), dark);
            TableModelKit.Part(root, "KeyholeSlot", PrimitiveType.Cube,
                new Vector3(0f, 0.395f, zFace + 0.022f), new Vector3(0.014f, 0.050f, 0.006f),
                Vector3.zero, dark);

            // Decorative stud rows on front and back.
            foreach (float zsign in new[] { -(zFace + 0.012f), zFace + 0.012f })
                foreach (float sx in new[] { -0.34f, 0.34f })
                    foreach (float y in new[] { 0.14f, 0.28f, 0.42f })
                        TableModelKit.Part(root, "Stud", PrimitiveType.Sphere,
                            new Vector3(sx, y, zsign), Vector3.one * 0.03f,
                            Quaternion.identity, gold);

            // One collider for the whole chest.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0.37f, 0f),
                new Vector3(1.04f, 0.74f, 0.64f));

            WearNTear wear = prefab.GetComponent<WearNTear>();
            if (wear != null)
            {
                // Immune to every damage type listed, so attacks don't wear the chest down.
                wear.m_damages = new HitData.DamageModifiers
                {
                    m_blunt = HitData.DamageModifier.Immune,
                    m_slash = HitData.DamageModifier.Immune,
                    m_pierce = HitData.DamageModifier.Immune,
                    m_chop = HitData.DamageModifier.Immune,
                    m_pickaxe = HitData.DamageModifier.Immune,
                    m_fire = HitData.DamageModifier.Immune,
                    m_frost = HitData.DamageModifier.Immune,
                    m_lightning = HitData.DamageModifier.Immune,
                    m_poison = HitData.DamageModifier.Immune,
                    m_spirit = HitData.DamageModifier.Immune
                };
                // Also turns off wear from a missing support and from having no roof.
                wear.m_noSupportWear = true;
                wear.m_noRoofWear = true;
            }
        }
    }
}
