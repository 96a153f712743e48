/*
 * Describes one polygon of a level: it is read and written in a versioned binary format, turned
 * into a Farseer body and geoms by SetupPhysics and removed by ClearPhysics. Link must run after
 * loading, turning the target and senseByName strings into pawn and geometry lists through Level.
 * Solid geoms report impacts to the engine for hit sounds, while sensor geoms call Trigger on the
 * target pawns, rate-limited by retriggerTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using System;
using System.Collections.Generic;
using System.IO;

using TheEngine.Pawns;

namespace TheEngine
{
	public class LevelGeometry
	{
		private Engine engine;

		public Vertices outline;
		public string name;
		public string target;
		private List<Pawn> targetPawns;
		public string senseByName;
		private List<Pawn> sensePawns;
		private List<LevelGeometry> senseGeometries;
		public double lastTriggerTime;

		public double retriggerTime = 0.5;
		public Matrix offset = Matrix.Identity;
		public Vector2 offsetVector = Vector2.Zero;
		public float density = 4e-4f;
		public Body body;
		public List<Geom> geoms;
		public bool startAwake = true;
		public bool walkable = true;
		public float friction = 0.5f;
		public bool startDynamic;
		public int collisionGroup;
		public bool isSensor;
		public float linearDragCoefficient = 0.001f;
		public float rotationalDragCoefficient = 0.001f;
		public bool autoIdle = true;
		public bool generateGeometry = true;

		public LevelGeometry(Engine engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// Collision callback for solid geoms. It always returns true so the contact is kept, and
		/// it reports sounds only when this body is dynamic and the other is a non-sensor
		/// LevelGeometry.
		/// </summary>
		private bool SoundHandler(Geom me, Geom hit, ContactList contacts)
		{
			if (me.Body.IsStatic)
				return true;
			// test for sensor/geometry/both
			if (hit.IsSensor)
				return true;
			if (!(hit.Body.Tag is LevelGeometry))
				return true;

			// Uses the larger of the two masses, but a static body's mass is ignored.
			float m = me.Body.Mass;
			if (!hit.Body.IsStatic) {
				m = Math.Max(m, hit.Body.Mass);
			}
			foreach (Contact x in contacts) {
				Vector2 p = x.Position;
				Vector2 meVel;
				me.Body.GetVelocityAtWorldPoint(ref p, out meVel);
				Vector2 hitVel = Vector2.Zero;
				if (!hit.Body.IsStatic) {
					hit.Body.GetVelocityAtWorldPoint(ref p, out hitVel);
				}
				// Relative velocity at the contact point; a static hit body adds zero. One sound
				// is reported per contact point.
				Vector2 v = meVel - hitVel;
				engine.GeometryHitSound(ref p, v.Length(), m);
			}
			return true;
		}

		/// <summary>
		/// Names that match nothing depend on what Level returns; Trigger and TriggerHandler
		/// tolerate null lists.
		/// </summary>
		public void Link(Level level)
		{
			targetPawns = level.GetNamedPawns(target);
			sensePawns = level.GetNamedPawns(senseByName);
			senseGeometries = level.GetNamedGeometries(senseByName);
			// With retriggerTime 0.5, a contact at any time later than zero passes the retrigger
			// check in TriggerHandler.
			lastTriggerTime = -retriggerTime;
		}

		private void Trigger()
		{
			if (targetPawns != null) {
				foreach (Pawn p in targetPawns)
					p.Trigger(this);
			}
		}
		
		/// <summary>
		/// Sensor callback. Contacts with collision response disabled are ignored. Without
		/// senseByName only the Player triggers; otherwise the hit pawn or geometry must be in the
		/// linked lists.
		/// </summary>
		private bool TriggerHandler(Geom me, Geom hit, ContactList contacts)
		{
			if (!hit.CollisionResponseEnabled)
				return true;
			bool trigger = false;
			if (senseByName == null) {
				// by default, only player can trigger
				if (hit.Body.Tag is Player) {
					trigger = true;
				}
			} else {
				if (sensePawns != null && hit.Body.Tag is Pawn && sensePawns.Contains(hit.Body.Tag as Pawn))
					trigger = true;
				if (senseGeometries != null && hit.Body.Tag is LevelGeometry && senseGeometries.Contains(hit.Body.Tag as LevelGeometry))
					trigger = true;
			}
			if (trigger) {
				double now = engine.TotalSeconds;
				if (now - lastTriggerTime > retriggerTime) {
					Trigger();
				}
				// Updated on every qualifying contact, even a suppressed one. With retriggerTime
				// 0.5 and contact each frame, Trigger fires once and then again only after contact
				// stops for more than 0.5 s.
				lastTriggerTime = now;
			}
			return true;
		}

		public float Mass
		{
			get {
				if (body == null)
					return 0;
				else return body.Mass;
			}
		}

		public int GeomCount {
			get {
				if (geoms == null)
					return 0;
				else
					return geoms.Count;
			}
		}

		/// <summary>
		/// Needs outline loaded first. With fewer than three points or a non-positive area no body
		/// is made, so Mass and Transformation fall back to 0 and Identity.
		/// </summary>
		public void SetupPhysics(PhysicsSimulator physics)
		{
			// can't build a body without outline vars
			if (outline.Count < 3)
				return;

			float a = outline.GetArea();
			if (a <= 0)
				return;

			Vector2 c = outline.GetCentroid();
			// The body sits at the centroid, so offset moves outline coordinates into body space;
			// a centroid of (10,20) gives a translation of (-10,-20).
			offset = Matrix.CreateTranslation(-c.X, -c.Y, 0);
			offsetVector = new Vector2(-c.X, -c.Y);
			// Mass is density times area, e.g. 4e-4 × 10000 = 4.
			body = BodyFactory.Instance.CreatePolygonBody(physics, outline, density * a);
			body.Position = c;
			// Sensors are always static, whatever startDynamic says.
			body.IsStatic = !startDynamic || isSensor;
			body.IsAutoIdle = autoIdle;
			body.MinimumVelocity = 20;
			body.Enabled = startAwake;
			// A body that does not start awake gets infinite idle time and is disabled.
			body.IdleTime = startAwake ? 0 : float.PositiveInfinity;
			body.Tag = this;
			body.LinearDragCoefficient = linearDragCoefficient;
			body.RotationalDragCoefficient = rotationalDragCoefficient;

			// Without generateGeometry the body exists but has no geoms, so GeomCount stays 0.
			if (!generateGeometry)
				return;

			geoms = GeomFactory.Instance.CreateSATPolygonGeom(physics, body, outline, 100);
			foreach (Geom g in geoms) {
				g.FrictionCoefficient = friction;
				g.CollisionGroup = collisionGroup;
				if (isSensor) {
					g.IsSensor = true;
					// A sensor without a target gets no handler and never triggers.
					if (target != null)
						g.OnCollision = TriggerHandler;
				} else {
					g.OnCollision = SoundHandler;
				}
				// Non-walkable and sensor geoms exclude category 31 from their collisions.
				if (!walkable || isSensor)
					g.CollidesWith = ~CollisionCategory.Cat31;
			}
		}

		/// <summary>
		/// Nulls each reference after removal, so a second call does nothing and SetupPhysics can
		/// rebuild.
		/// </summary>
		public void ClearPhysics(PhysicsSimulator physics)
		{
			if (body != null) {
				physics.Remove(body);
				body = null;
			}
			if (geoms != null) {
				foreach (Geom g in geoms) {
					physics.Remove(g);
				}
				geoms = null;
			}
		}

		public Matrix Transformation
		{
			get { if (body == null) return Matrix.Identity; else return offset * body.GetBodyMatrix(); }
		}

		/// <summary>
		/// Field order must match Save exactly; fields added in later versions keep their defaults
		/// when older data is read.
		/// </summary>
		public void Load(BinaryReader reader, int version)
		{
			outline = new Vertices();
			int n = reader.ReadInt32();
			for (int i = 0; i < n; i++) {
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				outline.Add(new Vector2(x, y));
			}
			startDynamic = reader.ReadBoolean();
			startAwake = reader.ReadBoolean();
			walkable = reader.ReadBoolean();
			collisionGroup = reader.ReadInt32();
			density = reader.ReadSingle();
			friction = reader.ReadSingle();
			// Version 14 data holds one extra int, which is read and discarded.
			if (version == 14) {
				reader.ReadInt32();
			}
			if (version >= 15) {
				isSensor = reader.ReadBoolean();
				name = BinaryHelper.ReadString(reader);
				target = BinaryHelper.ReadString(reader);
				retriggerTime = reader.ReadDouble();
			}
			if (version >= 20) {
				linearDragCoefficient = reader.ReadSingle();
				rotationalDragCoefficient = reader.ReadSingle();
				autoIdle = reader.ReadBoolean();
				generateGeometry = reader.ReadBoolean();
			}
			if (version >= 24) {
				senseByName = BinaryHelper.ReadString(reader);
			}
		}

		/// <summary>
		/// Writes the same layout Load reads for the given version, writing 0 for the extra
		/// version-14 int.
		/// </summary>
		public void Save(BinaryWriter writer, int version)
		{
			writer.Write(outline.Count);
			for (int i = 0; i < outline.Count; i++) {
				writer.Write(outline[i].X);
				writer.Write(outline[i].Y);
			}
			writer.Write(startDynamic);
			writer.Write(startAwake);
			writer.Write(walkable);
			writer.Write(collisionGroup);
			writer.Write(density);
			writer.Write(friction);
			if (version == 14) {
				writer.Write(0);
			}
			if (version >= 15) {
				writer.Write(isSensor);
				BinaryHelper.Write(writer, name);
				BinaryHelper.Write(writer, target);
				writer.Write(retriggerTime);
			}
			if (version >= 20) {
				writer.Write(linearDragCoefficient);
				writer.Write(rotationalDragCoefficient);
				writer.Write(autoIdle);
				writer.Write(generateGeometry);
			}
			if (version >= 24) {
				BinaryHelper.Write(writer, senseByName);
			}
		}

	}
}
