using System;
using Microsoft.Xna.Framework;

namespace TheEngine
{
	public static class VectorHelpers
	{
		public static Vector2 Rotate(Vector2 v, float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
		}

		/// <summary>
		/// Where the point nearest to p lies on the line from a to b, from 0 (a) to 1 (b).
		/// </summary>
		public static float ClosestFractionOfLine(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float l = ab.LengthSquared();
			if (l == 0)
				return 0;
			return MathHelper.Clamp(Vector2.Dot(p - a, ab) / l, 0, 1);
		}

		public static float DistanceToLine(Vector2 p, Vector2 a, Vector2 b)
		{
			return Vector2.Distance(p, Vector2.Lerp(a, b, ClosestFractionOfLine(p, a, b)));
		}
	}
}
