using System;
using System.IO;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;

namespace TheEngine.Pawns.Worker {
    // Axis Aligned Rectangle Pawns use size as their data. Their position is top left corner based,
    // and rotation has no effect on them.
    public abstract class AxisAlignedRectangle : Pawn {
        // Note: does not use rotation to adjust its size
        // Top left corner is in initialPosition
        [PawnProperty]
        public Vector2 size;

        public AxisAlignedRectangle(Engine engine) : base(engine) { }

        /// <summary>
        /// Min and Max keep the box valid for a negative size. For example, position (10,10) and
        /// size (-4,6) give min (6,10) and max (10,16).
        /// </summary>
        public AABB ToAABB() {
            Vector2 p = Position;
            Vector2 vMin = new Vector2(Math.Min(p.X, p.X + size.X), Math.Min(p.Y, p.Y + size.Y));
            Vector2 vMax = new Vector2(Math.Max(p.X, p.X + size.X), Math.Max(p.Y, p.Y + size.Y));
            return new AABB(vMin, vMax);
        }

        public override void Load(BinaryReader reader, int version) {
            base.Load(reader, version);
            // The read order must match Save: base fields first, then size.
            BinaryHelper.Read(reader, out size);
        }

        public override void Save(BinaryWriter writer, int version) {
            base.Save(writer, version);
            BinaryHelper.Write(writer, ref size);
        }
    }
    public class CameraConstraint : AxisAlignedRectangle {
        public CameraConstraint(Engine engine) : base(engine) { }
    }
}
