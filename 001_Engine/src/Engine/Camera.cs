/*
 * Maps level coordinates, where y points up, to screen pixels, where y points down, and draws
 * textures and text at level positions. Transform is rebuilt from CenterOn, Scale and the viewport
 * on every read, so changes to any of them show on the next draw. Each Sprite overload passes its
 * position through Transform and multiplies its own scale by Scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheEngine
{
	/// <summary>
	/// Looks at the level (y up) and draws sprites in it to the screen (y down).
	/// </summary>
	public class Camera
	{
		private Viewport viewport;

		public Camera(Viewport viewport)
		{
			this.viewport = viewport;
			Scale = 1;
		}

		public float Scale { get; set; }

		public Vector2 CenterOn { get; set; }

		public int ViewportWidth { get { return viewport.Width; } }

		public int ViewportHeight { get { return viewport.Height; } }

		public Matrix Transform
		{
			get {
				// CenterOn lands in the middle of the viewport, and y is flipped. With an 800 by
				// 600 viewport at 0,0, Scale 2 and CenterOn (10, 5), the point (11, 5) goes to
				// (402, 300) and the point (10, 6) goes to (400, 298).
				return Matrix.CreateTranslation(-CenterOn.X, -CenterOn.Y, 0) * Matrix.CreateScale(Scale, -Scale, 1)
					* Matrix.CreateTranslation(viewport.X + viewport.Width / 2f, viewport.Y + viewport.Height / 2f, 0);
			}
		}

		public void SetViewport(Viewport viewport)
		{
			this.viewport = viewport;
		}

		public void Sprite(SpriteBatch sb, Texture2D texture, Vector2 origin, Color colour, Vector2 position, float rotation, float scale)
		{
			Sprite(sb, texture, origin, colour, position, rotation, scale, SpriteEffects.None);
		}

		public void Sprite(SpriteBatch sb, Texture2D texture, Vector2 origin, Color colour, Vector2 position, float rotation, float scale, SpriteEffects effects)
		{
			sb.Draw(texture, Vector2.Transform(position, Transform), null, colour, rotation, origin, scale * Scale, effects, 0);
		}

		public void Sprite(SpriteBatch sb, SpriteFont font, string text, Vector2 origin, Color colour, Vector2 position, float rotation, float scale)
		{
			sb.DrawString(font, text, Vector2.Transform(position, Transform), colour, rotation, origin, scale * Scale, SpriteEffects.None, 0);
		}
	}
}
