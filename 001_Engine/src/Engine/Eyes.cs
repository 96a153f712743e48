/*
 * Draws a pair of cartoon eyes for an owner object. UpdateEyes places the eye center through the
 * world matrix and, each time a random timeout elapses, picks something to stare at: the player or
 * a nearby IEyeTarget. It then turns the look direction toward that pick. ForceLook fixes a
 * direction until its timeout ends. DrawEyes renders each eye as outline, white and pupil, with
 * the pupil shifted along the look direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using TheEngine.Pawns;

namespace TheEngine
{
	class Eyes
	{
		private object owner;
		Vector2 eyeOffset;
		float eyeSize;
		float eyeSeparation;
		Vector2 leftEyeOffset, rightEyeOffset;

		Vector2 eyeCenter;
		Vector2 look = Vector2.One;
		float maxLookDistance = 500;
		float lookTime;
		float lookTimeout;
		IEyeTarget lookAt;

		public Eyes(object owner, Vector2 eyeOffset, float eyeSize, float eyeSeparation)
		{
			this.owner = owner;
			this.eyeOffset = eyeOffset;
			this.eyeSize = eyeSize;
			this.eyeSeparation = eyeSeparation;
			// The eyes sit half the separation to each side of eyeOffset in local space; a
			// separation of 10 puts them at x-5 and x+5.
			this.leftEyeOffset = eyeOffset - new Vector2(eyeSeparation / 2, 0);
			this.rightEyeOffset = eyeOffset + new Vector2(eyeSeparation / 2, 0);
		}

		public void ClearLookAt()
		{
			// Restores a diagonal default and allows a new pick after one second.
			ForceLook(Vector2.One, 1);
		}

		public void ForceLook(Vector2 direction, float timeout)
		{
			lookTime = 0;
			lookTimeout = timeout;
			look = direction;
			// Normalizing a zero vector gives NaN, so zero is left as it is.
			if (look.Length() > 0)
				look.Normalize();
			// Dropping the target keeps the forced direction until the timeout runs out.
			lookAt = null;
		}

		public void UpdateEyes(float seconds, ref Matrix worldMatrix, List<IEyeTarget> eyeTargets, Player player)
		{
			// update looking at target
			Vector2.Transform(ref eyeOffset, ref worldMatrix, out eyeCenter);
			lookTime += seconds;
			if (lookTime > lookTimeout) {
				lookTime = 0;
				// The next timeout is random in [0.5, 2.5) seconds.
				lookTimeout = (float)(Engine.Random.NextDouble() * 2 + 0.5);

				// do we look at the player?
				if (player != null && !ReferenceEquals(player, owner)) {
					lookAt = player;
				}

				// we won't even look at neighbouring geometries all the time
				// make sure we won't look at ourselves
				if (player == null || Engine.Random.Next(4) > 0)
					foreach (IEyeTarget t in eyeTargets)
						if (!ReferenceEquals(t, owner) && Vector2.Distance(t.EyeTarget, eyeCenter) < maxLookDistance && Engine.Random.Next(4) > 0) {
							lookAt = t;
						}
			}

			if (lookAt != null) {
				look = lookAt.EyeTarget - eyeCenter;
				if (look.Length() > 0)
					look.Normalize();
			}
		}

		public Vector2 EyeCenter { get { return eyeCenter; } }

		public void DrawEyes(GlobalResources res, ref Matrix worldMatrix, Camera camera, SpriteBatch sb)
		{
			Vector2 lp, rp;
			Vector2.Transform(ref leftEyeOffset, ref worldMatrix, out lp);
			Vector2.Transform(ref rightEyeOffset, ref worldMatrix, out rp);
			// Scales the circle texture so its radius equals eyeSize; the outline is 4/3 that
			// size, and the pupil is a third of it, offset by a quarter of eyeSize.
			float size = eyeSize / res.circleRadius;
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.Black, lp, 0, size * 1.333333333f);
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.Black, rp, 0, size * 1.333333333f);
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.White, lp, 0, size);
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.White, rp, 0, size);
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.Black, lp + look * 0.25f * eyeSize, 0, size * 0.333333333f);
			camera.Sprite(sb, res.circle, res.circleOrigin, Color.Black, rp + look * 0.25f * eyeSize, 0, size * 0.333333333f);
		}

	}
}
