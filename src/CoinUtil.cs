using System;
using System.Globalization;
using UnityEngine;

namespace NorvaDor
{
    // Stakes and winnings are in the game's own coins. Winnings go straight into
    // the inventory as far as they fit; the rest is kept owed on the player
    // (Player.m_customData["NorvaDor.WinningsOwed"]) and collected later.
    // Stakes are validated in full before anything is taken.
    internal static class CoinUtil
    {
        private const string Token = "$item_coins";
        private const string PrefabName = "Coins";
        private const string OwedKey = "NorvaDor.WinningsOwed";

        public static int Count(Player p)
        {
            return p.GetInventory().CountItems(Token, -1, true);
        }

        // Hands out as much as fits and leaves the rest with the caller. Built
        // directly rather than through Humanoid.PickupPrefab because that one is
        // void: you cannot ask it "did it all fit".
        // Returns the amount LEFT, so the caller never books money that was not given.
        public static long GiveWhatFits(Player p, long amount)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(PrefabName);
            if (prefab == null) return amount;

            Inventory inv = p.GetInventory();
            ItemDrop.ItemData data = prefab.GetComponent<ItemDrop>().m_itemData;
            int stack = Mathf.Max(1, data.m_shared.m_maxStackSize);

            // With no weight per coin the carry limit imposes no cap, and only inventory slots
            // limit the grant.
            long roomByWeight = long.MaxValue;
            if (data.m_shared.m_weight > 0f)
                roomByWeight = (long)Mathf.Max(0f,
                    Mathf.Floor((p.GetMaxCarryWeight() - inv.GetTotalWeight()) / data.m_shared.m_weight));

            long toGive = Math.Min(amount, roomByWeight);
            while (toGive > 0)
            {
                // Each pass adds at most one full stack, so a large amount fills stack by stack
                // and the int cast never overflows.
                int portion = (int)Math.Min(toGive, stack);

                // Try the whole portion first, then halve down to whatever still
                // fits, so a partially full inventory takes SOME of a large grant
                // rather than nothing at all.
                while (portion > 0 && !inv.CanAddItem(prefab, portion))
                    portion /= 2;
                // The loop stops once nothing more fits or AddItem refuses; whatever remains in
                // amount is returned as not given.
                if (portion == 0 || !inv.AddItem(prefab, portion)) break;
                toGive -= portion;
                amount -= portion;
            }
            return amount;
        }

        // Winnings still owed to this player, read from Player.m_customData.
        public static long Owed(Player p)
        {
            if (p == null || !p.m_customData.TryGetValue(OwedKey, out string raw)) return 0;
            // Invariant culture on BOTH read and write, so the stored amount does not
            // depend on the locale.
            if (!long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v)) return 0;
            // A negative stored value reads as nothing owed.
            return v < 0 ? 0 : v;
        }

        private static void SetOwed(Player p, long owed)
        {
            // Zero removes the key, so a player with nothing owed carries no entry.
            if (owed > 0)
                p.m_customData[OwedKey] = owed.ToString(CultureInfo.InvariantCulture);
            else
                p.m_customData.Remove(OwedKey);
        }

        // Hands over as much of the owed winnings as fits; returns the amount given.
        public static long Collect(Player p)
        {
            long owed = Owed(p);
            if (owed <= 0) return 0;
            long left = GiveWhatFits(p, owed);   // partial claims leave the rest
            SetOwed(p, left);
            return owed - left;
        }

        // True only if the caller may then stake; validates the FULL bet up front.
        public static bool TryTake(Player p, int amount)
        {
            Inventory inv = p.GetInventory();
            // If the count falls short, nothing is removed, so a bet is either taken in full or
            // not at all.
            if (inv.CountItems(Token, -1, true) < amount) return false;
            inv.RemoveItem(Token, amount, -1, true);
            return true;
        }

        public static long Give(Player p, long amount)   // returns the amount that did not fit and is now owed
        {
            if (amount <= 0) return 0;
            long left = GiveWhatFits(p, amount);
            // What did not fit is added to the winnings owed.
            if (left > 0) SetOwed(p, (Owed(p) + left));
            return left;
        }
    }
}
