/*
 * Checks that a level holding an object of each kind survives saving and loading. Run.Level writes
 * the level to disk and reads it back, and the loaded level is then saved again and compared byte
 * for byte, with spot checks on links and built physics. A second test checks that loading an
 * older format number fails.
 */
using System;
using System.IO;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    public class LevelFileTests
    {
        /// <summary>
        /// Serialises the level in the current format; ToArray still returns the bytes after the
        /// writer has closed the stream.
        /// </summary>
        static byte[] Bytes(LevelObjectContainer level)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
                level.Save(writer, LevelObjectContainer.CurrentLevelFormat);
            return stream.ToArray();
        }

        [Fact]
        public void ASavedLevelLoadsBackWithTheSameContents()
        {
            Engine engine = new Engine();
            LevelObjectContainer level = new LevelObjectContainer();
            LevelGeometry box = LevelBuilder.Geometry(engine, 0, 0, 100, 50);
            box.name = "box";
            box.startDynamic = true;
            level.Geometries.Add(box);
            level.Geometries.Add(LevelBuilder.Geometry(engine, -500, -100, 500, 0));

            LevelShadow shadow = new LevelShadow { vertices = box.outline.ToArray(), parentGeometry = box, center = new Vector2(50, 25), shadowCasterRadius = 60 };
            // The indices split the box's four corners into two triangles.
            ShadowResource.Build(shadow.vertices, new int[] { 0, 1, 2, 0, 2, 3 }, out shadow.shadow);
            level.Shadows.Add(shadow);
            LevelLight light = LevelBuilder.Light(new Vector2(10, 20), 300);
            light.name = "lamp";
            light.parentGeometry = box;
            level.Lights.Add(light);
            level.Pawns.Add(new PlayerStart(engine) { initialPosition = new Vector2(0, 100) });
            // A null middle line, and a Text with only a name, make the round trip cover empty
            // fields as well.
            level.Pawns.Add(LevelBuilder.Text(engine, "sign", new Vector2(5, 6), false, "one", null, "three"));
            level.Pawns.Add(new Text(engine) { name = "blank" });
            level.Pawns.Add(new DragonPuzzle(engine) { name = "puzzle", joints = new string[] { "hinge" }, onMove = "sign", target = "sign" });
            level.Pawns.Add(new AmbientSprite(engine) { textureName = "wing", parentGeometry = box, flipVertical = true });
            level.Joints.Add(new LevelJoint { name = "hinge", attach0 = box, attachPoint0 = new Vector2(50, 25), linearMode = LevelJoint.LinearMode.Axle, angleMode = LevelJoint.AngleMode.Spring });
            level.Gems.Add(new LevelGem { vertices = new Vector2[] { new Vector2(0, 0), new Vector2(0, 10), new Vector2(10, 0) }, colour = new Color(1, 2, 3, 4), parentGeometry = box });
            LevelPath path = new LevelPath { name = "track", points = new Vertices(new Vector2[] { Vector2.Zero, new Vector2(100, 0) }), pathLength = 100 };
            path.lineFractionStart = new float[] { 0 };
            path.lineFractionLength = new float[] { 1 };
            level.Paths.Add(path);

            Engine loaded = Run.Level(level);

            // Any field that the save writes but the load does not read back, or reads
            // differently, makes these bytes differ.
            Assert.Equal(Bytes(level), Bytes(loaded.level));
            Assert.Equal(new Vector2(0, 100), loaded.level.playerStart);
            // The light's parent link resolves to the loaded box itself; the box is geometry 0
            // because it was added first.
            Assert.Same(loaded.level.Geometries[0], loaded.level.GetNamedLights("lamp")[0].parentGeometry);
            Assert.NotNull(loaded.level.Geometries[0].body);
            // Loading builds the physics: a body for the box and a spring for the joint's Spring
            // angle mode.
            Assert.NotNull(loaded.level.GetNamedJoints("hinge")[0].angleSpring);
            Assert.Equal(100, loaded.level.GetNamedPath("track").pathLength);
        }

        [Fact]
        public void OldLevelFormatsAreRefused()
        {
            MemoryStream stream = new MemoryStream(new byte[16]);
            // A level of format number 11 is refused with exactly this message.
            Exception e = Assert.Throws<Exception>(() => new Level().Load(new BinaryReader(stream), 11, new Engine()));
            Assert.Equal("Cannot load old level format", e.Message);
        }
    }
}
