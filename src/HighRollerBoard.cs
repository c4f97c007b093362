/*
 * Keeps the face of a placed board in step with the world's biggest wins, and gives its hover
 * text. Once a second, if the local player is within 60 units or there is no local player, Update
 * compares HighRollers.Version with the version it last painted. It repaints only when the two
 * differ. The first repaint swaps the prefab's shared page for a texture and material instance
 * that this component owns and destroys. The hover text reads the same list but stops at
 * HighRollerList.Shown rows.
 */
using System.Text;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The board hanging at a game point, listing the biggest wins in the world.
    /// </summary>
    public class HighRollerBoard : MonoBehaviour, Hoverable
    {
        private Renderer face;
        private Texture2D texture;
        private Material material;
        /// <summary>
        /// Starts below any Version, which begins at 0 and only goes up, so the first check always
        /// paints.
        /// </summary>
        private int shown = -1;
        private float nextCheck;
        private const float ActiveRange = 60f;

        private void Awake()
        {
            // Relies on the names HighRollerBoardModel.Build gives the root and the face; without
            // the face renderer Update does nothing.
            Transform faceTransform = transform.Find(HighRollerBoardModel.RootName + "/" + HighRollerBoardModel.FaceName);
            face = faceTransform != null ? faceTransform.GetComponent<Renderer>() : null;
        }

        private void OnDestroy()
        {
            if (texture != null)
            {
                Destroy(texture);
            }
            if (material != null)
            {
                Destroy(material);
            }
        }

        private void Update()
        {
            if (face == null || Time.time < nextCheck)
            {
                return;
            }
            nextCheck = Time.time + 1f;

            Player player = Player.m_localPlayer;
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
            {
                return;
            }

            // Read before the version check because the getter sets the RPCs up and, on a client,
            // asks the server for the list at most once a minute.
            HighRollerList rollers = HighRollers.List;
            if (HighRollers.Version == shown)
            {
                return;
            }
            shown = HighRollers.Version;

            if (texture == null)
            {
                texture = HighRollerBoardModel.NewTexture();
                // Renderer.material gives this renderer its own material copy, so the new page
                // stays on this board; OnDestroy frees both the copy and the texture.
                material = face.material;
                material.mainTexture = texture;
            }
            HighRollerBoardModel.Fill(texture, BoardPainter.Paint(rollers.Entries));
        }

        public string GetHoverName()
        {
            return "High Rollers' Board";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            System.Collections.Generic.IList<HighRoller> rollers = HighRollers.List.Entries;
            StringBuilder text = new StringBuilder("High Rollers' Board\nThe biggest wins in this world");
            if (rollers.Count == 0)
            {
                return text.Append("\nNobody has won anything yet.").ToString();
            }

            // Stops at Shown even when more wins are kept.
            for (int slot = 0; slot < rollers.Count && slot < HighRollerList.Shown; slot++)
            {
                HighRoller roller = rollers[slot];
                text.Append('\n').Append(slot + 1).Append(". <color=yellow>").Append(roller.Name).Append("</color>  ")
                    .Append(roller.Coins.ToString("N0")).Append(" coins");
                if (!string.IsNullOrEmpty(roller.Game))
                {
                    text.Append("  (").Append(roller.Game).Append(')');
                }
            }
            return text.ToString();
        }
    }
}
