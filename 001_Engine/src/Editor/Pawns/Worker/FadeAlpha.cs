/*
 * Fades the alpha of every pawn named by alphaModifyTarget from fromAlpha to toAlpha over fadeTime
 * seconds once triggered. Link resolves that name into a cached list, Trigger restarts the fade,
 * and Update advances a 0-to-1 progress value and writes the interpolated alpha. When the fade
 * completes, the pawn's own targets are triggered.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Editor;
using TheEngine;

namespace TheEngine.Pawns.Worker
{
    class FadeAlpha : PawnTargeting
    {
        [PawnProperty]
        public string alphaModifyTarget;
        [PawnProperty]
        public float fadeTime;
        [PawnProperty]
        public float fromAlpha;
        [PawnProperty]
        public float toAlpha = 1.0f;
        [PawnProperty(Description = "Use cubic interpolation, otherwise linear.")]
        public bool cubicInterpolate = true;

        /// <summary>
        /// Progress of the fade in the range 0 to 1.
        /// </summary>
        float t = 0;
        bool inProgress = false;

        protected List<Pawn> alphaModifyTargetCache;

        public FadeAlpha(Engine engine)
            : base(engine)
        {
        }

        public override void Link(Level level)
        {
            base.Link(level);
            // The name is resolved once per link, so pawns added later are not faded.
            this.alphaModifyTargetCache = level.GetNamedPawns(this.alphaModifyTarget);
        }

        public override void Update(float seconds)
        {
            if (inProgress) {
                // With fadeTime 2 and 0.5-second frames, t reaches exactly 1.0 after four frames.
                // That is not yet over 1, so completion comes on the fifth frame. A fadeTime of 0
                // makes t infinite and ends the fade on the first update.
                t += seconds / fadeTime;
                if (t > 1.0f) {
                    t = 1.0f;
                    inProgress = false;
                    // The targets are triggered before the final alpha is applied below in this
                    // same update.
                    TriggerTargets();
                }
                float value;
                if (cubicInterpolate)
                    value = MathHelper.SmoothStep(fromAlpha, toAlpha, t);
                else
                    value = MathHelper.Lerp(fromAlpha, toAlpha, t);

                if (alphaModifyTargetCache != null) {
                    for (int i = 0; i < alphaModifyTargetCache.Count; ++i) {
                        // This keeps each target's RGB and replaces only its alpha.
                        alphaModifyTargetCache[i].displayColour = new Color(alphaModifyTargetCache[i].displayColour, value);
                    }
                }
            }
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);
            // Triggering again during a fade restarts it from fromAlpha.
            inProgress = true;
            t = 0;
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            this.alphaModifyTarget = BinaryHelper.ReadString(reader);
            this.fadeTime = reader.ReadSingle();
            this.fromAlpha = reader.ReadSingle();
            this.toAlpha = reader.ReadSingle();
            this.cubicInterpolate = reader.ReadBoolean();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, this.alphaModifyTarget);
            writer.Write(this.fadeTime);
            writer.Write(this.fromAlpha);
            writer.Write(this.toAlpha);
            writer.Write(this.cubicInterpolate);
        }
    }
}
