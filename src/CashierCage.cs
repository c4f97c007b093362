using System;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The cashier's cage — where winnings leave the casino for a purse.
    /// Hovering shows what is waiting for the local player; the collect key
    /// or the use key pays it out.
    /// </summary>
    public class CashierCage : MonoBehaviour, Hoverable, Interactable
    {
        public string GetHoverName()
        {
            return "Cashier's Cage";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            Player p = Player.m_localPlayer;
            // With no local player nothing is owed, and the prompt says so.
            long owed = p != null ? CoinUtil.Owed(p) : 0;
            if (owed <= 0) return "Cashier's Cage\nNo winnings are waiting for you.";
            // Interact only fires for the use key, so the collect key is read
            // here, unless a text field has the keyboard.
            if (CasinoPlugin.CollectKey.Value.IsDown()
                && !TextInput.IsVisible() && !Console.IsVisible()
                && (Chat.instance == null || !Chat.instance.HasFocus()))
            {
                // Collecting inside hover text means the payout runs from the frame the key is
                // seen down; the re-read amount decides what is shown after.
                owed = CasinoTableBase.CollectWinnings(p);
                if (owed <= 0)
                    return "Cashier's Cage\nNo winnings are waiting for you.";
            }
            return Localization.instance.Localize("Cashier's Cage\nWinnings waiting: "
                + owed.ToString("N0") + " coins\n[<color=yellow><b>$KEY_Use</b></color>] Collect");
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the use key does not collect repeatedly.
            if (hold) return false;
            var player = user as Player;
            // Only the local player collects, and only for themselves.
            if (player == null || player != Player.m_localPlayer) return false;
            if (CoinUtil.Owed(player) <= 0)
            {
                player.Message(MessageHud.MessageType.Center,
                    "No winnings are waiting for you.", 0, null);
                // Returns true so the use is consumed even when nothing is paid.
                return true;
            }
            CasinoTableBase.CollectWinnings(player);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
    }
}
