/*
 * Builds small levels in memory, runs them on their own engine frame by frame through the Run
 * helpers, and checks the resulting sound, music and controller state. The checks cover looping
 * and triggered ambient sounds, the player's jump sound, hit sounds, fades between songs and which
 * gamepad becomes the controller. Pawns are built with the shared static engine, and each test
 * runs its level on the engine that Run.Level returns. Tests that change global input or the
 * static trial flag put them back in finally blocks, so later tests start from a known state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    /// <summary>
    /// Sound, music and controllers, from a level file.
    /// </summary>
    public class SoundTests
    {
        /// <summary>
        /// Only passed to pawn constructors; no level is run on this engine.
        /// </summary>
        static readonly Engine maker = new Engine();

        /// <summary>
        /// Reads the private soundInstance field of the first pawn with the given name, so tests
        /// can inspect state, pan and volume directly.
        /// </summary>
        static SoundEffectInstance Sound(Engine engine, string pawn)
        {
            return Run.Field<SoundEffectInstance>(engine.level.GetNamedPawns(pawn)[0], "soundInstance");
        }

        [Fact]
        public void SoundsArePannedAndPlayedWhereTheCameraCanHearThem()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // The looping sound sits 400 left of the origin and the motor 400 right, so after one
            // frame their pans must have opposite signs.
            level.Pawns.Add(new AmbientSound(maker) { name = "loop", soundResource = "sound/hit", volume = 0.5f, loop = true, startAtLevelStart = true, initialPosition = new Vector2(-400, 0) });
            // Not started at level start, so it stays Stopped until triggered; playEverywhere then
            // plays it at its set 0.25 rather than a distance-scaled volume.
            level.Pawns.Add(new AmbientSound(maker) { name = "once", soundResource = "sound/hit", volume = 0.25f, playEverywhere = true });
            // Its resource sound/none gives the pawn no instance, which the null check below
            // expects.
            level.Pawns.Add(new AmbientSound(maker) { name = "missing", soundResource = "sound/none", startAtLevelStart = true });
            level.Pawns.Add(new MotorSound(maker) { name = "motor", initialPosition = new Vector2(400, 0) });
            Engine engine = Run.Level(level);
            SoundEffectInstance loop = Sound(engine, "loop"), once = Sound(engine, "once"), motor = Sound(engine, "motor");
            Assert.Null(Sound(engine, "missing"));

            Run.Frames(engine, 1);
            Assert.Equal(new SoundState[] { SoundState.Playing, SoundState.Stopped, SoundState.Playing },
                new SoundState[] { loop.State, once.State, motor.State });
            // The loop's set volume of 0.5 is exactly half the motor's heard volume, and the motor
            // is still below 1.
            Assert.True(loop.Pan < 0 && motor.Pan > 0 && loop.Volume * 2 == motor.Volume && motor.Volume < 1);
            engine.level.GetNamedPawns("once")[0].Trigger(null);
            Assert.Equal(SoundState.Playing, once.State);
            Assert.Equal(0.25f, once.Volume);

            // At x 5000 the camera is out of range of both positioned sounds, so both stop;
            // cutting back to -400 puts it on the loop, which plays again at its full set 0.5.
            engine.cameraDirector.CutToTarget(new Vector2(5000, 0), 1, null);
            Run.Frames(engine, 1);
            Assert.Equal(SoundState.Stopped, loop.State);
            Assert.Equal(SoundState.Stopped, motor.State);
            engine.cameraDirector.CutToTarget(new Vector2(-400, 0), 1, null);
            Run.Frames(engine, 1);
            Assert.Equal(SoundState.Playing, loop.State);
            Assert.Equal(0.5f, loop.Volume);

            // Stopping the level stops every instance, including the one started by a trigger.
            engine.StopLevel();
            Assert.Equal(SoundState.Stopped, loop.State);
            Assert.Equal(SoundState.Stopped, once.State);
        }

        [Fact]
        public void JumpSoundPlaysWhileThePlayerJumpsAndHitsAreLouderTheHarderTheyAre()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            level.Geometries.Add(LevelBuilder.Geometry(maker, -500, -100, 500, 0));
            level.Pawns.Add(new PlayerStart(maker) { initialPosition = new Vector2(0, 100) });
            Engine engine = Run.Level(level);
            // Gives the player, placed 100 above the top of the ground box, frames to settle
            // before Space is held.
            Run.Frames(engine, 30);
            Keyboard.SetState(new KeyboardState(Keys.Space));
            Run.Frames(engine, 5);
            Assert.Equal(SoundState.Playing, engine.playerJumpSoundInstance.State);
            Keyboard.SetState(new KeyboardState());
            // Releasing Space stops the jump sound within one frame.
            Run.Frames(engine, 1);
            Assert.Equal(SoundState.Stopped, engine.playerJumpSoundInstance.State);

            SoundEffect hit = Run.Field<SoundEffect>(engine, "geometryHitSound");
            Vector2 where = engine.cameraDirector.CameraPosition;
            // A hit at 1 plays nothing; 200 and then 400 both play, and doubling 200 to 400
            // doubles the volume, checked to 4 decimals.
            engine.GeometryHitSound(ref where, 1, 1);
            Assert.Equal(0, hit.PlayCount);
            engine.GeometryHitSound(ref where, 200, 2);
            float soft = hit.LastVolume;
            engine.GeometryHitSound(ref where, 400, 2);
            Assert.Equal(2, hit.PlayCount);
            Assert.Equal(2 * soft, hit.LastVolume, 4);
        }

        [Fact]
        public void LevelMusicFadesFromTheSongPlayingToTheNewOneAndNoNameStopsIt()
        {
            // Stopped first so the first sample taken from the menu reads Stopped.
            MediaPlayer.Stop();
            // the first chapter, played from the main menu, fades its song in
            List<string> heard;
            try
            {
                // Runs the game from the main menu with no arguments, pressing Space and then
                // waiting twice, and samples MediaPlayer.State at each step.
                heard = Run.Game(new string[0], engine => MediaPlayer.State.ToString(), Keys.Space, Run.Wait, Run.Wait);
            }
            finally
            {
                // Reset in finally so the flag the menu run may set never leaks into other tests.
                LevelChange.gameStartedInTrial = false;
            }
            Assert.Equal(new string[] { "Stopped", "Playing", "Playing" }, heard);
            Assert.Equal("chapter1", MediaPlayer.Song.Name);
            Assert.Equal(1, MediaPlayer.Volume);

            LevelObjectContainer level = new LevelObjectContainer();
            // The song already playing is chapter1; after 30 frames the volume is near 0.5, and
            // after 60 more it is still playing at about 0.5.
            level.Pawns.Add(new LevelMusic(maker) { musicName = "chapter1" });
            Engine engine = Run.Level(level);
            Run.Frames(engine, 30);
            Assert.Equal(0.5f, MediaPlayer.Volume, 2);
            Run.Frames(engine, 60);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Equal(0.5f, MediaPlayer.Volume, 1);

            // A null name fades the music out over 1 second and then stops it, so 40 frames later
            // the player reads Stopped.
            engine.SetMusic(null, 1);
            Run.Frames(engine, 40);
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
        }

        [Fact]
        public void ThePadThatPressesStartBecomesTheControllerWithoutPausingAndVibrates()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            level.Pawns.Add(LevelBuilder.Text(maker, "press start", Vector2.Zero, true, "Press Start"));
            // Shows the press start text after a 1 second delay with a 0.5 second fade, and
            // triggers the rumble once a pad presses Start.
            level.Pawns.Add(new WaitForStartButtonWithMessage(maker) { name = "wait", messageDisplayer = "press start", delayTime = 1, fadeTime = 0.5f, target = "rumble" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "wait" });
            level.Pawns.Add(new ForceFeedback(maker) { name = "rumble", leftMotor = 1, rightMotor = 0.5f, duration = 1 });
            Engine engine = Run.Level(level);
            Pawn message = engine.level.GetNamedPawns("press start")[0];
            try
            {
                // Pad two is connected with nothing pressed; rumbling before any pad is chosen
                // leaves its vibration at zero.
                GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
                engine.level.GetNamedPawns("rumble")[0].Trigger(null);
                Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.Two));
                Run.Frames(engine, 60);
                Assert.Equal(0, message.displayColour.A);
                // After 100 frames the message is fully shown and the keyboard is still the input.
                Run.Frames(engine, 40);
                Assert.Equal(255, message.displayColour.A);
                Assert.True(engine.keyboard);

                GamePadState start = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start);
                // Pressing Start on pad two picks it as controller, turns keyboard off and fires
                // the rumble at 1 and 0.5.
                GamePad.SetState(PlayerIndex.Two, start);
                Run.Frames(engine, 1);
                Assert.Equal(PlayerIndex.Two, engine.controller);
                Assert.False(engine.keyboard);
                Assert.Equal(new Vector2(1, 0.5f), GamePad.GetVibration(PlayerIndex.Two));
                // the Start that picked the pad is held on: it does not pause
                Run.Frames(engine, 60);
                // After 60 more frames the message is hidden again and the 1 second rumble has
                // ended.
                Assert.Equal(0, message.displayColour.A);
                Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.Two));

                // Start is released for one frame and pressed again; this fresh press pauses, so
                // TotalSeconds stays the same over 30 frames.
                GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
                Run.Frames(engine, 1);
                GamePad.SetState(PlayerIndex.Two, start);
                double time = engine.TotalSeconds;
                Run.Frames(engine, 30);
                Assert.Equal(time, engine.TotalSeconds);
            }
            finally
            {
                // Puts pad two back to an empty state whatever the outcome.
                GamePad.SetState(PlayerIndex.Two, new GamePadState());
            }
        }
    }
}
