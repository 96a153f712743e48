// Stand-in for Farseer Physics 2 (geometry): a polygon on a body, its collision settings and its bounding box.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    [Flags]
    public enum CollisionCategory
    {
        /// <summary>
        /// Only these flags are declared. Farseer defines each of Cat1 through Cat31, so code
        /// naming the others will not compile against this stub.
        /// </summary>
        None = 0, Cat1 = 1, Cat31 = 1 << 30, All = int.MaxValue
    }

    public class Contact
    {
        public Vector2 Position;
        public Vector2 Normal;
        public float Separation;
    }

    public class ContactList : List<Contact> { }

    public struct AABB
    {
        public Vector2 Min, Max;

        public AABB(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public bool Intersects(AABB other)
        {
            return Min.X <= other.Max.X && other.Min.X <= Max.X && Min.Y <= other.Max.Y && other.Min.Y <= Max.Y;
        }
    }

    public class Vertices : List<Vector2>
    {
        public Vertices() { }
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices) { }

        public static Vertices CreateSimpleRectangle(float width, float height)
        {
            return new Vertices(new Vector2[] {
                new Vector2(-width / 2, height / 2), new Vector2(width / 2, height / 2),
                new Vector2(width / 2, -height / 2), new Vector2(-width / 2, -height / 2) });
        }

        // Positive for an outline that runs clockwise with y up.
        public float GetArea()
        {
            float sum = 0;
            for (int i = 0; i < Count; i++)
                sum += Calculator.Cross(this[i], this[(i + 1) % Count]);
            return -sum / 2;
        }

        public Vector2 GetCentroid()
        {
            Vector2 sum = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                sum += (a + b) * Calculator.Cross(a, b);
            }
            return sum / (-6 * GetArea());
        }
    }

    public class Geom : IDisposable
    {
        public CollisionEventHandler OnCollision;
        Vertices localVertices;

        internal Geom(Body body, Vertices localVertices)
        {
            Body = body;
            this.localVertices = localVertices;
            CollisionResponseEnabled = true;
            CollisionCategories = CollisionCategory.Cat1;
            CollidesWith = CollisionCategory.All;
        }

        public Body Body { get; private set; }
        public float FrictionCoefficient { get; set; }
        public bool CollisionResponseEnabled { get; set; }
        public CollisionCategory CollisionCategories { get; set; }
        public CollisionCategory CollidesWith { get; set; }
        public int CollisionGroup { get; set; }
        public bool IsSensor { get; set; }

        public Vertices WorldVertices
        {
            get
            {
                Vertices world = new Vertices();
                foreach (Vector2 v in localVertices)
                    world.Add(Body.GetWorldPosition(v));
                return world;
            }
        }

        public AABB AABB
        {
            get
            {
                Vertices world = WorldVertices;
                AABB box = new AABB(world[0], world[0]);
                foreach (Vector2 v in world)
                {
                    box.Min = new Vector2(Math.Min(box.Min.X, v.X), Math.Min(box.Min.Y, v.Y));
                    box.Max = new Vector2(Math.Max(box.Max.X, v.X), Math.Max(box.Max.Y, v.Y));
                }
                return box;
            }
        }

        public void TransformToLocalCoordinates(ref Vector2 worldVertex, ref Vector2 localVertex)
        {
            localVertex = Body.GetLocalPosition(worldVertex);
        }

        public Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return Body.GetWorldPosition(localPosition);
        }

        public void Dispose() { }
    }
}
