using HarmonyLib;
using UnityEngine;

namespace NorvaDor
{
    // A casino seat's hover text gains the player's winnings line. While the bet panel is open,
    // the seat shows no prompt at all.
    [HarmonyPatch(typeof(Chair), "GetHoverText")]
    internal static class SeatWinningsPatch
    {
        static void Postfix(Chair __instance, ref string __result)
        {
            // Only chairs under a casino table are changed; every other chair keeps its vanilla
            // hover text.
            if (__instance == null || __instance.GetComponentInParent<CasinoTableBase>() == null)
            {
                return;
            }
            // An empty result hides the whole prompt, including the sit hint, so the seat offers
            // nothing while a bet is being placed.
            if (BetPanel.IsOpen)
            {
                __result = "";
                return;
            }
            __result = __result + CasinoTableBase.WinningsHoverLine();
        }
    }
}
