/*
 * Implements a glowing collectible. It idles in place with a pulsing light and spinning sparks.
 * Once the player comes within range it plays a sound, drifts toward the player, fades out, and
 * then disables itself as taken. Update drives the state (enabled, pulling, taken) and calls
 * UpdateDrawing, whose phases feed both the light alpha and SpritesBottom. Initialize resets all
 * of this and leaves named pickups disabled until Trigger enables them. Only the light's RGB is
 * persisted, because its alpha is recomputed every frame.
 */
namespace TheEngine.Pawns
{
    #region Using Statements
    using System;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    #endregion

    public class StandardPickup : Pawn, IEyeTarget
    {
        #region Declarations
        private const bool TakePickups = true;
        /// <summary>
        /// The pull starts when the player is within 128 units of initialPosition; the check
        /// compares squared distances against 128 * 128 = 16384.
        /// </summary>
        private const float pullDistance = 128;
        /// <summary>
        /// Seconds from the start of the pull until the pickup is marked taken; pullTime counts
        /// down from this value.
        /// </summary>
        private const float pullTotalTime = 0.5f;
        private const byte baseLightAlpha = 48;
        private const float flashLightAlpha = 128;

        private bool enabled = true;
        private bool taken = false;
        private bool pulling = false;
        private float pullTime = pullTotalTime;
        private Vector2 position;
        private Vector2 pullTo;

        /// <summary>
        /// Holds the single light returned by GetLight. Update mutates its alpha in place, while
        /// Load and Save carry only its RGB.
        /// </summary>
        public LightRef light = new LightRef(MakeLight());

        float pulseRate0, pulseRate1, pulseRate2;
        float spinRate0, spinRate1, spinRate2, spinRate3;

        /// <summary>
        /// The pulse phases start staggered across the 0..3 cycle used by PulseAlpha, so the three
        /// sparks do not peak together.
        /// </summary>
        float pulse0 = 0, pulse1 = 1.5f, pulse2 = 2;
        float rotation0 = 0, rotation1 = 0.5f, rotation2 = 1.5f, rotation3 = 2.5f;
        #endregion

        #region Construction
        public StandardPickup(Engine engine)
            : base(engine)
        {
            position = initialPosition;
            SetupDrawing();
        }
        #endregion

        #region Properties
        public override Vector2 Position
        {
            get
            {
                return position;
            }
        }
        public override float Rotation
        {
            get
            {
                return 0;
            }
        }
        #endregion

        #region Game Loop
        public override void Update(float seconds)
        {
            if (!enabled)
            {
                return;
            }

            if (Engine.Player != null)
            {
                // pullTo follows the player every frame, so the pickup chases a moving player
                // during the pull.
                pullTo = Engine.Player.Position;
                if (!pulling)
                {
                    // Distance is measured from the spawn point, not the drifting position, and
                    // only before a pull begins; nothing but Initialize clears pulling once it is
                    // set.
                    float dist2 = Vector2.DistanceSquared(Engine.Player.Position, initialPosition);
                    if (dist2 < pullDistance * pullDistance)
                    {
                        pulling = true;
                        pullTime = pullTotalTime;

                        Engine.GlobalResources.pickup.Play();
                    }
                }
            }

            if (pulling)
            {
                pullTime -= seconds;
                // Once pullTime passes zero, enabled false hides the light (LightCount 0) and the
                // sprites. Setting taken stops Trigger from re-enabling the pickup.
                if (pullTime < 0)
                {
                    enabled = false;
                    taken = true;
                }
                else
                {
                    // Lerp(0, 2, x * 0.5) equals x, so progress is 1 - pullTime / pullTotalTime,
                    // rising from 0 to 1. The position uses half of it, so the pickup travels at
                    // most halfway to the player. For example, pullTime 0.25 gives progress 0.5, a
                    // quarter of the way, and alpha 64.
                    float progress = MathHelper.Lerp(0, 2, (1 - pullTime / pullTotalTime) * 0.5f);
                    position = Vector2.Lerp(initialPosition, pullTo, progress * 0.5f);
                    light.light.colour.A = (byte)(flashLightAlpha * (1 - progress));
                }
            }
            else
            {
                // The idle glow is 32 plus 32 times the average of the three pulse curves, so
                // alpha stays between 32 and 64.
                light.light.colour.A = (byte)(baseLightAlpha / 1.5f + baseLightAlpha / 1.5f * ((PulseAlpha(pulse0) + PulseAlpha(pulse1) + PulseAlpha(pulse2)) / 3.0f));
            }

            UpdateDrawing(seconds);
        }

        public override void Initialize()
        {
            base.Initialize();
            position = initialPosition;
            light.light.colour.A = baseLightAlpha;
            pullTime = pullTotalTime;
            // An unnamed pickup is active from the start; a named one waits for Trigger.
            enabled = (name == null) || (name.Length == 0);
            taken = false;
            pulling = false;
        }

        public override void Trigger(object sender)
        {
            // ignore triggers when taken
            if (taken)
                return;
            enabled = true;
        }
#endregion

        #region Lights
        private static Light MakeLight()
        {
            Light light = default(Light);
            light.colour = Color.White;
            light.colour.A = baseLightAlpha;
            light.castShadows = true;
            light.sourceRadius = 5.0f;
            light.radius = 160;
            return light;
        }

