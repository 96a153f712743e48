/*
 * Owns the lists of level objects and reads or writes them as one binary stream. Sections come in
 * a fixed order, each an Int32 count followed by that many records: geometries, shadows, lights,
 * pawns and joints, then gems and paths, which exist only in newer format versions. Load and Save
 * must keep the same order and the same version gates, or a saved level is read into the wrong
 * sections.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;
using System;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;

namespace TheEngine
{
    public class LevelObjectContainer
    {
        /// <summary>
        /// Each list starts empty and Load replaces it wholesale. The private setters stop outside
        /// code from swapping a list, but items can still be added or removed.
        /// </summary>
        public List<LevelGeometry> Geometries { get; private set; }

        public List<LevelShadow> Shadows { get; private set; }

        public List<LevelLight> Lights { get; private set; }

        public List<Pawn> Pawns { get; private set; }

        public List<LevelJoint> Joints { get; private set; }

        public List<LevelGem> Gems { get; private set; }

        public List<LevelPath> Paths { get; private set; }

        /// <summary>
        /// Newest format number. Load and Save both refuse versions below 12.
        /// </summary>
        public const int CurrentLevelFormat = 28;

        public LevelObjectContainer()
        {
            Geometries = new List<LevelGeometry>();
            Shadows = new List<LevelShadow>();
            Lights = new List<LevelLight>();
            Pawns = new List<Pawn>();
            Joints = new List<LevelJoint>();
            Gems = new List<LevelGem>();
            Paths = new List<LevelPath>();
        }

        /// <summary>
        /// Geometries are read first because shadows, lights, pawns, joints and gems are each given
        /// the Geometries list while loading. Each list is presized from the count just read, so a
        /// negative count makes the List constructor throw.
        /// </summary>
        public void Load(BinaryReader reader, int version, Engine engine)
        {
            if (version < 12)
                throw new Exception("Cannot load old level format");
            {
                int num = reader.ReadInt32();
                Geometries = new List<LevelGeometry>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelGeometry g = new LevelGeometry(engine);
                    g.Load(reader, version);
                    Geometries.Add(g);
                }
            }

            {
                int num = reader.ReadInt32();
                Shadows = new List<LevelShadow>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelShadow shadow = new LevelShadow();
                    shadow.Load(reader, version, Geometries);
                    Shadows.Add(shadow);
                }
            }

            {
                int num = reader.ReadInt32();
                Lights = new List<LevelLight>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelLight light = new LevelLight();
                    light.Load(reader, version, Geometries);
                    Lights.Add(light);
                }
            }

            {
                int num = reader.ReadInt32();
                Pawns = new List<Pawn>(num);
                for (int i = 0; i < num; i++)
                {
                    // The static Pawn.Load builds and returns each pawn, rather than filling one
                    // created here.
                    Pawns.Add(Pawn.Load(reader, version, Geometries, engine));
                }
            }

            {
                int num = reader.ReadInt32();
                Joints = new List<LevelJoint>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelJoint joint = new LevelJoint();
                    joint.Load(reader, version, Geometries);
                    Joints.Add(joint);
                }
            }

            {
                // Gem sections exist from version 16 onward. A version 15 stream ends after
                // joints, leaving Gems and Paths empty.
                int num = version >= 16 ? reader.ReadInt32() : 0;
                Gems = new List<LevelGem>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelGem g = new LevelGem();
                    g.Load(reader, version, Geometries);
                    Gems.Add(g);
                }
            }

            {
                // Paths exist from version 25 onward, so versions 16 to 24 stop after gems with
                // Paths empty.
                int num = version >= 25 ? reader.ReadInt32() : 0;
                Paths = new List<LevelPath>(num);
                for (int i = 0; i < num; i++)
                {
                    LevelPath path = new LevelPath();
                    path.Load(reader, version);
                    Paths.Add(path);
                }
            }
        }

        /// <summary>
        /// The stream records no version, so a level must be read back with the same version it was
        /// saved with.
        /// </summary>
        public void Save(BinaryWriter writer, int version)
        {
            if (version < 12)
                throw new Exception("Cannot save old level format");
            writer.Write(Geometries.Count);
            for (int i = 0; i < Geometries.Count; ++i)
            {
                Geometries[i].Save(writer, version);
            }
            writer.Write(Shadows.Count);
            for (int i = 0; i < Shadows.Count; ++i)
            {
                Shadows[i].Save(writer, version, Geometries);
            }
            writer.Write(Lights.Count);
            for (int i = 0; i < Lights.Count; ++i)
            {
                Lights[i].Save(writer, version, Geometries);
            }
            writer.Write(Pawns.Count);
            for (int i = 0; i < Pawns.Count; ++i)
            {
                Pawn.Save(Pawns[i], writer, version, Geometries);
            }
            writer.Write(Joints.Count);
            for (int i = 0; i < Joints.Count; ++i)
            {
                Joints[i].Save(writer, version, Geometries);
            }
            // Below version 16 the gem section is left out entirely, so any gems in the list are
            // not written.
            if (version >= 16)
            {
                writer.Write(Gems.Count);
                for (int i = 0; i < Gems.Count; ++i)
                {
                    Gems[i].Save(writer, version, Geometries);
                }
            }
            // Paths are likewise written only from version 25, matching the read gate in Load.
            if (version >= 25)
            {
                writer.Write(Paths.Count);
                for (int i = 0; i < Paths.Count; ++i)
                {
                    Paths[i].Save(writer, version);
                }
            }
        }
    }
}
