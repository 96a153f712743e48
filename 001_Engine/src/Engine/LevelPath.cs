/*
 * Describes a polyline path, open or closed, measured as a fraction from 0 to 1 along its
 * segments. Each segment's start and length fractions are loaded from the file, not computed here.
 * PositionFor maps a fraction to a point and SnapToPath maps a point back to a fraction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using System;
using System.IO;


namespace TheEngine
{
	public class LevelPath
	{
		public Vertices points = new Vertices();
		public bool closed;
		public string name;

		public float[] lineFractionStart;
		public float[] lineFractionLength;
		public float pathLength;

		/// <summary>
		/// Segment count: a closed path has one more segment, joining the last point back to the
		/// first.
		/// </summary>
		public int Count
		{
			get {
				if (closed)
					return points.Count;
				else
					return points.Count - 1;
			}
		}

		public Vector2 PositionFor(ref float fraction)
		{
			if (closed) {
				// Closed paths wrap: -0.25 becomes 0.75 and 1.25 becomes 0.25. Open paths clamp to
				// [0,1].
				fraction = fraction % 1 + (fraction < 0 ? 1 : 0);
			} else {
				fraction = MathHelper.Clamp(fraction, 0, 1);
			}

			for (int i = 0; i < Count; i++) {
				// Picks the first segment whose end passes the fraction. For start 0.4 and length
				// 0.2, fraction 0.5 gives f = 0.5, the segment's midpoint.
				if (fraction < lineFractionStart[i] + lineFractionLength[i]) {
					float f = (fraction - lineFractionStart[i]) / lineFractionLength[i];
					return Vector2.Lerp(points[i], points[(i+1) % points.Count], f);
				}
			}
			// Reached at the end of the path: an open path returns its last point, a closed one
			// returns points[0].
			return points[Count % points.Count];
		}

		/// <summary>
		/// Picks the nearest segment, keeping the earliest on ties, then turns the position along
		/// it into a path fraction.
		/// </summary>
		public float SnapToPath(Vector2 position)
		{
			float closestDist = float.PositiveInfinity;
			int closestN = 0;
			for (int i = 0; i < Count; i++) {
				float d = VectorHelpers.DistanceToLine(position, points[i], points[(i+1) % points.Count]);
				if (d < closestDist) {
					closestDist = d;
					closestN = i;
				}
			}
			Vertices ps = points;
			float f = VectorHelpers.ClosestFractionOfLine(position, ps[closestN], ps[(closestN+1) % ps.Count]);
			return f * lineFractionLength[closestN] + lineFractionStart[closestN];
		}

		internal void Load(BinaryReader reader, int version)
		{
			name = BinaryHelper.ReadString(reader);
			closed = reader.ReadBoolean();
			points = new Vertices();
			int pointsCount = reader.ReadInt32();
			for (int i = 0; i < pointsCount; i++) {
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				points.Add(new Vector2(x, y));
			}
			// Arrays are sized by Count, so closed must be read before this.
			lineFractionStart = new float[Count];
			lineFractionLength = new float[Count];
			for (int i = 0; i < Count; i++) {
				lineFractionStart[i] = reader.ReadSingle();
				lineFractionLength[i] = reader.ReadSingle();
			}
			pathLength = reader.ReadSingle();
		}

		internal void Save(BinaryWriter writer, int version)
		{
			BinaryHelper.Write(writer, name);
			writer.Write(closed);
			writer.Write(points.Count);
			for (int i = 0; i < points.Count; i++) {
				writer.Write(points[i].X);
				writer.Write(points[i].Y);
			}
			for (int i = 0; i < Count; i++) {
				writer.Write(lineFractionStart[i]);
				writer.Write(lineFractionLength[i]);
			}
			writer.Write(pathLength);
		}

	}
}
