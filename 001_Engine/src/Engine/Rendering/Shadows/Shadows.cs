/*
 * Holds one level shadow shape together with the geometry it follows, a center and radius, and a
 * flag for whether it casts shadows. It reads and writes these in the level file, with later
 * fields guarded by version checks. A file older than a given field keeps the default set here for
 * that field.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheEngine.Pawns;

namespace TheEngine {
    public class LevelShadow {
        public ShadowResource shadow;
        public Vector2[] vertices;
        public bool sharedTag;
        public LevelGeometry parentGeometry;
        public Vector2 center;
        
        public bool castsShadows = true;
        public float shadowCasterRadius = float.PositiveInfinity;

        // Not game data
        public bool lightDrawTemp;

        public void LoadContent(GraphicsDevice device) {
            shadow.LoadContent(device);
        }

        public void UnloadContent() {
            shadow.UnloadContent();
        }

        /// <summary>
        /// Follows the parent geometry's transform. A shadow with no parent is left untransformed.
        /// </summary>
        public Matrix Transformation { get { return (parentGeometry != null) ? parentGeometry.Transformation : Matrix.Identity; } }

        public void Load(BinaryReader reader, int version, List<LevelGeometry> levelGeometries) {
            shadow.Load(reader, version);
            if (version >= 19) {
                // Files before version 19 leave vertices null.
                vertices = BinaryHelper.LoadVector2Buffer(reader, version);
            }
            parentGeometry = BinaryHelper.ReadListItemReference<LevelGeometry>(reader, levelGeometries);
            sharedTag = reader.ReadBoolean();
            if (version >= 26) {
                center.X = reader.ReadSingle();
                center.Y = reader.ReadSingle();
                // Files before version 26 keep a zero center and an infinite radius.
                shadowCasterRadius = reader.ReadSingle();
            }
            if (version >= 27) {
                // Files before version 27 keep castsShadows true.
                castsShadows = reader.ReadBoolean();
            }
        }

        public void Save(BinaryWriter writer, int version, List<LevelGeometry> levelGeometries) {
            // Writes in exactly the order Load reads, with the same version gates, so the two
            // methods must change together.
            shadow.Save(writer, version);
            if (version >= 19) {
                BinaryHelper.SaveVector2Buffer(vertices, writer, version);
            }
            BinaryHelper.WriteListItemReference<LevelGeometry>(writer, parentGeometry, levelGeometries);
            writer.Write(sharedTag);
            if (version >= 26) {
                writer.Write(center.X);
                writer.Write(center.Y);
                writer.Write(shadowCasterRadius);
            }
            if (version >= 27) {
                writer.Write(castsShadows);
            }
        }
    }
}
