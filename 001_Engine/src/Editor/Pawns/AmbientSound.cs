/*
 * Plays a sound effect resource either when the level starts or when the pawn is triggered.
 * SetupResources loads the sound and builds one instance from the editor properties. StartPlaying,
 * Trigger, LevelStart and LevelStop share the playing flag to decide when to start and stop it.
 * Unless playEverywhere is set, Engine.SetSoundForCamera is given the instance, the pawn's
 * position and the volume, and Update keeps re-applying it for looping sounds. Load and Save must
 * read and write the six properties in the same order.
 */
using System.IO;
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

namespace TheEngine.Pawns
{
    class AmbientSound : AttachablePawn
    {
        [PawnProperty]
        public string soundResource;
        [PawnProperty]
        public float volume = 1.0f;
        [PawnProperty]
        public bool loop;
        [PawnProperty]
        public bool startAtLevelStart;
        [PawnProperty]
        public bool playEverywhere;
        [PawnProperty]
        public float pitchShift;

        /// <summary>
        /// Set by StartPlaying and cleared only by LevelStop, even when no sound instance exists.
        /// </summary>
        bool playing = false;

        SoundEffect sound;
        SoundEffectInstance soundInstance;

        public AmbientSound(Engine engine) : base(engine)
        {
        }

        public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics)
        {
            base.SetupResources(device, content, globalResources, physics);
            // Clearing both first means a blank or missing resource leaves them null, so every
            // later play or stop call does nothing.
            this.sound = null;
            this.soundInstance = null;
            try {
                if (this.soundResource != null && this.soundResource.Length > 0)
                    this.sound = content.Load<SoundEffect>(this.soundResource);
            } catch (ContentLoadException) {
                // Resource missing.
            }
            if (this.sound != null) {
                this.soundInstance = this.sound.CreateInstance();
                // The loop, pitch, pan and volume settings are applied once here, so later
                // property edits only take effect after SetupResources runs again.
                this.soundInstance.IsLooped = this.loop;
                this.soundInstance.Pitch = this.pitchShift;
                this.soundInstance.Pan = 0f;
                this.soundInstance.Volume = this.volume;
            }
        }

        public override void ReleaseResources(PhysicsSimulator physics)
        {
            base.ReleaseResources(physics);
            if (this.soundInstance != null) {
                this.soundInstance.Dispose();
                this.soundInstance = null;
            }
            this.sound = null;
            this.soundInstance = null;
        }

        private void StartPlaying()
        {
            this.playing = true;
            if (this.soundInstance != null) {
                if (!this.playEverywhere) {
                    // A non-looping sound gets its camera settings only here, because Update skips
                    // sounds that are not looping.
                    Engine.SetSoundForCamera(this.soundInstance, this.Position, this.volume);
                }
                this.soundInstance.Play();
            }
        }

        public override void Update(float seconds)
        {
            // Only looping, positional sounds that have been started are handled, and each frame
            // they are re-placed for the camera.
            if (this.loop && !this.playEverywhere && this.playing && this.soundInstance != null) {
                // When SetSoundForCamera returns true, a stopped instance is restarted; when it
                // returns false, a playing instance is stopped. The playing flag stays set either
                // way.
                if (Engine.SetSoundForCamera(this.soundInstance, this.Position, this.volume)) {
                    if (this.soundInstance.State == SoundState.Stopped) {
                        this.soundInstance.Play();
                    }
                } else {
                    if (this.soundInstance.State == SoundState.Playing) {
                        this.soundInstance.Stop();
                    }
                }
            }
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);
            // Triggers are ignored when the sound starts with the level. A non-looping sound
            // replays on every trigger, while a looping one is started only the first time.
            if (!this.startAtLevelStart) {
                if (!this.playing || !this.loop)
                    this.StartPlaying();
            }
        }

        public override void LevelStart()
        {
            base.LevelStart();
            if (this.startAtLevelStart) {
                this.StartPlaying();
            }
        }

        public override void LevelStop()
        {
            base.LevelStop();
            // Clearing playing lets the next LevelStart or Trigger start the sound again.
            if (this.soundInstance != null)
                this.soundInstance.Stop();
            this.playing = false;
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            // The order here (resource, loop, startAtLevelStart, volume, playEverywhere,
            // pitchShift) differs from the field order and must match Save exactly.
            this.soundResource = BinaryHelper.ReadString(reader);
            this.loop = reader.ReadBoolean();
            this.startAtLevelStart = reader.ReadBoolean();
            this.volume = reader.ReadSingle();
            this.playEverywhere = reader.ReadBoolean();
            this.pitchShift = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, this.soundResource);
            writer.Write(this.loop);
            writer.Write(this.startAtLevelStart);
            writer.Write(this.volume);
            writer.Write(this.playEverywhere);
            writer.Write(this.pitchShift);
        }
    }
}
