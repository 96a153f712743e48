/*
 * Holds a coloured polygon that is read from and written to the level file and filled as a
 * triangle fan with the shadow effect. When it has a parent geometry it follows that geometry's
 * transform. LoadContent must run before Draw, because it builds the shape from the vertices.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheEngine
{
	/// <summary>
	/// A coloured shape drawn in the level, optionally on a geometry.
	/// </summary>
	public class LevelGem
	{
		public Vector2[] vertices;
		public Color colour = Color.White;
		public LevelGeometry parentGeometry;
		private ShadowResource shape;

		public Matrix Transformation
		{
			get { return (parentGeometry != null) ? parentGeometry.Transformation : Matrix.Identity; }
		}

		public void LoadContent(GraphicsDevice device)
		{
			// a fan of triangles over the outline
			int[] indices = new int[(vertices.Length - 2) * 3];
			// Each triangle is vertex 0, i + 1 and i + 2, and the first index keeps its default of
			// 0. Five vertices give (0,1,2), (0,2,3) and (0,3,4).
			for (int i = 0; i < vertices.Length - 2; i++) {
				indices[i * 3 + 1] = i + 1;
				indices[i * 3 + 2] = i + 2;
			}
			ShadowResource.BuildSolidOnly(vertices, indices, out shape, true);
			shape.LoadContent(device);
		}

		public void UnloadContent()
		{
			shape.UnloadContent();
		}

		public void Draw(GraphicsDevice device, Effect effect)
		{
			effect.Parameters["World"].SetValue(Transformation);
			effect.Parameters["Colour"].SetValue(colour.ToVector4());
			effect.Begin();
			effect.CurrentTechnique.Passes[0].Begin();
			shape.DrawSolid(device);
			effect.CurrentTechnique.Passes[0].End();
			effect.End();
		}

		public void Load(BinaryReader reader, int version, List<LevelGeometry> geometries)
		{
			// Fields are read in exactly the order Save writes them.
			vertices = BinaryHelper.LoadVector2Buffer(reader, version);
			colour.PackedValue = reader.ReadUInt32();
			parentGeometry = BinaryHelper.ReadListItemReference(reader, geometries);
		}

		public void Save(BinaryWriter writer, int version, List<LevelGeometry> geometries)
		{
			BinaryHelper.SaveVector2Buffer(vertices, writer, version);
			writer.Write(colour.PackedValue);
			BinaryHelper.WriteListItemReference(writer, parentGeometry, geometries);
		}
	}
}
