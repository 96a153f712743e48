/*
 * Draws a texture at the pawn's position, rotation and display colour, in either the bottom or the
 * top sprite pass. SetupResources loads the texture and precomputes the centre origin, a uniform
 * scale from the wanted display width, and the flip flags. Draw uses those cached values, so
 * property changes need SetupResources to run again. Load and Save store the initial colour
 * between the layer flag and the width.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Editor;
using TheEngine;

namespace TheEngine.Pawns
{
    class AmbientSprite : AttachablePawn
    {
        [PawnProperty]
        public string textureName;
        [PawnProperty]
        public float displayWidth = 64;
        [PawnProperty]
        public bool topLayer;
        [PawnProperty]
        public bool flipHorizontal;
        [PawnProperty]
        public bool flipVertical;

        /// <summary>
        /// Stays null when the name is blank or loading fails, and in that case Draw does nothing.
        /// </summary>
        Texture2D texture;
        Vector2 origin;
        float scale;
        SpriteEffects flip;

        public AmbientSprite(Engine engine) : base(engine)
        {
        }

        public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics)
        {
            this.texture = null;
            try {
                if (this.textureName != null && this.textureName.Length > 0)
                    this.texture = content.Load<Texture2D>(this.textureName);
            } catch (ContentLoadException) {
                // Missing
            }
            if (this.texture != null) {
                // The origin is the texture centre, so the sprite is positioned and rotated around
                // its middle.
                this.origin = new Vector2(this.texture.Width, this.texture.Height) / 2.0f;
                // Width and height share one factor, which keeps the aspect ratio: a
                // 128-pixel-wide texture with displayWidth 64 gives 0.5.
                this.scale = this.displayWidth / this.texture.Width;
                // Resetting the flip first lets both flags be combined with OR, so setting both
                // gives a horizontal and a vertical flip together.
                this.flip = SpriteEffects.None;
                if (this.flipHorizontal) {
                    this.flip |= SpriteEffects.FlipHorizontally;
                }
                if (this.flipVertical) {
                    this.flip |= SpriteEffects.FlipVertically;
                }
            }
        }

        public virtual void Draw(SpriteBatch sb, Camera camera)
        {
            if (this.texture != null) {
                // The rotation is passed negated to camera.Sprite.
                camera.Sprite(sb, this.texture, this.origin, this.displayColour, this.Position, -this.Rotation, this.scale, this.flip);
            }
        }

        public override void SpritesBottom(SpriteBatch sb, Camera camera)
        {
            // topLayer puts each sprite in exactly one of the two passes.
            if (!this.topLayer)
                this.Draw(sb, camera);
        }

        public override void SpritesTop(SpriteBatch sb, Camera camera)
        {
            if (this.topLayer)
                this.Draw(sb, camera);
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            this.textureName = BinaryHelper.ReadString(reader);
            this.topLayer = reader.ReadBoolean();
            // The packed colour sits between topLayer and displayWidth in the stream, as Save
            // writes it.
            this.initialColour.PackedValue = reader.ReadUInt32();
            this.displayWidth = reader.ReadSingle();
            this.flipHorizontal = reader.ReadBoolean();
            this.flipVertical = reader.ReadBoolean();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, this.textureName);
            writer.Write(this.topLayer);
            writer.Write(this.initialColour.PackedValue);
            writer.Write(this.displayWidth);
            writer.Write(this.flipHorizontal);
            writer.Write(this.flipVertical);
        }
    }
}
