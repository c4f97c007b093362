/*
 * Drives the two door leaves from a shared state of -1, 0 or 1 kept in the network object, where 0
 * is closed and the sign picks which way the doors open. Interact works out a new state and sends
 * it by RPC, and only the owner writes it into the Zdo. Update then reads that state on every peer
 * each frame. It plays a sound when the state changes and eases the leaves toward the matching
 * angle.
 */
using UnityEngine;

namespace NorvaDor
{
    // Open and close the casino's swing doors.
    public partial class CasinoDoor : MonoBehaviour, Hoverable, Interactable
    {
        // The open state rides in the Zdo, so every peer knows which way the doors are meant to swing
        private const string KeyState = "casino_door";

        /// <summary>
        /// Each state is multiplied by this angle, so -1 gives -100 degrees, 0 gives 0 and 1 gives
        /// 100.
        /// </summary>
        private const float OpenAngle = 100f;
        /// <summary>
        /// At this speed a leaf goes from closed to fully open (100 degrees) in about 0.48 seconds.
        /// </summary>
        private const float DegreesPerSecond = 210f;

        private ZNetView nview;
        private Transform leftLeaf;
        private Transform rightLeaf;
        private float angle;
        /// <summary>
        /// The last state a sound was played for, or the state taken silently on the first update.
        /// </summary>
        private int heard;
        private bool started;

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            leftLeaf = transform.Find($"{CasinoDoorModel.RootName}/{CasinoDoorModel.LeftLeaf}");
            rightLeaf = transform.Find($"{CasinoDoorModel.RootName}/{CasinoDoorModel.RightLeaf}");
            // The leaves are still looked up without a Zdo, but the RPC handler is registered only
            // when one exists.
            if (nview == null || nview.GetZDO() == null)
            {
                return;
            }
            nview.Register<int>("CasinoDoor_Set", RPC_Set);
        }

        /// <summary>
        /// Reads 0 (closed) while the view is missing or invalid, and clamps any stored value into
        /// -1..1.
        /// </summary>
        private int State => nview != null && nview.IsValid() ? Mathf.Clamp(nview.GetZDO().GetInt(KeyState), -1, 1) : 0;

        private void Update()
        {
            if (nview == null || !nview.IsValid() || leftLeaf == null || rightLeaf == null)
            {
                return;
            }
            int state = State;
            if (!started)
            {
                // Loaded in whatever state: take it silently instead of swinging into it
                started = true;
                heard = state;
                angle = state * OpenAngle;
            }
            else if (state != heard)
            {
                if (CasinoSounds.Enabled)
                {
                    CasinoSounds.PlayPrefab(state == 0 ? "sfx_door_close" : "sfx_door_open", transform.position, 1.0f);
                }
                heard = state;
            }
            float target = state * OpenAngle;
            if (!Mathf.Approximately(angle, target))
            {
                // MoveTowards never overshoots the target, so the leaves stop exactly at the
                // target angle.
                angle = Mathf.MoveTowards(angle, target, DegreesPerSecond * Time.deltaTime);
            }
            leftLeaf.localRotation = Quaternion.Euler(0f, angle, 0f);
            // The right leaf takes the negated angle so the two leaves mirror each other: at state
            // 1 the left leaf turns to 100 degrees and the right leaf to -100.
            rightLeaf.localRotation = Quaternion.Euler(0f, -angle, 0f);
        }

        public string GetHoverName() => "Casino Doors";

        public float GetHoverOffset() => 0f;

        public string GetHoverText()
        {
            if (nview == null || !nview.IsValid())
            {
                return "";
            }
            if (!PrivateArea.CheckAccess(transform.position))
            {
                return Localization.instance.Localize("Casino Doors\n$piece_noaccess");
            }
            return Localization.instance.Localize("Casino Doors\n[<color=yellow><b>$KEY_Use</b></color>] " + (State == 0 ? "Open" : "Close"));
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold)
            {
                return false;
            }
            if (nview == null || !nview.IsValid() || user == null)
            {
                return false;
            }
            if (!PrivateArea.CheckAccess(transform.position, 0f, flash: true))
            {
                // Returns true so the use counts as handled even though the door state doesn't
                // change.
                return true;
            }
            // Opening picks the swing direction from the side of the doors the user stands on
            int open = 0;
            if (State == 0)
            {
                // A user standing on the forward side gets a positive dot product and state 1, and
                // one behind gets -1. When the door is already open, open stays 0 and the click
                // closes it.
                open = Vector3.Dot(user.transform.position - transform.position, transform.forward) > 0f ? 1 : -1;
            }
            nview.InvokeRPC("CasinoDoor_Set", open);
            return true;
        }

        public bool UseItem(Humanoid user, global::ItemDrop.ItemData item) => false;

        private void RPC_Set(long sender, int state)
        {
            // Only the owner writes the state. The other peers pick up the change when Update
            // reads the Zdo.
            if (!nview.IsOwner())
            {
                return;
            }
            nview.GetZDO().Set(KeyState, Mathf.Clamp(state, -1, 1));
        }
    }
}