        public override int LightCount
        {
            get
            {
                if (!enabled)
                    return 0;
                return 1;
            }
        }

        /// <summary>
        /// The index is ignored because LightCount is never more than one.
        /// </summary>
        public override LightRef GetLight(int index)
        {
            return light;
        }
        #endregion

        #region Drawing
        private void SetupDrawing()
        {
            // Pulse speeds fall in [0.5, 1.5). spinRate0 only turns one way and spinRate1 only the
            // other, while spinRate2 and spinRate3 go either way within 0.5.
            pulseRate0 = (float)Engine.Random.NextDouble() + 0.5f;
            pulseRate1 = (float)Engine.Random.NextDouble() + 0.5f;
            pulseRate2 = (float)Engine.Random.NextDouble() + 0.5f;
            spinRate0 = (float)Engine.Random.NextDouble() * 0.5f;
            spinRate1 = (float)Engine.Random.NextDouble() * -0.5f;
            spinRate2 = (float)Engine.Random.NextDouble() - 0.5f;
            spinRate3 = (float)Engine.Random.NextDouble() - 0.5f;
        }

        private void UpdateDrawing(float seconds)
        {
            pulse0 += pulseRate0 * seconds;
            pulse1 += pulseRate1 * seconds;
            pulse2 += pulseRate2 * seconds;
            // Each phase wraps into the 0..3 cycle PulseAlpha expects. One subtraction is enough
            // while a single frame's step stays under 3.
            if (pulse0 > 3)
                pulse0 -= 3;
            if (pulse1 > 3)
                pulse1 -= 3;
            if (pulse2 > 3)
                pulse2 -= 3;

            // progress is 0 while idle and rises toward 1 during the pull. It is added per frame
            // rather than scaled by time, so the spin speeds up as the pull nears its end.
            float progress = 1.0f - pullTime / pullTotalTime;
            rotation0 = MathHelper.WrapAngle(rotation0 + spinRate0 * (seconds + progress));
            rotation1 = MathHelper.WrapAngle(rotation1 + spinRate1 * (seconds + progress));
            rotation2 = MathHelper.WrapAngle(rotation2 + spinRate2 * (seconds + progress));
            rotation3 = MathHelper.WrapAngle(rotation3 + spinRate3 * (seconds + progress));
        }

        /// <summary>
        /// Maps a phase in 0..3 to a smooth ramp up over 0..1, a hold at 1 over 1..2, and a ramp
        /// down over 2..3; for example, 2.5 gives SmoothStep(0, 1, 0.5) = 0.5.
        /// </summary>
        static float PulseAlpha(float pulse)
        {
            if (pulse < 1)
                return MathHelper.SmoothStep(0, 1, pulse);
            else if (pulse > 2)
                return MathHelper.SmoothStep(0, 1, 3 - pulse);
            else
                return 1;
        }

        public override void SpritesBottom(SpriteBatch sb, Camera camera)
        {
            if (!enabled)
                return;

            GlobalResources resources = Engine.GlobalResources;
            // This runs opposite to Update's progress: it is 1 while idle and shrinks to 0 as the
            // pull ends, so the sparks shrink and turn transparent.
            float progress = pullTime / pullTotalTime;
            // flash is the light colour moved 70% toward white at half alpha. flash0 is the same
            // colour fully transparent, and each spark blends between the two.
            Color flash = Color.Lerp(
                new Color(light.light.colour, 0.5f),
                new Color(Color.White, 0.5f), 0.7f);
            Color flash0 = new Color(light.light.colour, 0.0f);
            Color color0 = Color.Lerp(flash0, flash, progress * PulseAlpha(pulse0));
            Color color1 = Color.Lerp(flash0, flash, progress * PulseAlpha(pulse1));
            Color color2 = Color.Lerp(flash0, flash, progress * PulseAlpha(pulse2));
            Color colorCenter = Color.Lerp(flash0, flash, progress);
            // Three sparks scale with their own pulse, and the fourth, centre spark with progress
            // alone. At full strength the scale is 32 / sparkRadius.
            camera.Sprite(sb, resources.spark, resources.sparkOrigin, color0, Position, rotation0, progress * PulseAlpha(pulse0) * 32 / resources.sparkRadius);
            camera.Sprite(sb, resources.spark, resources.sparkOrigin, color1, Position, rotation1, progress * PulseAlpha(pulse1) * 32 / resources.sparkRadius);
            camera.Sprite(sb, resources.spark, resources.sparkOrigin, color2, Position, rotation2, progress * PulseAlpha(pulse2) * 32 / resources.sparkRadius);
            camera.Sprite(sb, resources.spark, resources.sparkOrigin, colorCenter, Position, rotation3, progress * 32 / resources.sparkRadius);
        }
#endregion

        #region Serialization
        /// <summary>
        /// Read custom state data of the pawn.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            // Reads R, G, B after the base data, in the same order Save writes them.
            light.light.colour.R = reader.ReadByte();
            light.light.colour.G = reader.ReadByte();
            light.light.colour.B = reader.ReadByte();
        }

        /// <summary>
        /// Write custom state data of the pawn.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="version"></param>
        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);

            writer.Write(light.light.colour.R);
            writer.Write(light.light.colour.G);
            writer.Write(light.light.colour.B);
        }
        #endregion

        #region IEyeTarget Members
        public virtual Vector2 EyeTarget
        {
            get { return Position; }
        }
        #endregion
    }
}
