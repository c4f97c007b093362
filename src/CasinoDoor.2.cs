using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The casino's grand doors: two leaves that swing open when the door is switched, with the shared casino note
    /// when they move.
    ///
    /// Anyone may use them, so this is sync-and-play rather than an inventory. The single int in the ZDO is the whole
    /// state - -1 open one way, 0 closed, +1 open the other way. The client decides nothing: it reads the state and
    /// turns towards it every frame, and the sound can start a beat late without the door ever being wrong.
    /// </summary>
    public partial class CasinoDoor : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// One int under this key is the door's whole shared state; every reader clamps it to -1, 0
        /// or +1.
        /// </summary>
        private const string KeyState = "casino_door";
        private const float OpenAngle = 100f;
        private const float DegreesPerSecond = 210f;

        private ZNetView nview;
        private Transform leftLeaf;
        private Transform rightLeaf;
        private float angle;
        /// <summary>
        /// Set straight to the stored state on the first Update, so a door already open when loaded
        /// plays no sound.
        /// </summary>
        private int heard;          // the state the note has followed, so a change plays it once
        private bool started;

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            leftLeaf = transform.Find(CasinoDoorModel.RootName + "/" + CasinoDoorModel.LeftLeaf);
            rightLeaf = transform.Find(CasinoDoorModel.RootName + "/" + CasinoDoorModel.RightLeaf);

            if (nview != null && nview.GetZDO() != null)
            {
                // Registered only when a ZDO exists; a view with no ZDO gets no handler, and an
                // RPC sent to it goes unhandled.
                nview.Register<int>("CasinoDoor_Set", RPC_Set);
            }
        }

        private int State
        {
            get
            {
                if (nview == null || !nview.IsValid())
                {
                    return 0;
                }
                // Clamped on read as well as write, so any other stored value still gives one of
                // the three angles, e.g. 5 reads as +1, 100 degrees.
                return Mathf.Clamp(nview.GetZDO().GetInt(KeyState, 0), -1, 1);
            }
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || leftLeaf == null || rightLeaf == null)
            {
                return;
            }

            int target = State;

            // The angle starts at the stored state rather than easing up from zero, so a world reload swings nothing shut.
            if (!started)
            {
                started = true;
                heard = target;
                angle = target * OpenAngle;
            }
            else if (target != heard)
            {
                // The sound follows a state change whether this client or another caused it,
                // because it compares with the last state heard rather than reacting to the RPC.
                if (CasinoSounds.Enabled)
                {
                    CasinoSounds.PlayPrefab(target == 0 ? "sfx_door_close" : "sfx_door_open", transform.position, 1f);
                }
                heard = target;
            }

            float want = target * OpenAngle;
            if (!Mathf.Approximately(angle, want))
            {
                // At 210 degrees a second a swing from shut to 100 degrees takes about 0.48 s, and
                // a flip from -100 to +100 about 0.95 s.
                angle = Mathf.MoveTowards(angle, want, DegreesPerSecond * Time.deltaTime);
            }

            // The right leaf turns by the negative angle because it is built mirrored, so both
            // leaves swing to the same side of the doorway.
            leftLeaf.localRotation = Quaternion.Euler(0f, angle, 0f);
            rightLeaf.localRotation = Quaternion.Euler(0f, -angle, 0f);
        }

        public string GetHoverName()
        {
            return "Casino Doors";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            if (nview == null || !nview.IsValid())
            {
                return "";
            }
            if (!PrivateArea.CheckAccess(transform.position, 0f, false, false))
            {
                return Localization.instance.Localize("Casino Doors\n$piece_noaccess");
            }
            return Localization.instance.Localize("Casino Doors\n[<color=yellow><b>$KEY_Use</b></color>] "
                + (State == 0 ? "Open" : "Close"));
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold)                                                       // a held key cannot drive a two-way door
            {
                return false;
            }
            if (nview == null || !nview.IsValid() || user == null)
            {
                return false;
            }
            // Denied use still reports handled, so the interaction is consumed rather than passed
            // on.
            if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
            {
                return true;
            }
            // The way a closed door opens follows the side of the doorway the player stands on.
            int want = 0;
            // Any open door closes to 0 whichever side it is used from; only a closed door picks a
            // direction.
            if (State == 0)
            {
                float side = Vector3.Dot(user.transform.position - transform.position, transform.forward);
                // Standing exactly in the door's plane counts as the -1 side.
                want = side > 0f ? 1 : -1;
            }
            // Every client sends the request; only the owner writes the ZDO, and every client then
            // animates from that shared value.
            nview.InvokeRPC("CasinoDoor_Set", want);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void RPC_Set(long sender, int state)
        {
            // Only the owner writes, so two players pressing at once end with whichever request
            // the owner handles last.
            if (!nview.IsOwner())
            {
                return;
            }
            nview.GetZDO().Set(KeyState, Mathf.Clamp(state, -1, 1));
        }
    }
}
