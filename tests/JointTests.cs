/*
 * Builds levels in memory, each joint on its own dynamic box, and runs them through Run.Level in
 * 1/60 s frames. It checks the pawns that switch joints off, drive them by motor, move them along
 * a path and solve a puzzle over them. Joints are read back by name from the engine's loaded
 * level, because Run.Level saves the level and reloads it.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    /// <summary>
    /// The pawns that work joints, from a level file.
    /// </summary>
    public class JointTests
    {
        static readonly Engine maker = new Engine();

        // A box from (0, 0) to (40, 40) and a joint on it, fixed to the world at the box's centre.
        static LevelObjectContainer Joints(params string[] names)
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // One box per name, all in the same place; the joint order follows the names.
            foreach (string name in names)
            {
                LevelGeometry box = LevelBuilder.Geometry(maker, 0, 0, 40, 40);
                box.startDynamic = true;
                level.Geometries.Add(box);
                level.Joints.Add(new LevelJoint { name = name, attach0 = box, attachPoint0 = new Vector2(20, 20),
                    linearMode = LevelJoint.LinearMode.Axle, angleMode = LevelJoint.AngleMode.Link });
            }
            return level;
        }

        [Fact]
        public void SetJointEnabledStateAndMotorWorkTheirJoints()
        {
            LevelObjectContainer level = Joints("hinge", "wheel");
            level.Pawns.Add(new SetJointEnabledState(maker) { name = "off", target = "hinge", setEnabled = false });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "off" });
            // The motor has no trigger of its own and still turns the wheel from the start: 60
            // revolutions a minute for 60 frames (one second) is one turn, 2π radians, checked to
            // three decimals.
            level.Pawns.Add(new Motor(maker) { target = "wheel", revolutionsPerMinute = 60 });
            Engine engine = Run.Level(level);
            Run.Frames(engine, 60);
            LevelJoint hinge = engine.level.GetNamedJoints("hinge")[0], wheel = engine.level.GetNamedJoints("wheel")[0];
            // Both halves of the hinge are off; the wheel is not a target of "off" and keeps its
            // joint.
            Assert.False(hinge.linearJoint.Enabled || hinge.angleJoint.Enabled);
            Assert.True(wheel.linearJoint.Enabled);
            // one turn clockwise a second
            Assert.Equal(-MathHelper.TwoPi, ((FixedAngleJoint)wheel.angleJoint).TargetAngle, 3);
        }

        [Fact]
        public void PathMoveJointMovesItsJointsAlongThePathAtTheSpeedSet()
        {
            LevelObjectContainer level = Joints("cart");
            // Two legs of 100 units each, so each leg covers half of pathLength 200; the path
            // starts at the cart's attach point, (20, 20).
            LevelPath path = new LevelPath { name = "track", points = new FarseerGames.FarseerPhysics.Collisions.Vertices(
                new Vector2[] { new Vector2(20, 20), new Vector2(120, 20), new Vector2(120, 120) }), pathLength = 200 };
            path.lineFractionStart = new float[] { 0, 0.5f };
            path.lineFractionLength = new float[] { 0.5f, 0.5f };
            level.Paths.Add(path);
            LevelGeometry spinner = LevelBuilder.Geometry(maker, 500, 0, 540, 40);
            spinner.name = "spinner";
            spinner.startDynamic = true;
            level.Geometries.Add(spinner);
            // Angular velocity 2 times 50 gives the mover a speed of 100, which replaces the 10
            // given below.
            level.Pawns.Add(new SetSpeedToAngularVelocity(maker) { target = "spinner", setSpeedOf = "mover", multiplier = 50 });
            level.Pawns.Add(new PathMoveJoint(maker) { name = "mover", jointName = "cart", pathName = "track", speed = 10, detachAtEnd = true, target = "end" });
            level.Pawns.Add(Run.Print("end"));
            Engine engine = Run.Level(level);
            engine.level.GetNamedGeometries("spinner")[0].body.AngularVelocity = 2;
            LevelJoint cart = engine.level.GetNamedJoints("cart")[0];

            // the spinner sets the speed to 100 units a second
            Run.Frames(engine, 90);
            // 90 frames is 1.5 s, or 150 units: 100 along the first leg to (120, 20), then 50 down
            // the second to (120, 70).
            Assert.InRange(Vector2.Distance(new Vector2(120, 70), cart.WorldAttachPosition), 0, 0.01f);
            // 40 more frames would carry the cart 66.7 units but only 50 remain, so it stops at
            // the end, prints once and detaches.
            string output = Run.Output(() => Run.Frames(engine, 40));
            Assert.Equal(new Vector2(120, 120), cart.WorldAttachPosition);
            Assert.Equal("end" + Environment.NewLine, output);
            Assert.False(cart.linearJoint.Enabled);
        }

        [Fact]
        public void DragonButtonsFlipTheirNeighboursAndTheSolvedPuzzleTriggers()
        {
            LevelObjectContainer level = Joints("j0", "j1", "j2");
            level.Pawns.Add(new DragonPuzzle(maker) { name = "puzzle", joints = new string[] { "j0", "j1", "j2" }, onMove = "moved", target = "solved" });
            level.Pawns.Add(new DragonButton(maker) { name = "b0", dragonPuzzle = "puzzle", number = 0 });
            level.Pawns.Add(new DragonButton(maker) { name = "b2", dragonPuzzle = "puzzle", number = 2 });
            level.Pawns.Add(Run.Print("moved"));
            level.Pawns.Add(Run.Print("solved"));
            level.Pawns.Add(new DelayTrigger(maker) { name = "later", delay = 0.5f, target = "b2" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "later" });
            Engine engine = Run.Level(level);
            Func<string> states = () => string.Join("", engine.level.Joints.ConvertAll(j => j.linearJoint.Enabled ? "1" : "0"));
            // the puzzle starts as 010
            Assert.Equal("010", states());
            Assert.Equal("moved" + Environment.NewLine, Run.Output(() => engine.level.GetNamedPawns("b0")[0].Trigger(null)));
            // Button 0 flips its own joint and its one neighbour: 010 becomes 100.
            Assert.Equal("100", states());
            // The delay presses b2 half a second in, within these 40 frames, flipping j1 and j2 to
            // give 111.
            Assert.Equal("moved" + Environment.NewLine + "solved" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 40)));
            Assert.Equal("111", states());
            // Once the puzzle is solved, a press neither flips a joint nor prints moved.
            Assert.Equal("", Run.Output(() => engine.level.GetNamedPawns("b0")[0].Trigger(null)));
            Assert.Equal("111", states());
        }
    }
}
