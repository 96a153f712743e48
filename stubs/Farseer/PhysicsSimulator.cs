// Stand-in for Farseer Physics 2 (simulator): moves enabled, non-static bodies and reports the geoms whose
// world bounding boxes overlap, with an empty contact list. No collision response; joints are not solved.
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        internal List<Body> bodies = new List<Body>();
        internal List<Geom> geoms = new List<Geom>();
        internal List<Joint> joints = new List<Joint>();
        internal List<Spring> springs = new List<Spring>();

        public PhysicsSimulator(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public Vector2 Gravity { get; set; }

        /// <summary>
        /// Each Remove takes the item out of its list at once; Farseer instead queues it and drops
        /// it during the next Update.
        /// </summary>
        public void Remove(Body body) { bodies.Remove(body); }
        public void Remove(Geom geom) { geoms.Remove(geom); }
        public void Remove(Joint joint) { joints.Remove(joint); }
        public void Remove(Spring spring) { springs.Remove(spring); }

        public void Update(float dt)
        {
            foreach (Body body in bodies)
                if (body.Enabled && !body.IsStatic)
                    body.Integrate(Gravity, dt);

            Geom[] all = geoms.ToArray();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if (Collide(all[i], all[j]))
                    {
                        // The bool a handler returns is ignored here; in Farseer, returning false
                        // cancels the response to that collision.
                        if (all[i].OnCollision != null)
                            all[i].OnCollision(all[i], all[j], new ContactList());
                        if (all[j].OnCollision != null)
                            all[j].OnCollision(all[j], all[i], new ContactList());
                    }
        }

        static bool Collide(Geom a, Geom b)
        {
            if (a.Body == b.Body || !a.Body.Enabled || !b.Body.Enabled || (a.Body.IsStatic && b.Body.IsStatic))
                return false;
            if (a.CollisionGroup != 0 && a.CollisionGroup == b.CollisionGroup)
                return false;
            if ((a.CollisionCategories & b.CollidesWith) == CollisionCategory.None &&
                (b.CollisionCategories & a.CollidesWith) == CollisionCategory.None)
                return false;
            return a.AABB.Intersects(b.AABB);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Interfaces
{
    public delegate bool CollisionEventHandler(Collisions.Geom geometry1, Collisions.Geom geometry2,
        Collisions.ContactList contactList);
}

namespace FarseerGames.FarseerPhysics.Mathematics
{
    public static class Calculator
    {
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }
}
