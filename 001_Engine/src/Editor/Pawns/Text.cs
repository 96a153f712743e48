/*
 * Draws one or more lines of text with a loaded sprite font, scaled so that each line is
 * displayLineHeight tall. The saved text lines are copied into displayText at Initialize. Other
 * code may later replace displayText through the DisplayText property, which measures the lines
 * again. Draw places each line from the pawn position, moving it down by one line spacing for each
 * line and centring it horizontally when center is set. Load and Save switch between a single-line
 * format and a counted multi-line format at version 23.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Editor;
using TheEngine;

namespace TheEngine.Pawns
{
    class Text : AttachablePawn
    {
        [PawnProperty]
        public string fontResource;
        [PawnProperty]
        public float displayLineHeight = 32f;
        [PawnProperty]
        public bool topLayer;
        [PawnProperty]
        public string[] text;
        [PawnProperty]
        public bool center = true;

        SpriteFont spriteFont;
        float scale;
        /// <summary>
        /// One measured size per entry of displayText; entries for null lines stay zero.
        /// </summary>
        Vector2[] lineSize;
        /// <summary>
        /// Starts as the same array as text, not a copy, so changing its elements also changes the
        /// saved text until DisplayText is replaced.
        /// </summary>
        string[] displayText;

        public Text(Engine engine) : base(engine)
        {
        }

        public string[] DisplayText
        {
            get
            {
                return this.displayText;
            }
            set
            {
                this.displayText = value;
                // Replacing the array through this setter keeps lineSize the same length as
                // displayText, which Draw relies on when it indexes both arrays.
                this.RecalculateSizes();
            }
        }

        public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics)
        {
            this.spriteFont = null;
            try {
                if (this.fontResource != null && this.fontResource.Length > 0)
                    this.spriteFont = content.Load<SpriteFont>(this.fontResource);
            } catch (ContentLoadException) {
                // Missing
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            this.displayText = this.text;
            this.RecalculateSizes();
        }
        /// <summary>
        /// calculates the size of each line of text, useful for when displayed
        /// text (as opposed to pawn text) is changed.
        /// </summary>
        public void RecalculateSizes()
        {
            if (this.spriteFont != null && this.displayText != null) {
                // The scale maps the font's own line spacing to the wanted height:
                // displayLineHeight 32 with LineSpacing 16 gives 2.
                this.scale = this.displayLineHeight / this.spriteFont.LineSpacing;
                this.lineSize = new Vector2[this.displayText.Length];
                for (int i = 0; i < displayText.Length; ++i) {
                    if (this.displayText[i] != null) {
                        lineSize[i] = this.spriteFont.MeasureString(displayText[i]);
                    }
                }
            }
        }

        public void Draw(SpriteBatch sb, Camera camera)
        {
            if (this.spriteFont != null && this.displayText != null) {
                for (int i = 0; i < this.displayText.Length; ++i) {
                    if (this.displayText[i] != null) {
                        camera.Sprite(sb, this.spriteFont, this.displayText[i],
                            new Vector2(this.center ? this.lineSize[i].X / 2.0f : 0, -this.spriteFont.LineSpacing * i),
                            this.displayColour, this.Position, -this.Rotation, this.scale);
                    }
                }
            }
        }

        public override void SpritesBottom(SpriteBatch sb, Camera camera)
        {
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
            this.fontResource = BinaryHelper.ReadString(reader);
            this.topLayer = reader.ReadBoolean();
            this.displayLineHeight = reader.ReadSingle();
            //Changed for Info-Banners
            int lines = version >= 23 ? reader.ReadInt32() : 1;
            this.text = new string[lines];
            for (int i = 0; i < lines; i++) {
                this.text[i] = BinaryHelper.ReadString(reader);
            }
            this.center = reader.ReadBoolean();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, this.fontResource);
            writer.Write(this.topLayer);
            writer.Write(this.displayLineHeight);
            //Changed for Info-Banners
            if (version < 23) {
                // The older format has room for only the first line, so any further lines are not
                // written; an empty or null array writes null.
                BinaryHelper.Write(writer, this.text != null && this.text.Length > 0 ? this.text[0] : null);
            } else {
                // A null text array is saved as zero lines.
                int lines = this.text != null ? this.text.Length : 0;
                writer.Write(lines);
                for (int i = 0; i < lines; i++) {
                    BinaryHelper.Write(writer, this.text[i]);
                }
            }
            writer.Write(this.center);
        }
    }
}
