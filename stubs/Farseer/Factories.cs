// Stand-in for Farseer Physics 2 (factories): each creates its object and adds it to the simulator.
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        public static readonly BodyFactory Instance = new BodyFactory();

        public Body CreateBody(PhysicsSimulator physics, float mass, float momentOfInertia)
        {
            Body body = new Body { Mass = mass, MomentOfInertia = momentOfInertia };
            physics.bodies.Add(body);
            return body;
        }

        public Body CreatePolygonBody(PhysicsSimulator physics, Vertices vertices, float mass)
        {
            Vector2 centroid = vertices.GetCentroid();
            float sum = 0;
            foreach (Vector2 v in vertices)
                sum += (v - centroid).LengthSquared();
            return CreateBody(physics, mass, mass * sum / vertices.Count);
        }

        public Body CreateEllipseBody(PhysicsSimulator physics, float xRadius, float yRadius, float mass)
        {
            return CreateBody(physics, mass, mass * (xRadius * xRadius + yRadius * yRadius) / 4);
        }
    }

    public class GeomFactory
    {
        public static readonly GeomFactory Instance = new GeomFactory();

        public Geom CreatePolygonGeom(PhysicsSimulator physics, Body body, Vertices vertices, float collisionGridSize)
        {
            return CreatePolygonGeom(physics, body, vertices, Vector2.Zero, 0, collisionGridSize);
        }

        // The vertices are kept relative to their centroid, plus the offset.
        public Geom CreatePolygonGeom(PhysicsSimulator physics, Body body, Vertices vertices, Vector2 offset,
            float rotationOffset, float collisionGridSize)
        {
            // collisionGridSize is ignored in this stub. Farseer uses it as the cell size of the
            // geom's distance grid for collision tests.
            Vector2 centroid = vertices.GetCentroid();
            Matrix rotation = Matrix.CreateRotationZ(rotationOffset);
            Vertices local = new Vertices();
            foreach (Vector2 v in vertices)
                local.Add(Vector2.Transform(v - centroid, rotation) + offset);
            Geom geom = new Geom(body, local);
            physics.geoms.Add(geom);
            return geom;
        }

        // One geom for the whole outline: the stand-in does not split it into convex parts.
        public List<Geom> CreateSATPolygonGeom(PhysicsSimulator physics, Body body, Vertices vertices, int maxPolygons)
        {
            return new List<Geom> { CreatePolygonGeom(physics, body, vertices, 0) };
        }
    }

    public class JointFactory
    {
        public static readonly JointFactory Instance = new JointFactory();

        T Add<T>(PhysicsSimulator physics, T joint) where T : Joint
        {
            physics.joints.Add(joint);
            return joint;
        }

        public FixedRevoluteJoint CreateFixedRevoluteJoint(PhysicsSimulator physics, Body body, Vector2 anchor)
        {
            FixedRevoluteJoint joint = Add(physics, new FixedRevoluteJoint { Body = body });
            joint.SetAnchor(anchor);
            return joint;
        }

        public RevoluteJoint CreateRevoluteJoint(PhysicsSimulator physics, Body body1, Body body2, Vector2 anchor)
        {
            return Add(physics, new RevoluteJoint { Body1 = body1, Body2 = body2, Anchor = anchor });
        }

        public PinJoint CreatePinJoint(PhysicsSimulator physics, Body body1, Vector2 anchor1, Body body2, Vector2 anchor2)
        {
            return Add(physics, new PinJoint { Body1 = body1, Anchor1 = anchor1, Body2 = body2, Anchor2 = anchor2 });
        }

        public SliderJoint CreateSliderJoint(PhysicsSimulator physics, Body body1, Vector2 anchor1, Body body2,
            Vector2 anchor2, float min, float max)
        {
            return Add(physics, new SliderJoint { Body1 = body1, Anchor1 = anchor1, Body2 = body2, Anchor2 = anchor2, Min = min, Max = max });
        }

        public FixedAngleJoint CreateFixedAngleJoint(PhysicsSimulator physics, Body body)
        {
            return Add(physics, new FixedAngleJoint { Body = body });
        }

        public AngleJoint CreateAngleJoint(PhysicsSimulator physics, Body body1, Body body2)
        {
            return Add(physics, new AngleJoint { Body1 = body1, Body2 = body2 });
        }

        public FixedAngleLimitJoint CreateFixedAngleLimitJoint(PhysicsSimulator physics, Body body, float lowerLimit,
            float upperLimit)
        {
            return Add(physics, new FixedAngleLimitJoint { Body = body, LowerLimit = lowerLimit, UpperLimit = upperLimit });
        }

        public AngleLimitJoint CreateAngleLimitJoint(PhysicsSimulator physics, Body body1, Body body2, float lowerLimit,
            float upperLimit)
        {
            return Add(physics, new AngleLimitJoint { Body1 = body1, Body2 = body2, LowerLimit = lowerLimit, UpperLimit = upperLimit });
        }
    }

    public class SpringFactory
    {
        public static readonly SpringFactory Instance = new SpringFactory();

        T Add<T>(PhysicsSimulator physics, T spring, float springConstant, float dampingConstant) where T : Spring
        {
            spring.SpringConstant = springConstant;
            spring.DampingConstant = dampingConstant;
            physics.springs.Add(spring);
            return spring;
        }

        public FixedLinearSpring CreateFixedLinearSpring(PhysicsSimulator physics, Body body, Vector2 bodyAttachPoint,
            Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            return Add(physics, new FixedLinearSpring { Body = body, BodyAttachPoint = bodyAttachPoint, WorldAttachPoint = worldAttachPoint },
                springConstant, dampingConstant);
        }

        public LinearSpring CreateLinearSpring(PhysicsSimulator physics, Body body1, Vector2 attachPoint1, Body body2,
            Vector2 attachPoint2, float springConstant, float dampingConstant)
        {
            return Add(physics, new LinearSpring { Body1 = body1, AttachPoint1 = attachPoint1, Body2 = body2, AttachPoint2 = attachPoint2 },
                springConstant, dampingConstant);
        }

        public FixedAngleSpring CreateFixedAngleSpring(PhysicsSimulator physics, Body body, float springConstant,
            float dampingConstant)
        {
            return Add(physics, new FixedAngleSpring { Body = body }, springConstant, dampingConstant);
        }

        public AngleSpring CreateAngleSpring(PhysicsSimulator physics, Body body1, Body body2, float springConstant,
            float dampingConstant)
        {
            return Add(physics, new AngleSpring { Body1 = body1, Body2 = body2 }, springConstant, dampingConstant);
        }
    }
}
