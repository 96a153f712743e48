/*
 * Plays levels built on Ground with pawns from the maker engine, each run in a fresh engine from
 * Run.Level. Input is driven by setting keyboard and pad states between batches of 1/60 s frames.
 * The tests then check positions, the camera, elapsed time, and the lines that pawns print, which
 * Run.Output captures. Up is positive y: the player starts at y 100, above ground whose top is at
 * y 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    /// <summary>
    /// Playing a level: the player, sensors, triggers, the camera and pause, each from a level file.
    /// </summary>
    public class PlayTests
    {
        static readonly Engine maker = new Engine();

        // Ground from x -500 to 500 with its top at y 0, and the player starting above x 0.
        static LevelObjectContainer Ground()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            level.Geometries.Add(LevelBuilder.Geometry(maker, -500, -100, 500, 0));
            level.Pawns.Add(new PlayerStart(maker) { initialPosition = new Vector2(0, 100) });
            return level;
        }

        /// <summary>
        /// Splitting on the line plus its newline gives one more piece than there are copies: two
        /// copies give three pieces, so the count is 2.
        /// </summary>
        static int Count(string output, string line)
        {
            return output.Split(new string[] { line + Environment.NewLine }, StringSplitOptions.None).Length - 1;
        }

        static void Hold(Engine engine, Keys key, int frames)
        {
            Keyboard.SetState(new KeyboardState(key));
            Run.Frames(engine, frames);
            Keyboard.SetState(new KeyboardState());
        }

        /// <summary>
        /// Holds Space for the first framesHeld of 120 frames, which is long enough to come down
        /// again, and returns the highest feet y; starting from negative infinity, the first frame
        /// always sets it.
        /// </summary>
        static float JumpHeight(Engine engine, int framesHeld)
        {
            float top = float.NegativeInfinity;
            for (int i = 0; i < 120; i++)
            {
                Keyboard.SetState(i < framesHeld ? new KeyboardState(Keys.Space) : new KeyboardState());
                Run.Frames(engine, 1);
                top = Math.Max(top, engine.Player.FeetPosition.Y);
            }
            return top;
        }

        [Fact]
        public void PlayerLandsWalksJumpsAndFallsOffTheEnd()
        {
            Engine engine = Run.Level(Ground());
            Run.Frames(engine, 60);
            // After a second the player has landed, with the feet on the ground's top at y 0.
            Assert.Equal(0, engine.Player.FeetPosition.Y, 2);

            Hold(engine, Keys.D, 60);
            // A second of D from x 0 puts the walking speed at 200 to 280 units a second.
            Assert.InRange(engine.Player.Position.X, 200, 280);
            Assert.Equal(0, engine.Player.FeetPosition.Y, 2);
            Hold(engine, Keys.A, 30);
            Run.Frames(engine, 60);
            // A second of rest lets the camera settle within 5 units of the player's camera
            // target.
            Assert.InRange(engine.cameraDirector.CameraPosition.X - engine.Player.CameraTarget.X, -5, 5);

            float shortJump = JumpHeight(engine, 5), longJump = JumpHeight(engine, 60);
            // Releasing Space early cuts the jump short: 5 frames give at least 10 units but no
            // more than half of a 60-frame jump, which is itself 150 to 170 high.
            Assert.InRange(shortJump, 10, longJump / 2);
            Assert.InRange(longJump, 150, 170);
            Assert.Equal(0, engine.Player.FeetPosition.Y, 2);

            // Three seconds of D carry the player past the ground's end at x 500 and below its
            // bottom at y -100.
            Hold(engine, Keys.D, 180);
            Assert.True(engine.Player.Position.X > 500 && engine.Player.FeetPosition.Y < -100);
        }

        [Fact]
        public void PlayerWalksWithThePadWhenOneIsConnected()
        {
            Engine engine = Run.Level(Ground());
            try
            {
                // With a pad connected, its left stick pointing left wins over the D key held at
                // the same time.
                GamePad.SetState(PlayerIndex.One, new GamePadState(new Vector2(-1, 0), Vector2.Zero, 0, 0));
                Keyboard.SetState(new KeyboardState(Keys.D));
                Run.Frames(engine, 60);
                Assert.InRange(engine.Player.Position.X, -280, -200);
                // Button A jumps: 20 frames later the feet are above y 50.
                GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
                Run.Frames(engine, 20);
                Assert.True(engine.Player.FeetPosition.Y > 50);
            }
            finally
            {
                GamePad.SetState(PlayerIndex.One, new GamePadState());
            }
        }

        [Fact]
        public void SensorTriggersItsTargetOnceUntilLeftForItsRetriggerTime()
        {
            LevelObjectContainer level = Ground();
            LevelGeometry sensor = LevelBuilder.Geometry(maker, -50, 0, 50, 200);
            sensor.isSensor = true;
            sensor.target = "hit";
            // Covers x -50 to 50 and y 0 to 200, where the player lands at the start.
            level.Geometries.Add(sensor);
            level.Pawns.Add(Run.Print("hit", "touched"));
            Engine engine = Run.Level(level);
            string output = Run.Output(() =>
            {
                // The first touch comes on landing. Ten frames away and back does not trigger
                // again, while a full second away does, so there are two touches in all.
                Run.Frames(engine, 60);
                engine.Player.Position = new Vector2(300, 64);
                Run.Frames(engine, 10);
                engine.Player.Position = new Vector2(0, 64);
                Run.Frames(engine, 10);
                engine.Player.Position = new Vector2(300, 64);
                Run.Frames(engine, 60);
                engine.Player.Position = new Vector2(0, 64);
                Run.Frames(engine, 10);
            });
            Assert.Equal(2, Count(output, "touched"));
        }

        [Fact]
        public void SensorByNameIsTriggeredByTheNamedPawnsAndGeometriesOnly()
        {
            LevelObjectContainer level = Ground();
            // Spans x -1000 to 1000 well below the ground, so only bodies that fall past the
            // ground's ends reach it, and only those named "falling" count.
            LevelGeometry sensor = LevelBuilder.Geometry(maker, -1000, -400, 1000, -300);
            sensor.isSensor = true;
            sensor.target = "hit";
            sensor.senseByName = "falling";
            level.Geometries.Add(sensor);
            LevelGeometry crate = LevelBuilder.Geometry(maker, 600, 0, 640, 40);
            crate.name = "falling";
            crate.startDynamic = true;
            level.Geometries.Add(crate);
            level.Pawns.Add(new TriangleMan(maker) { name = "falling", initialPosition = new Vector2(-700, 1000) });
            level.Pawns.Add(new TriangleMan(maker) { initialPosition = new Vector2(-800, 0) });
            level.Pawns.Add(Run.Print("hit", "sensed"));
            Engine engine = Run.Level(level);
            string output = Run.Output(() => Run.Frames(engine, 180));
            // the crate and the named triangle man fall through it; the player stands above and the other one is not named
            Assert.Equal(2, Count(output, "sensed"));
        }

        [Fact]
        public void TriggersRunOnLevelStartAfterTheirDelayAndAsARadiusGrows()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // a trigger on level start comes after its targets, which reset themselves when the level starts
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 1, target = "print" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            // The radius grows 100 units a second: it reaches near, 50 units away, at frame 30 and
            // far, 250 units away, at frame 150.
            level.Pawns.Add(new TriggerByRadius(maker) { name = "radius", growRate = 100, target = "print" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "radius" });
            level.Pawns.Add(Run.Print("print", "near"));
            level.Pawns[level.Pawns.Count - 1].initialPosition = new Vector2(50, 0);
            level.Pawns.Add(Run.Print("print", "far"));
            level.Pawns[level.Pawns.Count - 1].initialPosition = new Vector2(0, 250);
            Engine engine = Run.Level(level);
            Assert.Equal("near" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 54)));
            // At frame 60 the one-second delay triggers every pawn named print, so both lines
            // appear; the radius does not print near a second time.
            Assert.Equal("near" + Environment.NewLine + "far" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 12)));
            Assert.Equal("far" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 120)));
        }

        [Fact]
        public void DisablePawnsStopsTheirUpdates()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 0.5f, target = "print" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            // Started at level start, it disables the delay before its half second is up, so a
            // full second prints nothing.
            level.Pawns.Add(new DisablePawns(maker) { name = "off", target = "later" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "off" });
            level.Pawns.Add(new DebugOutput(maker) { name = "print" });
            Engine engine = Run.Level(level);
            Assert.Equal("", Run.Output(() => Run.Frames(engine, 60)));

            // Drops the start trigger of "off" (index 3) and runs the level again; the delay now
            // fires, and the DebugOutput, which has no message set, prints its default line.
            level.Pawns.RemoveAt(3);
            engine = Run.Level(level);
            Assert.Equal("Target \"print\" was triggered" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 60)));
        }

        [Fact]
        public void CameraControlTweensToItselfThenTriggersOneThatTweensBackAndTriggersACutThatTriggersAZoomOut()
        {
            LevelObjectContainer level = Ground();
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "look" });
            // Each camera control triggers the next when it is done: a tween to x 400, a tween
            // back to the player, a cut at zoom 2, a tween out, then the print.
            level.Pawns.Add(new CameraControl(maker) { name = "look", initialPosition = new Vector2(400, 0), tweenTime = 1, target = "back" });
            level.Pawns.Add(new CameraControl(maker) { name = "back", targetPlayer = true, tweenTime = 1, target = "near" });
            level.Pawns.Add(new CameraControl(maker) { name = "near", targetPlayer = true, cut = true, zoom = 2, target = "wide" });
            level.Pawns.Add(new CameraControl(maker) { name = "wide", targetPlayer = true, tweenTime = 1, target = "done" });
            level.Pawns.Add(Run.Print("done"));
            // Shares the name "look", so the level start also starts a shake fading toward 4 over
            // 2 seconds.
            level.Pawns.Add(new ShakeCamera(maker) { name = "look", targetAmplitude = 4, fadeTime = 2 });
            Engine engine = Run.Level(level);
            Run.Frames(engine, 30);
            // Half a second into the first one-second tween, the camera is part way to x 400.
            Assert.InRange(engine.cameraDirector.CameraPosition.X, 100, 300);
            Assert.InRange(engine.cameraDirector.shakeAmplitude, 0.5f, 2);
            Run.Frames(engine, 61);
            Assert.InRange(engine.cameraDirector.CameraPosition.X, 100, 300);
            Assert.Equal(1, engine.cameraDirector.CameraZoom);
            Run.Frames(engine, 31);
            // By frame 122 the return has ended, and the cut has put the camera on the player at
            // zoom 2 at once.
            Assert.Equal(engine.Player.CameraTarget, engine.cameraDirector.CameraPosition);
            Assert.Equal(2, engine.cameraDirector.CameraZoom);
            Assert.Equal("done" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 120)));
            Assert.Equal(1, engine.cameraDirector.CameraZoom);
            Assert.Equal(4, engine.cameraDirector.shakeAmplitude);
            engine.StopLevel();
            // Stopping the level clears the shake, which had reached its amplitude of 4.
            Assert.Equal(0, engine.cameraDirector.shakeAmplitude);
        }

        [Fact]
        public void TeleportPlayerFadesToBlackMovesThePlayerAndFadesIn()
        {
            LevelObjectContainer level = Ground();
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 1.5f, target = "teleport" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            level.Pawns.Add(new TeleportPlayer(maker) { name = "teleport", initialPosition = new Vector2(300, 64), target = "print" });
            level.Pawns.Add(Run.Print("print", "arrived"));
            Engine engine = Run.Level(level);
            Run.Frames(engine, 100);
            // At frame 100, ten frames after the 1.5 s delay fired, the screen is not yet full
            // black and the player has not moved.
            Assert.False(engine.fullBlack);
            Assert.Equal(0, engine.Player.Position.X);
            string output = Run.Output(() => Run.Frames(engine, 55));
            // By frame 155 the player is at the teleport point, the camera has cut to it and the
            // target has been printed once.
            Assert.Equal(new Vector2(300, 64), engine.Player.Position);
            Assert.Equal(engine.Player.CameraTarget, engine.cameraDirector.CameraPosition);
            Assert.Equal("arrived" + Environment.NewLine, output);
            Run.Frames(engine, 60);
            Assert.False(engine.fullBlack);
        }
    
        [Fact]
        public void ATeleportDuringALevelChangeDoesNotStopIt()
        {
            LevelObjectContainer level = Ground();
            level.Pawns.Add(new LevelChange(maker) { name = "change", levelFilename = "next.level" });
            level.Pawns.Add(new TeleportPlayer(maker) { name = "teleport", initialPosition = new Vector2(300, 64) });
            // The change fires at 1.2 s and the teleport at 1.5 s; both delays share the name
            // "later", so the one start trigger starts both.
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 1.2f, target = "change" });
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 1.5f, target = "teleport" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            Engine engine = Run.Level(level);
            string changedTo = null;
            engine.ChangeLevelEvent += name => changedTo = name;
            Run.Frames(engine, 100);
            // the teleport does not wait for black, and its fade in does not undo the change's fade
            Assert.Equal(300, engine.Player.Position.X);
            Assert.Null(changedTo);
            Run.Frames(engine, 60);
            // The change goes ahead after the teleport and names its file.
            Assert.Equal("next.level", changedTo);
        }

        [Fact]
        public void NamedPickupWaitsForItsTriggerThenIsPulledInAndTaken()
        {
            LevelObjectContainer level = Ground();
            // Named, so it waits for a trigger; the delay gives it one at one second.
            level.Pawns.Add(new StandardPickup(maker) { name = "gem", initialPosition = new Vector2(100, 64) });
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 1, target = "gem" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            Engine engine = Run.Level(level);
            Pawn gem = engine.level.GetNamedPawns("gem")[0];
            // Plays are counted from here, so exactly one play of the pickup sound is expected in
            // the frames below.
            int played = engine.GlobalResources.pickup.PlayCount;
            Run.Frames(engine, 50);
            Assert.Equal(0, gem.LightCount);
            Run.Frames(engine, 20);
            // Between frames 50 and 70 it was triggered and is lit, and the pickup sound has
            // played once.
            Assert.Equal(1, gem.LightCount);
            Assert.Equal(played + 1, engine.GlobalResources.pickup.PlayCount);
            Run.Frames(engine, 40);
            // Forty frames later it has been taken and has no light; triggering it again does not
            // bring the light back.
            Assert.Equal(0, gem.LightCount);
            gem.Trigger(null);
            Run.Frames(engine, 1);
            Assert.Equal(0, gem.LightCount);
        }

        [Fact]
        public void TriangleManLooksAtThePlayerAndHopsWhenIdle()
        {
            LevelObjectContainer level = Ground();
            level.Pawns.Add(new TriangleMan(maker) { initialPosition = new Vector2(-300, 200) });
            level.Pawns.Add(new LightBug(maker) { initialPosition = new Vector2(0, 300) });
            Engine engine = Run.Level(level);
            TriangleMan man = engine.level.triangleMen[0];
            // the stand-in physics has no ground to hold it: it floats, as if it stood
            man.body.IgnoreGravity = true;
            Run.Frames(engine, 10);
            List<DrawnSprite> drawn = Run.Draw(engine);
            GlobalResources res = engine.GlobalResources;
            // Keeps the circle sprites not drawn additively; indices 2 and 3 are then the whites
            // and 4 and 5 the pupils.
            List<DrawnSprite> eyes = drawn.FindAll(d => d.Image == res.circle && d.BlendMode != SpriteBlendMode.Additive);
            // the triangle man's eyes come first: outlines, whites, pupils; the pupils look right, at the player
            Assert.True(eyes[4].Position.X > eyes[2].Position.X && eyes[5].Position.X > eyes[3].Position.X);
            // A wing is drawn at x 640, the middle of the 1280-pixel-wide screen.
            Assert.Contains(drawn, d => d.Image == res.wing && d.Position.X == 640);

            Run.Frames(engine, 180);
            Assert.Equal(Vector2.Zero, man.body.LinearVelocity);
            Run.Frames(engine, 30);
            // After standing still at frame 190, it has hopped by frame 220, moving faster than
            // 100 units a second both up and sideways.
            Assert.True(man.body.LinearVelocity.Y > 100 && Math.Abs(man.body.LinearVelocity.X) > 100);
        }
    
        [Fact]
        public void EscapeOrStartPausesTheLevelAndResumesItAndSoDoesAnInactiveWindow()
        {
            Engine engine = Run.Level(Ground());
            try
            {
                Run.Frames(engine, 30);
                double time = engine.TotalSeconds;
                // The frame with Escape pressed already pauses, so TotalSeconds does not move and
                // D moves no one.
                Hold(engine, Keys.Escape, 1);
                Hold(engine, Keys.D, 30);
                Assert.Equal(time, engine.TotalSeconds);
                Assert.Equal(0, engine.Player.Position.X);
                // Each Hold releases its key, so this Escape is a new press and resumes the level.
                Hold(engine, Keys.Escape, 1);
                Hold(engine, Keys.D, 30);
                Assert.True(engine.Player.Position.X > 50);

                // Start on the pad pauses as Escape does; the stick then moves nothing.
                GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start));
                Run.Frames(engine, 1);
                GamePad.SetState(PlayerIndex.One, new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0));
                time = engine.TotalSeconds;
                Run.Frames(engine, 30);
                Assert.Equal(time, engine.TotalSeconds);
                GamePad.SetState(PlayerIndex.One, new GamePadState());

                // Escape resumes the level, then the inactive window pauses it; the Escape pressed
                // meanwhile is ignored.
                Hold(engine, Keys.Escape, 1);
                engine.externalPaused = true;
                time = engine.TotalSeconds;
                Hold(engine, Keys.Escape, 1);
                Run.Frames(engine, 30);
                Assert.Equal(time, engine.TotalSeconds);
                engine.externalPaused = false;
                Run.Frames(engine, 30);
                // Thirty frames after the window is active again add exactly 0.5 s, so the ignored
                // Escape left the level running.
                Assert.Equal(time + 0.5, engine.TotalSeconds, 6);
            }
            finally
            {
                GamePad.SetState(PlayerIndex.One, new GamePadState());
            }
        }

        [Fact]
        public void BlockPauseButtonKeepsTheLevelRunning()
        {
            LevelObjectContainer level = Ground();
            level.Pawns.Add(new BlockPauseButton(maker));
            Engine engine = Run.Level(level);
            Hold(engine, Keys.Escape, 1);
            Run.Frames(engine, 29);
            // Escape's frame plus 29 more make 30 frames, or 0.5 s, so no frame was lost to a
            // pause.
            Assert.Equal(0.5, engine.TotalSeconds, 6);
        }

        [Theory]
        [InlineData(false, 60)]
        [InlineData(true, 30)]
        public void ALevelWithThirtyFramesPerSecondRunsThirtyUpdatesASecond(bool thirty, int updatesASecond)
        {
            LevelObjectContainer level = Ground();
            if (thirty)
                level.Pawns.Add(new ThirtyFramesPerSecond(maker));
            // Starts the game with the saved level's path as its argument, then presses Wait for
            // 120 frames and reads TotalSeconds, formatted with R so that it parses back exactly.
            List<string> seen = Run.Game(new string[] { Run.SaveLevel(level, "test-rate.level") },
                engine => engine.TotalSeconds.ToString("R"), Run.Wait);
            // the frames of the first key and the wait, the first of them at 60 a second: it loads the level
            Assert.Equal(1.0 / 60 + 123.0 / updatesASecond, double.Parse(seen[0]), 4);
        }
    }
}
