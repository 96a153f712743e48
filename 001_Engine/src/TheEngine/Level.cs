/*
 * Holds a level's objects through its base container and keeps derived lookups on top of them:
 * per-type name caches, filtered pawn and shadow lists, and flags taken from marker pawns.
 * RefreshLevelInfo wipes and rebuilds all of these from the current lists and then links
 * geometries and pawns, so it has to run again whenever those lists change. SetupResources and
 * ReleaseResources bring graphics and physics state up and down, Start and Stop bracket play, and
 * Update passes frame time to pawns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;

namespace TheEngine
{
    public class Level : LevelObjectContainer
    {
        /// <summary>
        /// These four values are not loaded: RefreshLevelInfo sets them from marker pawns, and
        /// ClearLevelInfo returns them to these defaults.
        /// </summary>
        public bool blockPauseButton = false;
        /// <summary>
        /// Each PlayerStart found overwrites this, so it holds the last one in Pawns order; e.g.
        /// PlayerStart pawns at indexes 1 and 4 leave index 4's position.
        /// </summary>
        public Vector2 playerStart = Vector2.Zero;
        public bool wantPlayer = false;
        public bool thirtyFramesPerSecond = false;

        // Name caches
        private NameCache<Pawn> pawnNameCache = new NameCache<Pawn>();
        private NameCache<LevelGeometry> geometryNameCache = new NameCache<LevelGeometry>();
        private NameCache<LevelLight> lightNameCache = new NameCache<LevelLight>();
        private NameCache<LevelJoint> jointNameCache = new NameCache<LevelJoint>();
        private NameCache<LevelPath> pathNameCache = new NameCache<LevelPath>();
        /// <summary>
        /// These lists are filled only by RefreshLevelInfo and keep the order of Pawns or Shadows.
        /// </summary>
        public List<Pawn> pawnShadowCastCache = new List<Pawn>();
        public List<IEyeTarget> pawnEyeTargetCache = new List<IEyeTarget>();
        public List<TriangleMan> triangleMen = new List<TriangleMan>();
        public List<LevelShadow> shadowCasters = new List<LevelShadow>();

        /// <summary>
        /// Pawns whose wantUpdates is false are skipped every frame.
        /// </summary>
        public void Update(float seconds)
        {
            foreach (Pawn p in this.Pawns)
            {
                if (p.wantUpdates)
                    p.Update(seconds);
            }
        }

        public void Start()
        {
            foreach (Pawn p in this.Pawns)
                p.LevelStart();
        }

        public void Stop()
        {
            foreach (Pawn p in this.Pawns)
                p.LevelStop();
        }

        /// <summary>
        /// Shadows and gems get device content first, then geometries and joints set up physics,
        /// and pawns come last. Each pawn's Initialize runs right after its own SetupResources, and
        /// after geometry and joint physics setup has finished.
        /// </summary>
        public void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics)
        {
            foreach (LevelShadow s in Shadows)
                s.LoadContent(device);
            foreach (LevelGem g in Gems)
                g.LoadContent(device);
            foreach (LevelGeometry g in Geometries)
                g.SetupPhysics(physics);
            foreach (LevelJoint j in Joints)
                j.SetupPhysics(physics);
            foreach (Pawn p in this.Pawns)
            {
                p.SetupResources(device, content, globalResources, physics);
                p.Initialize();
            }
        }

        /// <summary>
        /// Follows the same order as SetupResources: geometry and joint physics are cleared from
        /// the simulator before pawns release theirs.
        /// </summary>
        public void ReleaseResources(PhysicsSimulator physics)
        {
            foreach (LevelShadow s in Shadows)
                s.UnloadContent();
            foreach (LevelGem g in Gems)
                g.UnloadContent();
            foreach (LevelGeometry g in Geometries)
                g.ClearPhysics(physics);
            foreach (LevelJoint j in Joints)
                j.ClearPhysics(physics);
            foreach (Pawn p in this.Pawns)
            {
                p.ReleaseResources(physics);
            }
        }

        public List<Pawn> GetNamedPawns(string name)
        {
            return pawnNameCache.GetOrNull(name);
        }

        public List<LevelGeometry> GetNamedGeometries(string name)
        {
            return geometryNameCache.GetOrNull(name);
        }

        public List<LevelLight> GetNamedLights(string name)
        {
            return lightNameCache.GetOrNull(name);
        }

        public List<LevelJoint> GetNamedJoints(string name)
        {
            return jointNameCache.GetOrNull(name);
        }

        public List<LevelPath> GetNamedPaths(string name)
        {
            return pathNameCache.GetOrNull(name);
        }

        /// <summary>
        /// Returns the first path registered under the name, which is the earliest match in Paths
        /// order. Returns null for a null, empty or unknown name.
        /// </summary>
        public LevelPath GetNamedPath(string name)
        {
            List<LevelPath> paths = GetNamedPaths(name);
            if (paths == null || paths.Count == 0)
                return null;
            else
                return paths[0];
        }

        /// <summary>
        /// RefreshLevelInfo only ever sets the flags to true or overwrites playerStart. Without
        /// this reset, a removed marker pawn would leave its flag set.
        /// </summary>
        private void ClearLevelInfo()
        {
            pawnNameCache.Clear();
            geometryNameCache.Clear();
            lightNameCache.Clear();
            jointNameCache.Clear();
            pathNameCache.Clear();
            pawnShadowCastCache.Clear();
            pawnEyeTargetCache.Clear();
            triangleMen.Clear();
            shadowCasters.Clear();
            blockPauseButton = false;
            playerStart = Vector2.Zero;
            wantPlayer = false;
            thirtyFramesPerSecond = false;
        }

        /// <summary>
        /// Maps a name to every object registered under it. Duplicate names collect into one list
        /// in registration order.
        /// </summary>
        public class NameCache<T> : Dictionary<string, List<T>>
        {
            public void RegisterName(string name, T levelObject)
            {
                // Objects with a null or empty name are not registered and cannot be found by
                // name.
                if (name != null && name.Length > 0)
                {
                    List<T> objs;
                    if (!this.TryGetValue(name, out objs))
                        this[name] = objs = new List<T>();
                    objs.Add(levelObject);
                }
            }

            /// <summary>
            /// Returns the cache's own list, not a copy. A null, empty or unregistered name gives
            /// null rather than an empty list.
            /// </summary>
            public List<T> GetOrNull(string name)
            {
                List<T> result = null;
                if (name != null && name.Length > 0)
                    this.TryGetValue(name, out result);
                return result;
            }
        }

        /// <summary>
        /// A pawn can match several checks at once; e.g. one that is both an IEyeTarget and a
        /// TriangleMan lands in both lists.
        /// </summary>
        public void RefreshLevelInfo()
        {
            ClearLevelInfo();
            foreach (Pawn p in Pawns)
            {
                pawnNameCache.RegisterName(p.name, p);
                if (p.ShadowCaster != null)
                    pawnShadowCastCache.Add(p);
                if (p is PlayerStart)
                {
                    playerStart = p.Position;
                    wantPlayer = true;
                }
                if (p is BlockPauseButton)
                    blockPauseButton = true;
                if (p is IEyeTarget)
                    pawnEyeTargetCache.Add((IEyeTarget)p);
                if (p is TriangleMan)
                    triangleMen.Add((TriangleMan)p);
                if (p is ThirtyFramesPerSecond)
                    thirtyFramesPerSecond = true;
            }
            foreach (LevelGeometry g in Geometries)
                geometryNameCache.RegisterName(g.name, g);
            foreach (LevelLight l in Lights)
                lightNameCache.RegisterName(l.name, l);
            foreach (LevelJoint j in Joints)
                jointNameCache.RegisterName(j.name, j);
            foreach (LevelPath j in Paths)
                pathNameCache.RegisterName(j.name, j);
            foreach (LevelShadow s in Shadows)
                if (s.castsShadows)
                    shadowCasters.Add(s);
            // Linking runs last, after every cache is rebuilt, so any lookup made during linking
            // sees this refresh's data. Geometries are linked before pawns.
            Link();
        }

        private void Link()
        {
            foreach (LevelGeometry g in Geometries)
                g.Link(this);
            foreach (Pawn p in Pawns)
                p.Link(this);
        }
    }
}
