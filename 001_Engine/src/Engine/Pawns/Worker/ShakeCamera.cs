/*
 * Fades the camera director's shake amplitude and rate over fadeTime seconds. The fade runs along
 * a SmoothStep curve, from the values held when triggered to the configured targets. Both values
 * are zeroed when the level stops.
 */
namespace TheEngine.Pawns.Worker
{
    #region Using Statements
    using System.IO;
    using Microsoft.Xna.Framework;
    #endregion

    public class ShakeCamera : Pawn
    {
        [PawnProperty]
        public float targetAmplitude = 4;
        [PawnProperty]
        public float targetRate = 40;
        [PawnProperty]
        public float fadeTime = 3;

        bool fading = false;
        float time;
        float startAmplitude;
        float startRate;

        public ShakeCamera(Engine engine) : base(engine) { }

        public override void Update(float seconds)
        {
 	         base.Update(seconds);
            if (fading)
            {
                time += seconds;
                // time is clamped to fadeTime so the last frame writes exactly the targets. With
                // fadeTime 3, at time 1.5 both values sit halfway.
                if (time > fadeTime)
                {
                    fading = false;
                    time = fadeTime;
                }
                Engine.cameraDirector.shakeAmplitude = MathHelper.SmoothStep(startAmplitude, targetAmplitude, time / fadeTime);
                Engine.cameraDirector.shakeRate = MathHelper.SmoothStep(startRate, targetRate, time / fadeTime);
            }
        }

        public override void Trigger(object sender)
        {
         	base.Trigger(sender);
            // Capturing the current values lets a trigger during a running fade continue smoothly
            // from wherever the shake is.
            startAmplitude = Engine.cameraDirector.shakeAmplitude;
            startRate = Engine.cameraDirector.shakeRate;
            time = 0;
            fading = true;
        }

        public override void LevelStop()
        {
            base.LevelStop();
            Engine.cameraDirector.shakeAmplitude = 0;
            Engine.cameraDirector.shakeRate = 0;
        }

        #region Serialization
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            // Reads in the same order Save writes, after the base data.
            targetAmplitude = reader.ReadSingle();
            targetRate = reader.ReadSingle();
            fadeTime = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            writer.Write(targetAmplitude);
            writer.Write(targetRate);
            writer.Write(fadeTime);
        }
        #endregion
    }
}
