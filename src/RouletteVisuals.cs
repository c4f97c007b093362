using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Spins the wheel and throws the ball when the server commits to a result. The head idles
    /// at a slow continuous spin while someone is near; a spin adds decelerating extra turns on
    /// top of the idle pace, and the ball circles the track before settling into the result's pocket.
    /// </summary>
    public class RouletteVisuals : MonoBehaviour
    {
        private const float IdleDegreesPerSecond = 14f;
        private const float ExtraTurnsDegrees = 720f;
        /// <summary>The ball's extra turns.</summary>
        private const float BallTurns = 7f;
        /// <summary>
        /// The idle spin only runs at full speed within this range. The whole update is skipped
        /// beyond ActiveRange.
        /// </summary>
        private const float IdleRange = 8f;
        /// <summary>
        /// The ball's resting radius inside the pockets.
        /// </summary>
        private static float PocketR { get { return 0.2675f; } }
        private const float IdleEase = 10f;   // deg/s²
        private const float TrackR = 0.445f;
        private const float ActiveRange = 40f;

        private ZNetView nview;
        private Transform wheelHead, ball;
        private bool started, spinning;
        private bool landedSound;
        private int lastSpins;
        private float spinStart, spinStartAngle, ballEndAngle;
        private int target;
        private float idleAngle, idleSpeed;

        private void Awake()
        {
            nview = GetComponentInParent<ZNetView>();
            var wheel = transform.Find(RouletteTableModel.WheelName);
            if (wheel != null)
            {
                wheelHead = wheel.Find(RouletteTableModel.HeadName);
                ball = wheel.Find(RouletteTableModel.BallName);
            }
            // A random start angle keeps several tables from showing the same wheel angle.
            idleAngle = Random.value * 360f;
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || wheelHead == null || ball == null) return;
            var zdo = nview.GetZDO();
            if (zdo == null) return;

            var local = Player.m_localPlayer;
            if (local != null && (local.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
            {
                started = false;
                return;
            }

            int spins = zdo.GetInt("rl_spins", 0);
            int result = zdo.GetInt("rl_result", 0);

            // On the first frame the current spin counter is adopted without animating it, so a
            // result that was already stored is not replayed on load or when the player comes into
            // range.
            if (!started)
            {
                started = true;
                lastSpins = spins;
                target = result;
            }
            else if (spins != lastSpins)
            {
                lastSpins = spins;
                target = result;
                spinning = true;
                landedSound = false;
                spinStart = Time.time;
                spinStartAngle = idleAngle;
                // This is the head's angle at the end of the 8-second spin. The idle pace gives 8
                // × 14 = 112°, the eased extra turns give 720°, so the head ends 832° past its
                // start. The ball's end angle is computed against this so it stops over the result
                // pocket.
                float endHead = spinStartAngle + IdleDegreesPerSecond * 8f
                                + ExtraTurnsDegrees;
                ballEndAngle = PocketWorldAngle(target, endHead);
            }

            float elapsed = Time.time - spinStart;
            // Spins last 8 seconds. This length also appears in the endHead formula and in the t
            // divisors below, and all of them must agree.
            if (spinning && elapsed >= 8f) spinning = false;

            float headAngle;
            if (spinning)
            {
                // Continue the idle spin at a constant rate and add decelerating extra turns,
                // so the table's pace never breaks.
                float t = elapsed / 8f;
                // Ease-out: the extra turns move fastest at the start and reach the full 720°
                // exactly at t = 1, with zero velocity.
                float easeExtra = 1f - (1f - t) * (1f - t);
                headAngle = spinStartAngle + IdleDegreesPerSecond * elapsed
                            + ExtraTurnsDegrees * easeExtra;
                // Handing the angle and speed back to the idle state means the wheel continues
                // smoothly when the spin ends.
                idleAngle = headAngle;
                idleSpeed = IdleDegreesPerSecond;
            }
            else
            {
                // Idle spin, eased back to zero whenever nobody is around the table; while
                // somebody is near it stays at constant speed.
                bool watched = local != null && (local.transform.position - transform.position).sqrMagnitude < IdleRange * IdleRange;
                idleSpeed = Mathf.MoveTowards(idleSpeed, watched ? IdleDegreesPerSecond : 0f,
                                              IdleEase * Time.deltaTime);
                idleAngle = Mathf.Repeat(idleAngle + idleSpeed * Time.deltaTime, 360f);
                headAngle = idleAngle;
            }
            wheelHead.localRotation = Quaternion.Euler(0f, headAngle, 0f);

            // Ball: circle the track, drop into the pocket ring, then follow its pocket.
            float ballAngle, radius, height;
            if (spinning)
            {
                float t = elapsed / 8f;
                // The ball's angle is in radians, unlike the head's degrees. It runs 7 extra turns
                // and eases quadratically down to ballEndAngle at t = 1.
                ballAngle = ballEndAngle + BallTurns * 2f * Mathf.PI * (1f - t) * (1f - t);

                if (t < 0.62f)
                {
                    radius = TrackR;
                    height = 0.11f;
                }
                else
                {
                    // The ball drops over the window t = 0.62–0.88, which is about 5.0–7.0 seconds
                    // into the spin. The smoothstep radius and the decaying bounce reach the
                    // pocket height of 0.087 at u = 1.
                    float u = Mathf.Clamp01((t - 0.62f) / 0.26f);  // drop into the pockets
                    float u2 = u * u * (3f - 2f * u);
                    radius = Mathf.Lerp(TrackR, PocketR, u2);
                    height = 0.075f + Mathf.Lerp(0.035f, 0.012f, u) +
                             0.012f * Mathf.Abs(Mathf.Sin(u * 9f)) * (1f - u);
                    if (u >= 1f && !landedSound)
                    {
                        landedSound = true;
                        CasinoSounds.Play(CasinoSound.CoinLand, ball.position, 0.6f);
                    }
                }

                if (t >= 0.88f)   // blend into the spinning head over the last moments
                    ballAngle = Mathf.Lerp(ballAngle, PocketWorldAngle(target, headAngle),
                                           Mathf.Clamp01((t - 0.88f) / 0.12f));
            }
            else
            {
                ballAngle = PocketWorldAngle(target, headAngle);
                radius = PocketR;
                height = 0.087f;
            }

            ball.localPosition = new Vector3(Mathf.Cos(ballAngle) * radius, height,
                                             Mathf.Sin(ballAngle) * radius);
        }

        /// <summary>Where along the wheel's circle a pocket sits for a given head angle, in this table's frame.</summary>
        private static float PocketWorldAngle(int number, float headDegrees)
        {
            int index = System.Array.IndexOf(RouletteRules.WheelOrder, number);
            // A number missing from the wheel order falls back to the first pocket.
            if (index < 0) index = 0;
            // The head's angle is subtracted because the pocket turns with the head.
            // RoulettePainter.PocketAngle must follow the same wheel order used here.
            return RoulettePainter.PocketAngle(index) - headDegrees * Mathf.Deg2Rad;
        }
    }
}
