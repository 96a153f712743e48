/*
 * Describes a physics connection between one level geometry and either a second geometry or a
 * fixed world point, built from a linear mode and an angle mode. SetupPhysics turns these settings
 * into Farseer joints and springs; the stored attach points are world positions, converted to
 * body-local points where the factories need them. If any created piece breaks, the others are
 * disabled, and ClearPhysics removes and disposes everything built. Load and Save stream the
 * settings in one fixed order. The internal properties let code enable the pieces or move the
 * world-side anchor after setup.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using FarseerGames.FarseerPhysics;
using System.IO;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Factories;

namespace TheEngine
{
	public class LevelJoint
	{

        /// <summary>
        /// World-space positions of the two ends; with no second geometry, attachPoint1 is the
        /// fixed world point.
        /// </summary>
        public Vector2 attachPoint0 = Vector2.Zero, attachPoint1 = Vector2.Zero;

        /// <summary>
        /// A null attach1 means the joint is anchored to the world, which selects the Fixed factory
        /// variants throughout.
        /// </summary>
        public LevelGeometry attach0, attach1;

		/// <summary>
		/// When false, SetupPhysics creates nothing, so SetEnabled and WorldAttachPosition have no
		/// pieces to act on.
		/// </summary>
		public bool startEnabled = true;

		/// <summary>
		/// The numeric values are written to and read from files as Int32, so renumbering them
		/// changes how stored levels load.
		/// </summary>
		public enum LinearMode {
			None = 0, Axle = 1, Rod = 2, Slider = 3, Spring = 4, SpringWithLimit = 5
		};
		public enum AngleMode
		{
			None = 0, Link = 2, Limit = 3, Spring = 4, SpringWithLimit = 5
		};

		public LinearMode linearMode = LinearMode.Spring;
		public AngleMode angleMode = AngleMode.None;

		/// <summary>
		/// The min and max limits and springRestLength are multipliers of the initial distance
		/// between the attach points, not absolute lengths; the defaults of 1 keep that distance.
		/// </summary>
		public struct LinearJointData {
			public float breakpoint, maxLimit, minLimit;
			public float dampingConstant, springConstant, springRestLength;

			public static LinearJointData Default {
				get {
					return new LinearJointData () {
						breakpoint = float.MaxValue,
						maxLimit = 1f,
						minLimit = 1f,
						dampingConstant = 5f,
						springConstant = 10f,
						springRestLength = 1f};
				}
			}
		}

		/// <summary>
		/// Setup negates the limits and the target before passing them to the physics factories.
		/// </summary>
		public struct AngleJointData
		{
			public float breakpoint, lowerLimit, upperLimit;
			public float dampingConstant, springConstant, springTarget;

			public static AngleJointData Default
			{
				get
				{
					return new AngleJointData
					{
						breakpoint = float.MaxValue,
						lowerLimit = 0f,
						upperLimit = 0f,
						dampingConstant = 1000f,
						springConstant = 100000f,
						springTarget = 0f
					};
				}
			}
		}

		public LinearJointData linear = LinearJointData.Default;
		public AngleJointData angle = AngleJointData.Default;
		
		public Spring linearSpring;
		public Joint linearJoint;
		public Spring angleSpring;
		public Joint angleJoint;

		/// <summary>
		/// Static helper body at attachPoint1 that gives world-anchored rod and slider joints a
		/// second body to connect to.
		/// </summary>
		public Body fakeBody;

		public string name;

		/// <summary>
		/// Uses attachPoint0 as the pivot in both cases; attachPoint1 plays no part in an axle.
		/// </summary>
		private void SetupLinearAxle(PhysicsSimulator physics)
		{
			// axle
			if (attach1 == null)
			{
				linearJoint = JointFactory.Instance.CreateFixedRevoluteJoint(physics, attach0.body, attachPoint0);
			} else {
				linearJoint = JointFactory.Instance.CreateRevoluteJoint (
					physics, attach0.body, attach1.body, attachPoint0);
			}
			linearJoint.Breakpoint = linear.breakpoint;
		}

		private void SetupLinearRod(PhysicsSimulator physics)
		{
			if (attach1 == null)
			{
				fakeBody = BodyFactory.Instance.CreateBody(physics, 1f, 1f);
				fakeBody.Position = attachPoint1;
				fakeBody.IsStatic = true;

				linearJoint = JointFactory.Instance.CreatePinJoint(physics, 
				                                                   attach0.body, attach0.body.GetLocalPosition(attachPoint0), 
				                                                   fakeBody, Vector2.Zero);
			} else {
				linearJoint = JointFactory.Instance.CreatePinJoint(physics, 
				                                                   attach0.body, attach0.body.GetLocalPosition(attachPoint0), 
				                                                   attach1.body, attach1.body.GetLocalPosition(attachPoint1));
			}
			linearJoint.Breakpoint = linear.breakpoint;
		}

		private void SetupLinearSlider(PhysicsSimulator physics)
		{
			// Slider bounds scale with the starting distance: points 4 apart with minLimit 0.5 and
			// maxLimit 1.5 let the gap range from 2 to 6.
			float dist = Vector2.Distance (attachPoint0, attachPoint1);

			if (attach1 == null)
			{
				fakeBody = BodyFactory.Instance.CreateBody(physics, 1f, 1f);
				fakeBody.Position = attachPoint1;
				fakeBody.IsStatic = true;

				linearJoint = JointFactory.Instance.CreateSliderJoint(physics, 
				                                                      attach0.body, attach0.body.GetLocalPosition(attachPoint0), 
				                                                      fakeBody, Vector2.Zero,
				                                                      dist * linear.minLimit, 
				                                                      dist * linear.maxLimit);
			}
			else
			{
				linearJoint = JointFactory.Instance.CreateSliderJoint(physics, 
				                                                      attach0.body, attach0.body.GetLocalPosition(attachPoint0), 
				                                                      attach1.body, attach1.body.GetLocalPosition(attachPoint1),
				                                                      dist * linear.minLimit, 
				                                                      dist * linear.maxLimit);
			}
			linearJoint.Breakpoint = linear.breakpoint;
		}

		private void SetupLinearSpring (PhysicsSimulator physics)
		{
			// Rest length also scales: points 3 apart with springRestLength 1.5 give a rest length
			// of 4.5.
			float dist = Vector2.Distance (attachPoint0, attachPoint1);

			if (attach1 == null)
			{
				FixedLinearSpring spring = SpringFactory.Instance.CreateFixedLinearSpring (physics, attach0.body, attach0.body.GetLocalPosition(attachPoint0), attachPoint1, 10f, 5f);
				spring.RestLength = dist * linear.springRestLength;
				linearSpring = spring;
			}
			else
			{
				LinearSpring spring = SpringFactory.Instance.CreateLinearSpring (physics, attach0.body, attach0.body.GetLocalPosition (attachPoint0), attach1.body, attach1.body.GetLocalPosition(attachPoint1), 10f, 5f);
				spring.RestLength = dist * linear.springRestLength;
				linearSpring = spring;
			}
			// These overwrite the fixed 10 and 5 passed to the factory, so the stored constants
			// are the ones that apply.
			linearSpring.DampingConstant = linear.dampingConstant;
			linearSpring.SpringConstant = linear.springConstant;
			linearSpring.Breakpoint = linear.breakpoint;
		}

		private void SetupAngleLink(PhysicsSimulator physics)
		{
			if (attach1 == null)
			{
				angleJoint = JointFactory.Instance.CreateFixedAngleJoint(physics, attach0.body);
			}
			else
			{
				angleJoint = JointFactory.Instance.CreateAngleJoint(physics, attach0.body, attach1.body);
			}
			angleJoint.Breakpoint = angle.breakpoint;
		}

		private void SetupAngleLimit(PhysicsSimulator physics)
		{
			if (attach1 == null)
			{
				// Negation swaps the bounds: lowerLimit -0.5 and upperLimit 0.3 reach the factory
				// as -0.3 and 0.5.
				angleJoint = JointFactory.Instance.CreateFixedAngleLimitJoint(physics, attach0.body, -angle.upperLimit, -angle.lowerLimit);
			}
			else
			{
				angleJoint = JointFactory.Instance.CreateAngleLimitJoint(physics, attach0.body, attach1.body, -angle.upperLimit, -angle.lowerLimit);
			}
			angleJoint.Breakpoint = angle.breakpoint;
		}

		private void SetupAngleSpring(PhysicsSimulator physics)
		{
			if (attach1 == null)
			{
				FixedAngleSpring spring = SpringFactory.Instance.CreateFixedAngleSpring(physics, attach0.body, angle.springConstant, angle.dampingConstant);
				spring.TargetAngle = -angle.springTarget;
				angleSpring = spring;
			}
			else
			{
				AngleSpring spring = SpringFactory.Instance.CreateAngleSpring(physics, attach0.body, attach1.body, angle.springConstant, angle.dampingConstant);
				spring.TargetAngle = -angle.springTarget;
				angleSpring = spring;
			}
			angleSpring.Breakpoint = angle.breakpoint;
		}

		// event handler to destroy joints when one is broken
		private void BreakOthers(object sender, EventArgs e)
		{
			if (linearJoint != null && !object.ReferenceEquals (sender, linearJoint)) {
				linearJoint.Enabled = false;
			}
			if (linearSpring != null && !object.ReferenceEquals (sender, linearSpring)) {
				linearSpring.Enabled = false;
			}
			if (angleJoint != null && !object.ReferenceEquals (sender, angleJoint)) {
				angleJoint.Enabled = false;
			}
			if (angleSpring != null && !object.ReferenceEquals (sender, angleSpring)) {
				angleSpring.Enabled = false;
			}
		}

		public void SetupPhysics(PhysicsSimulator physics)
		{
			if (!startEnabled) {
				return;
			}

			// SpringWithLimit builds both a slider joint and a spring, filling linearJoint and
			// linearSpring together; None and any unlisted value build nothing.
			switch (linearMode) {
			case LinearMode.Axle:
				SetupLinearAxle (physics);
				break;
			case LinearMode.Rod:
				SetupLinearRod (physics);
				break;
			case LinearMode.Slider:
				SetupLinearSlider (physics);
				break;
			case LinearMode.Spring:
				SetupLinearSpring (physics);
				break;
			case LinearMode.SpringWithLimit:
				SetupLinearSlider (physics);
				SetupLinearSpring (physics);
				break;
			}

			switch (angleMode) {
			case AngleMode.Link:
				SetupAngleLink (physics);
				break;
			case AngleMode.Limit:
				SetupAngleLimit (physics);
				break;
			case AngleMode.Spring:
				SetupAngleSpring(physics);
				break;
			case AngleMode.SpringWithLimit:
				SetupAngleLimit (physics);
				SetupAngleSpring (physics);
				break;
			}

			// Handlers are attached only after both switches, so every piece built for either mode
			// is covered.
			if (linearJoint != null) {
				linearJoint.Broke += BreakOthers;
			}
			if (linearSpring != null) {
				linearSpring.Broke += BreakOthers;
			}
			if (angleJoint != null) {
				angleJoint.Broke += BreakOthers;
			}
			if (angleSpring != null) {
				angleSpring.Broke += BreakOthers;
			}
		}

		// clear all physics objects
		public void ClearPhysics(PhysicsSimulator physics)
		{
			// linear components
			if (linearSpring != null)
			{
				// Each piece is removed from the simulator before being disposed, and its
				// reference is nulled so later calls see nothing built; any combination of missing
				// pieces is skipped.
				physics.Remove(linearSpring);
				linearSpring.Dispose();
				linearSpring = null;
			}
			if (linearJoint != null)
			{
				physics.Remove(linearJoint);
				linearJoint.Dispose();
				linearJoint = null;
			}

			// angle components
			if (angleSpring != null)
			{
				physics.Remove(angleSpring);
				angleSpring.Dispose();
				angleSpring = null;
			}
			if (angleJoint != null)
			{
				physics.Remove(angleJoint);
				angleJoint.Dispose();
				angleJoint = null;
			}

			if (fakeBody != null) {
				physics.Remove (fakeBody);
				fakeBody.Dispose ();
				fakeBody = null;
			}
        }

        /// <summary>
        /// The read order must match Save field for field; the geometries list is what the two
        /// attach references are resolved against.
        /// </summary>
        public void Load(BinaryReader reader, int version, List<LevelGeometry> geometries)
        {
            attach0 = BinaryHelper.ReadListItemReference(reader, geometries);
            attach1 = BinaryHelper.ReadListItemReference(reader, geometries);
            BinaryHelper.Read(reader, out attachPoint0);
            BinaryHelper.Read(reader, out attachPoint1);
            startEnabled = reader.ReadBoolean();
            linearMode = (LinearMode) reader.ReadInt32();
            linear.breakpoint = reader.ReadSingle();
            linear.maxLimit = reader.ReadSingle();
            linear.minLimit = reader.ReadSingle();
            linear.dampingConstant = reader.ReadSingle();
            linear.springConstant = reader.ReadSingle();
            linear.springRestLength = reader.ReadSingle();
            angleMode = (AngleMode)reader.ReadInt32();
            angle.breakpoint = reader.ReadSingle();
            angle.lowerLimit = reader.ReadSingle();
            angle.upperLimit = reader.ReadSingle();
            angle.dampingConstant = reader.ReadSingle();
            angle.springConstant = reader.ReadSingle();
            angle.springTarget = reader.ReadSingle();
			// Older streams carry no name, so name keeps its current value for versions before 21.
			if (version >= 21) {
				name = BinaryHelper.ReadString (reader);
			}
        }

        public void Save(BinaryWriter writer, int version, List<LevelGeometry> geometries)
        {
            BinaryHelper.WriteListItemReference(writer, attach0, geometries);
            BinaryHelper.WriteListItemReference(writer, attach1, geometries);
            BinaryHelper.Write(writer, ref attachPoint0);
            BinaryHelper.Write(writer, ref attachPoint1);
            writer.Write(startEnabled);
            writer.Write((int)linearMode);
            writer.Write(linear.breakpoint);
            writer.Write(linear.maxLimit);
            writer.Write(linear.minLimit);
            writer.Write(linear.dampingConstant);
            writer.Write(linear.springConstant);
            writer.Write(linear.springRestLength);
            writer.Write((int)angleMode);
            writer.Write(angle.breakpoint);
            writer.Write(angle.lowerLimit);
            writer.Write(angle.upperLimit);
            writer.Write(angle.dampingConstant);
            writer.Write(angle.springConstant);
            writer.Write(angle.springTarget);
			if (version >= 21) {
				BinaryHelper.Write (writer, name);
			}
        }

		/// <summary>
		/// Only pieces that exist are toggled; before SetupPhysics, or after ClearPhysics, this
		/// does nothing.
		/// </summary>
		internal void SetEnabled(bool enabled)
		{
			if (linearJoint != null)
			{
				linearJoint.Enabled = enabled;
			}
			if (linearSpring != null)
			{
				linearSpring.Enabled = enabled;
			}
			if (angleJoint != null)
			{
				angleJoint.Enabled = enabled;
			}
			if (angleSpring != null)
			{
				angleSpring.Enabled = enabled;
			}
		}

		internal bool IsWorldAttached {
			get { return attach1 == null; }
		}

		/// <summary>
		/// False for angle-only joints and for linear modes with no fixed point, and also whenever
		/// the physics pieces have not been built.
		/// </summary>
		internal bool HasWorldAttachPosition {
			get { return IsWorldAttached && (
				(linearJoint is SliderJoint) ||
				(linearJoint is PinJoint) ||
				(linearJoint is FixedRevoluteJoint) ||
				(linearSpring is FixedLinearSpring)); }
		}

		internal Vector2 WorldAttachPosition {
			get {
				if (!IsWorldAttached) {
					return Vector2.Zero;
				}
				// For a world-anchored SpringWithLimit, linearJoint is the slider, so the helper
				// body's position is returned ahead of the spring's point.
				if (linearJoint is SliderJoint || linearJoint is PinJoint) {
					return fakeBody.Position;
				}
				if (linearJoint is FixedRevoluteJoint) {
					return ((FixedRevoluteJoint)linearJoint).Anchor;
				}
				if (linearSpring is FixedLinearSpring) {
					return ((FixedLinearSpring)linearSpring).WorldAttachPoint;
				}
				return Vector2.Zero;
			}
			// The spring check is separate rather than else-if, so a world-anchored
			// SpringWithLimit moves the helper body and the spring end together. The stored
			// attachPoint fields are not changed here.
			set {
				if (!IsWorldAttached) {
					return;
				}
				if (linearJoint is SliderJoint || linearJoint is PinJoint) {
					fakeBody.Position = value;
				} else if (linearJoint is FixedRevoluteJoint) {
					((FixedRevoluteJoint)linearJoint).SetAnchor(value);
				}
				if (linearSpring is FixedLinearSpring) {
					((FixedLinearSpring)linearSpring).WorldAttachPoint = value;
				}
			}
		}
    }
}
