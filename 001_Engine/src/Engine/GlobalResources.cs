/*
 * Loads the shared circle, wing and spark textures, the pickup sound and a shadow caster for
 * TriangleMan in LoadContent, deriving each sprite's origin and size from its texture dimensions.
 * The shadow caster is built at construction from TriangleMan's static geometry but needs
 * LoadContent before use; UnloadContent releases only that caster.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using TheEngine.Pawns;
using Microsoft.Xna.Framework.Audio;

namespace TheEngine
{
	public class GlobalResources
	{
		public Texture2D circle;
		public Vector2 circleOrigin;
		public float circleRadius;
		public Texture2D wing;
		public Vector2 wingOrigin;
		public float wingSize;
		public Texture2D spark;
		public Vector2 sparkOrigin;
		public float sparkRadius;
		public ShadowCaster triangleManShadow = new ShadowCaster(TriangleMan.Vertices, TriangleMan.GeometryIndices);
		public SoundEffect pickup;

		public void LoadContent(GraphicsDevice device, ContentManager content)
		{
			circle = content.Load<Texture2D>("circle");
			circleOrigin = new Vector2(circle.Width / 2, circle.Height / 2);
			// Integer division: a 64-pixel-wide texture gives a radius of 16, a quarter of its
			// width.
			circleRadius = circle.Width / 4;
			wing = content.Load<Texture2D>("wing");
			// The origin is the bottom centre, so the wing is drawn and rotated about its base.
			wingOrigin = new Vector2(wing.Width / 2, wing.Height);
			wingSize = wing.Height;
			spark = content.Load<Texture2D>("spark");
			sparkOrigin = new Vector2(spark.Width / 2, spark.Height / 2);
			sparkRadius = spark.Width / 2;
			triangleManShadow.LoadContent(device);
			pickup = content.Load<SoundEffect>("sound/pickup");
		}

		public void UnloadContent()
		{
			triangleManShadow.UnloadContent();
		}
	}
}
