/*
 * Moves a camera between following a smoothed player position and fixed targets, with
 * smoothstepped tweens of position and zoom plus a vertical shake. The TweenTo and CutTo methods
 * set a start and end pose and a progress value t. Update is called once per frame: it eases the
 * smoothed player position, refreshes any endpoint that follows the player, advances t and fires a
 * one-shot completion callback. SetCamera then writes the blended pose, scaled to the viewport
 * width, onto a Camera.
 */
using System;
using Microsoft.Xna.Framework;

namespace TheEngine
{
    public class CameraDirector
    {
        /// <summary>
        /// Reference width for viewport scaling: a 1920-wide viewport gives a factor of 1920 / 1280
        /// = 1.5 on top of the tween zoom.
        /// </summary>
        private const float nominalWidth = 1280f;

        /// <summary>
        /// True only while Update is advancing t toward 1; cuts and tween completion clear it.
        /// </summary>
        private bool tweening = false;
        // the center of the screen should hover around here, but not directly over the player
        private Vector2 playerSmoothPosition = Vector2.Zero;
        private Vector2 playerPosition = Vector2.Zero;

        /// <summary>
        /// t is tween progress from 0 to 1 and drives both SmoothStep blends; tweeningTime is the
        /// tween length in seconds that Update divides elapsed time by.
        /// </summary>
        private float t = 1f, tweeningTime = 1f;
        private Vector2 tweeningFrom, tweeningTo;
        private float tweeningFromZoom = 1f, tweeningToZoom = 1f;
        /// <summary>
        /// When a flag is set, Update overwrites that endpoint with the smoothed player position on
        /// every frame, so a tween can chase a moving player.
        /// </summary>
        private bool tweeningFromPlayer = true, tweeningToPlayer = true;

        public delegate void TweenCompleteCallback();

        private TweenCompleteCallback callback = null;

        private float ViewportZoom(Camera camera)
        {
            return camera.ViewportWidth / nominalWidth;
        }

        public float CameraZoom
        {
            get
            {
                // At t = 1 this is exactly tweeningToZoom, which is why cuts set t to 1.
                return MathHelper.SmoothStep(tweeningFromZoom, tweeningToZoom, t);
            }
        }

        public Vector2 CameraPosition
        {
            get
            {
                return Vector2.SmoothStep(tweeningFrom, tweeningTo, t);
            }
        }

        /// <summary>
        /// Mid-tween, the new start is the pose currently shown, and it stops following the player
        /// so the camera does not jump. Otherwise the new tween starts from the last target and
        /// keeps that target's follow flag.
        /// </summary>
        private void SetupTweeningFrom()
        {
            if (tweening)
            {
                tweeningFrom = CameraPosition;
                tweeningFromZoom = CameraZoom;
                tweeningFromPlayer = false;
            }
            else
            {
                tweeningFrom = tweeningTo;
                tweeningFromZoom = tweeningToZoom;
                tweeningFromPlayer = tweeningToPlayer;
            }
        }

        public object LastControlSender { get; private set; }

        public void TweenToPlayer(float time, float zoom, object sender, TweenCompleteCallback callback)
        {
            LastControlSender = sender;
            // Already resting on the player at this zoom with no callback, so there is nothing to
            // animate; only the sender is recorded.
            if (!tweening && tweeningToPlayer && zoom == tweeningToZoom && callback == null)
            {
                return;
            }

            SetupTweeningFrom();

            // Only the starting value; Update keeps replacing it while tweeningToPlayer is set.
            tweeningTo = playerSmoothPosition;
            tweeningToZoom = zoom;
            tweeningToPlayer = true;

            t = 0f;
            tweening = true;
            tweeningTime = time;
            this.callback = callback;
        }

        public void TweenToTarget(float time, Vector2 target, float zoom, object sender, TweenCompleteCallback callback)
        {
            SetupTweeningFrom();

            tweeningTo = target;
            tweeningToZoom = zoom;
            tweeningToPlayer = false;

            t = 0f;
            tweening = true;
            tweeningTime = time;
            this.callback = callback;
            LastControlSender = sender;
        }

        public void CutToPlayer(Vector2 playerPosition, float zoom, object sender)
        {
            // The smoothed position is also reset, so no easing lag carries over from the old
            // player position.
            tweeningTo = tweeningFrom = playerSmoothPosition = playerPosition;
            tweeningToZoom = tweeningFromZoom = zoom;
            tweeningToPlayer = tweeningToPlayer = true;

            t = 1f;
            tweening = false;
            tweeningTime = 1f;
            this.callback = null;
            LastControlSender = sender;
        }

        public void CutToTarget(Vector2 target, float zoom, object sender)
        {
            tweeningTo = tweeningFrom = target;
            tweeningToZoom = tweeningFromZoom = zoom;
            tweeningToPlayer = tweeningToPlayer = false;

            t = 1f;
            tweening = false;
            tweeningTime = 1f;
            this.callback = null;
            LastControlSender = sender;
        }

        float shakeTime;
        public float shakeAmplitude, shakeRate;

        public Vector2 Shake
        {
            get
            {
                return new Vector2(0f, (float)Math.Sin(shakeTime) * shakeAmplitude);
            }
        }

        public void Update(Vector2 newPlayerPosition, float seconds)
        {
            playerPosition = newPlayerPosition;

            // smooth player position movement
            Vector2 change = (playerSmoothPosition - playerPosition) * 4f;
            float len = (float)Math.Pow(change.Length(), 0.125);
            float clampedLen = MathHelper.Clamp(len, 0, 400);
            if (len > 0)
            {
                change *= (clampedLen / len);
            }
            playerSmoothPosition -= change * seconds;

            // update player position
            if (tweeningFromPlayer)
            {
                tweeningFrom = playerSmoothPosition;
            }
            if (tweeningToPlayer)
            {
                tweeningTo = playerSmoothPosition;
            }

            // process tween
            if (tweening)
            {
                // A 2-second tween at 0.5 s per update reaches 1 on the fourth update and is
                // clamped to exactly 1 on any overshoot.
                t += seconds / tweeningTime;
                if (t > 1f)
                {
                    t = 1f;

                    tweening = false;
                    // The field is cleared before the call, so a callback that starts another
                    // tween keeps its newly set callback instead of having it wiped afterwards.
                    TweenCompleteCallback completed = callback;
                    callback = null;
                    if (completed != null)
                    {
                        completed();
                    }
                }
            }

            // Wrapping keeps the shake phase within one turn, so the sine input does not grow
            // without bound.
            shakeTime = MathHelper.WrapAngle(shakeTime + seconds * shakeRate);
        }

        public void SetCamera(Camera modifyCamera)
        {
            if (modifyCamera != null)
            {
                // Shake is added only here, so CameraPosition and any tween that starts from it
                // never include the shake offset.
                modifyCamera.Scale = CameraZoom * ViewportZoom(modifyCamera);
                modifyCamera.CenterOn = CameraPosition + Shake;
            }
        }
    }
}
