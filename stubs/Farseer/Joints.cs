// Stand-in for Farseer Physics 2 (joints and springs): they hold their bodies, anchors and settings and are
// not solved.
using System;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    // What joints and springs have in common.
    public abstract class Controller : IDisposable
    {
        protected Controller()
        {
            Enabled = true;
            Breakpoint = float.MaxValue;
        }

        public bool Enabled { get; set; }
        public float Breakpoint { get; set; }

        // Not solved, so never broken.
        public event EventHandler<EventArgs> Broke { add { } remove { } }

        /// <summary>
        /// Dispose has an empty body here, so a disposed joint or spring stays as it was; in
        /// Farseer, disposing marks it so the simulator drops it on its next update.
        /// </summary>
        public void Dispose() { }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint : Controller { }

    public class RevoluteJoint : Joint
    {
        public Body Body1, Body2;
        public Vector2 Anchor;
    }

    public class FixedRevoluteJoint : Joint
    {
        public Body Body;

        public Vector2 Anchor { get; private set; }

        public void SetAnchor(Vector2 anchor) { Anchor = anchor; }
    }

    public class PinJoint : Joint
    {
        public Body Body1, Body2;
        public Vector2 Anchor1, Anchor2;
    }

    public class SliderJoint : Joint
    {
        public Body Body1, Body2;
        public Vector2 Anchor1, Anchor2;
        public float Min, Max;
    }

    public class AngleJoint : Joint
    {
        public Body Body1, Body2;

        public float TargetAngle { get; set; }
    }

    public class FixedAngleJoint : Joint
    {
        public Body Body;

        public float TargetAngle { get; set; }
    }

    public class AngleLimitJoint : Joint
    {
        public Body Body1, Body2;
        public float LowerLimit, UpperLimit;
    }

    public class FixedAngleLimitJoint : Joint
    {
        public Body Body;
        public float LowerLimit, UpperLimit;
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Springs
{
    public abstract class Spring : Controller
    {
        public float SpringConstant { get; set; }
        public float DampingConstant { get; set; }
    }

    public class LinearSpring : Spring
    {
        public Body Body1, Body2;
        public Vector2 AttachPoint1, AttachPoint2;

        public float RestLength { get; set; }
    }

    public class FixedLinearSpring : Spring
    {
        public Body Body;
        public Vector2 BodyAttachPoint;

        public float RestLength { get; set; }
        public Vector2 WorldAttachPoint { get; set; }
    }

    public class AngleSpring : Spring
    {
        public Body Body1, Body2;

        public float TargetAngle { get; set; }
    }

    public class FixedAngleSpring : Spring
    {
        public Body Body;

        public float TargetAngle { get; set; }
    }
}
