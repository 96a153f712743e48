/*
 * Draws a fixed wing sprite at the pawn's loaded position. Position and Rotation stay at the
 * initial values from level data, and loading and saving add nothing to the base Pawn format.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheEngine.Pawns {
    // A prop that does nothing but draw its sprite in SpritesTop().
    public class LightBug : Pawn {
        public LightBug(Engine engine) : base(engine) { }
        public override Vector2 Position {
            get { return initialPosition; }
        }
        public override float Rotation {
            get { return initialRotation; }
        }
        public override void SpritesTop(SpriteBatch sb, Camera camera) {
            var gr = Engine.GlobalResources;
            // The scale is 64 divided by wingSize. Rotation is passed as 0, so initialRotation
            // never turns the sprite.
            camera.Sprite(sb, gr.wing, gr.wingOrigin, Color.White, Position, 0, 64.0f / gr.wingSize);
        }
        public override void Load(BinaryReader reader, int version) {
            base.Load(reader, version);
        }
        public override void Save(BinaryWriter writer, int version) {
            base.Save(writer, version);
        }
    }
}
