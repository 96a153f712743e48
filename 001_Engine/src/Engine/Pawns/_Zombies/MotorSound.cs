/*
 * Plays a looping motor sound at the pawn's position. Each Update asks the engine whether the
 * sound is audible for the camera, then starts or stops the single instance. SetupResources must
 * run before Update, which uses the instance without a null check. LevelStop and ReleaseResources
 * stop or dispose it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace TheEngine.Pawns {
    internal class MotorSound : Pawn {
        private SoundEffect sound;
        private SoundEffectInstance soundInstance;

        public MotorSound(Engine engine) : base(engine) { }

        public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics) {
            base.SetupResources(device, content, globalResources, physics);
            sound = content.Load<SoundEffect>("sounds/motor");
            soundInstance = sound.CreateInstance();
            soundInstance.IsLooped = true;
        }

        public override void ReleaseResources(PhysicsSimulator physics) {
            base.ReleaseResources(physics);
            if (soundInstance != null) {
                soundInstance.Dispose();
                soundInstance = null;
            }
        }

        public override void Update(float seconds) {
            // Play is issued only from Stopped, so a loop that is already running is not
            // restarted.
            if (Engine.SetSoundForCamera(soundInstance, Position, 1)) {
                if (soundInstance.State == SoundState.Stopped) {
                    soundInstance.Play();
                }
            } else {
                if (soundInstance.State == SoundState.Playing) {
                    soundInstance.Stop();
                }
            }
        }
        public override void LevelStop() {
            base.LevelStop();
            if (soundInstance != null) {
                // Stops the loop when the level ends. ReleaseResources later disposes the instance
                // and nulls the field.
                soundInstance.Stop();
            }
        }
    }
}
