/*
 * A named light, optionally riding on a geometry, that is read from and written to the level file
 * in the same field order.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace TheEngine
{
	public class LevelLight
	{
		public string name;
		public Vector2 position;
		public LevelGeometry parentGeometry;
		public Light light;

		// The light as it is now; pawns change it, the level start resets it.
		public Light actualLight;

		public Vector2 TransformedPosition
		{
			get {
				if (parentGeometry == null)
					return position;
				// With a parent, position is in the geometry's local space and moves with it.
				return Vector2.Transform(position, parentGeometry.Transformation);
			}
		}

		public void Load(BinaryReader reader, int version, List<LevelGeometry> geometries)
		{
			BinaryHelper.Read(reader, out position);
			light.Load(reader, version);
			parentGeometry = BinaryHelper.ReadListItemReference(reader, geometries);
			name = BinaryHelper.ReadString(reader);
			// actualLight starts as the loaded light, so it is valid before the level starts.
			actualLight = light;
		}

		public void Save(BinaryWriter writer, int version, List<LevelGeometry> geometries)
		{
			BinaryHelper.Write(writer, ref position);
			light.Save(writer, version);
			BinaryHelper.WriteListItemReference(writer, parentGeometry, geometries);
			BinaryHelper.Write(writer, name);
		}
	}
}
