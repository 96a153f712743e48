/*
 * Watches named light sources and triggers named pawns when any of them starts or stops reaching
 * the sensor. Link makes one LightDetectorHelper per matching level light or light-carrying pawn,
 * fixed at the sensor's position at that moment. Each frame, Update polls every helper and ORs
 * their lit states. On a change, it triggers either the activate list or the deactivate list. A
 * helper only retests on every twelfth poll. A retest checks whether the segment from sensor to
 * light crosses any edge of a light-blocking shadow polygon or of the player's shape.
 */
using System.Collections.Generic;
using System.IO;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;

namespace TheEngine.Pawns.Worker
{
    class LightDetectorHelper
    {
        /// <summary>
        /// The light only counts within 80% of its radius; for example, a radius of 100 reaches 80
        /// units.
        /// </summary>
        private const float radiusFactor = 0.8f;
        private const int dutyCycle = 12;

        public Engine Engine { get; private set; }

        private object lightProvider;

        private static int globalCycleOffset = 0;

        /// <summary>
        /// This starts at zero, so the first poll tests at once; after that, polls 12, 24 and so on
        /// test.
        /// </summary>
        private int cycleNumber;

        public LightDetectorHelper(Engine engine, Vector2 position, object lightProvider)
        {
            Engine = engine;
            // The sensor position is copied here and does not follow the pawn if it later moves.
            a0 = position;
            this.lightProvider = lightProvider;
            globalCycleOffset++;
            LightDetected = false;
        }

        public bool LightDetected { get; private set; }

        private Vector2 a0;

        // check whether a0 to a1 is lit.
        private bool CheckLit(Vector2 a1, float radius)
        {
            // Points out of range are rejected before any polygon work.
            if (Vector2.Distance(a0, a1) > radius)
            {
                return false;
            }

            List<LevelShadow> shadows = Engine.level.Shadows;
            List<Pawn> shadowCasts = Engine.level.pawnShadowCastCache;
            int shadowCount = shadows.Count;
            int shadowCastCount = shadowCasts.Count;
            int playerCount = (Engine.Player != null) ? 1 : 0;
            Matrix xform = new Matrix();

            // One index covers three sources in turn: level shadows, then pawn shadow casters,
            // then the player as a single final polygon if present.
            for (int i = 0; i < shadowCount + shadowCastCount + playerCount; i++)
            {
                Vector2[] vertices;
                if (i < shadowCount)
                {
                    LevelShadow shadow = shadows[i];
                    if (!shadow.shadow.IsLightBlocker)
                    {
                        continue;
                    }
                    vertices = shadow.vertices;
                    if (shadow.parentGeometry != null)
                    {
                        xform = shadow.parentGeometry.Transformation;
                    }
                    else
                    {
                        // A shadow with no parent geometry is taken to be in world space already.
                        xform = Matrix.Identity;
                    }
                }
                else if (i < shadowCount + shadowCastCount)
                {
                    Pawn pawn = shadowCasts[i - shadowCount];
                    if (!pawn.ShadowCaster.shadow.IsLightBlocker)
                    {
                        continue;
                    }
                    vertices = pawn.ShadowCaster.vertices;
                    xform = pawn.WorldMatrix;
                }
                else
                {
                    vertices = Player.shape;
                    xform = Engine.Player.BodyMatrix;
                }

                int vertexCount = vertices.Length;

                // Starting from the last vertex makes the first edge the closing edge, from the
                // last vertex to the first.
                Vector2 a2, a3 = new Vector2();
                // This is an inline 2D affine transform: rotation and scale come from M11, M12,
                // M21 and M22, and translation from M41 and M42.
                a2.X = vertices[vertexCount - 1].X * xform.M11 + vertices[vertexCount - 1].Y * xform.M21 + xform.M41;
                a2.Y = vertices[vertexCount - 1].X * xform.M12 + vertices[vertexCount - 1].Y * xform.M22 + xform.M42;

                for (int j = 0; j < vertexCount; j++)
                {
                    a3.X = vertices[j].X * xform.M11 + vertices[j].Y * xform.M21 + xform.M41;
                    a3.Y = vertices[j].X * xform.M12 + vertices[j].Y * xform.M22 + xform.M42;

                    // p0_x + (p1_x - p0_x) * u = p2_x + (p3_x - p2_x) * v
                    // p0_y + (p1_y - p0_y) * u = p2_y + (p3_y - p2_y) * v
                    float d = (a1.X - a0.X) * (a3.Y - a2.Y) - (a1.Y - a0.Y) * (a3.X - a2.X);
                    // A zero determinant means the segments are parallel, so such an edge never
                    // blocks, even when it overlaps the segment.
                    if (d != 0)
                    {
                        float u = ((a0.Y - a2.Y) * (a3.X - a2.X) - (a0.X - a2.X) * (a3.Y - a2.Y)) / d;
                        // u is the position along the sensor-to-light segment and v the position
                        // along the edge; both in 0..1 means they cross. For example, with the
                        // sensor at (0,0), the light at (10,0) and an edge from (5,-1) to (5,1): d
                        // = 20, u = 10/20 = 0.5 and v = 0.5, so the light is blocked.
                        if (u >= 0 && u <= 1)
                        {
                            float v = ((a0.Y - a2.Y) * (a1.X - a0.X) - (a0.X - a2.X) * (a1.Y - a0.Y)) / d;
                            if (v >= 0 && v <= 1)
                            {
                                // A single crossing is enough to block the light, so the search
                                // stops here.
                                return false;
                            }
                        }
                    }

                    a2 = a3;
                }
            }

            // No edge crossed the segment, so the light reaches the sensor.
            return true;
        }

