/*
 * Describes a physics-driven triangular pawn with eyes. SetupResources creates its body and geom
 * from the static Vertices at the initial pose, ReleaseResources removes them and Initialize
 * resets them. Each Update moves the eyes. After 0.8 s of stillness it pushes its feet to bring a
 * vertex up, and after four still checks in a row it jumps left or right at random. Its shadow
 * caster comes from GlobalResources, built from the same vertices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Collisions;

namespace TheEngine.Pawns 
{
	public class TriangleMan : Pawn, IEyeTarget
	{
		public static readonly Vector2[] Vertices = GenerateVertices();
		public static readonly int[] GeometryIndices = new[] { 0, 1, 2 };
		public const float Radius = 35;
		private const float minimumVelocity = 20;
		private const float minimumAngularVelocity = 1;
		public const float Mass = 0.5f;
		public bool lightDrawTemp;
		public Body body;
		public Geom geom;
		Eyes eyes;
		float idleTime;
		int idleTimes;

		/// <summary>
		/// Equilateral triangle of radius 35 centred on the origin: apex (0,35), then 120° steps
		/// with sin ≈ 0.866 and cos = -0.5, giving about (30.3,-17.5) and (-30.3,-17.5).
		/// </summary>
		public static Vector2[] GenerateVertices()
		{
			float R = TriangleMan.Radius;
			double a = Math.PI * 2f / 3f;
			float c = (float)Math.Cos(a);
			float s = (float)Math.Sin(a);
			Vector2[] v = new Vector2[] {
				new Vector2(0, R),
				new Vector2(s * R, c * R),
				new Vector2(-s * R, c * R)
			};
			return v;
		}

		public TriangleMan(Engine engine) : base(engine)
		{
			eyes = new Eyes(this, new Vector2(0, 14), 6, 14);
		}

		public override ShadowCaster ShadowCaster { get { return Engine.GlobalResources.triangleManShadow; } }

		public override void SpritesTop(SpriteBatch sb, Camera camera)
		{
			Matrix wm = WorldMatrix;
			eyes.DrawEyes(Engine.GlobalResources, ref wm, camera, sb);
		}

		public override Vector2 Position
		{
			get { if (body == null) return Vector2.Zero; else return body.Position; }
		}

		public override float Rotation
		{
			get { if (body == null) return 0; else return body.Rotation; }
		}

		public override Matrix WorldMatrix
		{
			get { if (body == null) return Matrix.Identity; else return body.GetBodyMatrix(); }
		}

		void SetupPhysics(PhysicsSimulator physics)
		{
			var vs = new Vertices(Vertices);
			body = BodyFactory.Instance.CreatePolygonBody(physics, vs, Mass);
			body.Position = initialPosition;
			body.Rotation = initialRotation;
			body.MinimumVelocity = minimumVelocity;
			body.Tag = this;
			geom = GeomFactory.Instance.CreatePolygonGeom(physics, body, vs, -1);
			geom.FrictionCoefficient = 0.8f;
		}

		void ClearPhysics(PhysicsSimulator physics)
		{
			if (body != null) {
				physics.Remove(body);
				body = null;
			}
			if (geom != null) {
				physics.Remove(geom);
				geom = null;
			}
		}

		public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics)
		{
			base.SetupResources(device, content, globalResources, physics);
			SetupPhysics(physics);
		}

		public override void ReleaseResources(PhysicsSimulator physics)
		{
			base.ReleaseResources(physics);
			ClearPhysics(physics);
		}

		public override void Initialize()
		{
			base.Initialize();
			if (body != null) {
				body.ResetDynamics();
				body.Position = initialPosition;
				body.Rotation = initialRotation;
			}
		}

		public override void LevelStop()
		{
			base.LevelStop();
			eyes.ClearLookAt();
		}

		public virtual Vector2 EyeTarget { get { return eyes.EyeCenter; } }

		/// <summary>
		/// Each force is divided by seconds, so its impulse over a step of that length stays fixed.
		/// The left foot is Vertices[2], the right is Vertices[1], and the side push acts at the
		/// centre.
		/// </summary>
		private void Move(float seconds, float leftFootForce, float rightFootForce, float sideForce)
		{
			body.ApplyForceAtWorldPoint(new Vector2(0, leftFootForce * 0.5f / seconds), body.Position + Vertices[2]);
			body.ApplyForceAtWorldPoint(new Vector2(0, rightFootForce * 0.5f / seconds), body.Position + Vertices[1]);
			body.ApplyForceAtLocalPoint(new Vector2(sideForce * 0.5f / seconds, 0), Vector2.Zero);
		}

		/// <summary>
		/// A stronger right-foot push turns it left; SpinRight mirrors this.
		/// </summary>
		private void SpinLeft(float seconds)
		{
			Move(seconds, 33, 100, 0);
		}

		private void SpinRight(float seconds)
		{
			Move(seconds, 100, 33, 0);
		}

		private void JumpLeft(float seconds)
		{
			Move(seconds, 100, 200, -133);
		}

		private void JumpRight(float seconds)
		{
			Move(seconds, 200, 100, 133);
		}

		/// <summary>
		/// Rotates each vertex by -rotation and compares heights along Y. It returns -1 when vertex
		/// 1 is highest, 1 when vertex 2 is, and 0 when the apex is highest or heights tie.
		/// </summary>
		private int UpFacingVertex()
		{
			float t = Vector2.Dot(VectorHelpers.Rotate(Vertices[0], -body.Rotation), Vector2.UnitY);
			float tl = Vector2.Dot(VectorHelpers.Rotate(Vertices[1], -body.Rotation), Vector2.UnitY);
			float tr = Vector2.Dot(VectorHelpers.Rotate(Vertices[2], -body.Rotation), Vector2.UnitY);
			if (tl > t && tl > tr) {
				return -1;
			} else if (tr > t && tr > tl) {
				return 1;
			} else {
				return 0;
			}
		}

		public override void Update(float seconds)
		{
			// update eyes
			Matrix wm = WorldMatrix;
			eyes.UpdateEyes(seconds, ref wm, Engine.level.pawnEyeTargetCache, Engine.Player);

			// idle anim
			idleTime += seconds;
			// Any linear or angular motion resets both counters.
			if (body.Moves || Math.Abs(body.AngularVelocity) > minimumAngularVelocity) {
				idleTime = 0;
				idleTimes = 0;
			}
			// Runs about once per 0.8 s of stillness, since idleTime restarts after each check.
			if (idleTime > 0.8f) {
				idleTime = 0;
				int uf = UpFacingVertex();
				if (uf == -1) {
					SpinRight(seconds);
					idleTimes = 0;
				} else if (uf == 1) {
					SpinLeft(seconds);
					idleTimes = 0;
				} else {
					idleTimes++;
				}
				// Happens on the fourth upright check in a row, after more than 3.2 s still;
				// Next(2) yields 0 or 1.
				if (idleTimes > 3) {
					switch (Engine.Random.Next(2)) {
						case 0:
							JumpLeft(seconds);
							break;
						case 1:
							JumpRight(seconds);
							break;
					}
					idleTimes = 0;
				}
			}
		}

		/// <summary>
		/// Adds no fields of its own; Load and Save only defer to Pawn.
		/// </summary>
		public override void Load(BinaryReader reader, int version)
		{
			base.Load(reader, version);
		}

		public override void Save(BinaryWriter writer, int version)
		{
			base.Save(writer, version);
		}
	}
}