        public bool StateChangeCheck()
        {
            // On polls that are skipped, LightDetected keeps its last value.
            if (cycleNumber++ % dutyCycle != 0)
            {
                return false;
            }

            Vector2 lightPosition; float radius;
            LevelLight light;
            Pawn pawn;
            if (lightProvider is LevelLight)
            {
                light = (LevelLight)lightProvider;
                lightPosition = light.TransformedPosition;
                radius = light.actualLight.radius;
            }
            else if (lightProvider is Pawn)
            {
                pawn = (Pawn)lightProvider;
                // A pawn with no lights leaves the state unchanged; otherwise only its first light
                // is used.
                if (pawn.LightCount == 0)
                {
                    return false;
                }
                lightPosition = pawn.GetLightPosition(0);
                radius = pawn.GetLight(0).light.radius;
            }
            else
            {
                return false;
            }

            bool lightDetected = LightDetected;
            LightDetected = CheckLit(lightPosition, radius * radiusFactor);
            // This returns true only when the lit state flipped on this test.
            return lightDetected != LightDetected;
        }
    }

    class LightDetector : Pawn
    {
        [PawnProperty(Description = "Name of light source(s) being detected.")]
        public string targetLightSource;
        [PawnProperty(Description = "Trigger named pawn when named light starts hitting sensor.")]
        public string triggerOnActivate;
        [PawnProperty(Description = "Trigger named pawn when named light stops hitting sensor.")]
        public string triggerOnDeactivate;

        /// <summary>
        /// Link builds these lists, and Update needs them to exist.
        /// </summary>
        private List<LightDetectorHelper> lightDetectors;
        private List<Pawn> triggerActivatePawns, triggerDeactivatePawns;

        public LightDetector(Engine engine) : base(engine)
        { }

        public override void Link(Level level)
        {
            base.Link(level);

            // setup watchers
            lightDetectors = new List<LightDetectorHelper>();
            // The same name is looked up among both level lights and pawns, so both kinds of
            // source can be watched.
            List<LevelLight> findLights = level.GetNamedLights(targetLightSource);
            if (findLights != null)
            {
                foreach (LevelLight light in findLights)
                {
                    lightDetectors.Add(new LightDetectorHelper(Engine, Position, light));
                }
            }
            List<Pawn> findPawns = level.GetNamedPawns(targetLightSource);
            if (findPawns != null)
            {
                foreach (Pawn pawn in findPawns)
                {
                    lightDetectors.Add(new LightDetectorHelper(Engine, Position, pawn));
                }
            }

            // set up trigger outputs
            triggerActivatePawns = level.GetNamedPawns(triggerOnActivate);
            // Either list may be null, which Update checks.
            triggerDeactivatePawns = level.GetNamedPawns(triggerOnDeactivate);

            // start off assuming not lit.
            Activated = false;
        }

        public bool Activated { get; private set; }

        public override void Update(float seconds)
        {
            bool oldActivated = Activated;

            bool lit = false;
            // With no helpers, lit stays false and nothing ever fires.
            foreach(LightDetectorHelper helper in lightDetectors)
            {
                // Every helper is polled, even after one reports lit, so each helper's cycle
                // counter keeps advancing.
                helper.StateChangeCheck();
                lit |= helper.LightDetected;
            }

            // Targets fire only on a transition, not on every lit frame.
            if (oldActivated != lit)
            {
                Activated = lit;
                List<Pawn> triggerList = Activated ? triggerActivatePawns : triggerDeactivatePawns;
                if (triggerList != null)
                {
                    foreach (Pawn pawn in triggerList)
                    {
                        pawn.Trigger(this);
                    }
                }
            }
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            // The strings are read in the order Save writes them.
            targetLightSource = BinaryHelper.ReadString(reader);
            triggerOnActivate = BinaryHelper.ReadString(reader);
            triggerOnDeactivate = BinaryHelper.ReadString(reader);
        }
        
        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, targetLightSource);
            BinaryHelper.Write(writer, triggerOnActivate);
            BinaryHelper.Write(writer, triggerOnDeactivate);
        }
    }
}
