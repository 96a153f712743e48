// Stand-in for Farseer Physics 2 (bodies): position, rotation and their velocities, moved by gravity,
// applied forces and velocity.
using System;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body : IDisposable
    {
        public Vector2 Position;
        public Vector2 LinearVelocity;
        Vector2 force;
        float torque;

        public Body()
        {
            Enabled = true;
        }

        public float Rotation { get; set; }
        public float AngularVelocity { get; set; }
        public float Mass { get; set; }
        public float MomentOfInertia { get; set; }
        public bool IsStatic { get; set; }
        public bool IsAutoIdle { get; set; }
        public bool Enabled { get; set; }
        public bool IgnoreGravity { get; set; }
        public float MinimumVelocity { get; set; }
        public float IdleTime { get; set; }
        /// <summary>
        /// Both drag coefficients are only stored and Integrate never reads them, so bodies keep
        /// their speed. Farseer slows bodies by their drag each step.
        /// </summary>
        public float LinearDragCoefficient { get; set; }
        public float RotationalDragCoefficient { get; set; }
        public object Tag { get; set; }

        public bool Moves
        {
            get { return LinearVelocity.Length() > MinimumVelocity; }
        }

        public Matrix GetBodyMatrix()
        {
            return Matrix.CreateRotationZ(Rotation) * Matrix.CreateTranslation(Position.X, Position.Y, 0);
        }

        public Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return Vector2.Transform(localPosition, GetBodyMatrix());
        }

        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return Vector2.Transform(worldPosition - Position, Matrix.CreateRotationZ(-Rotation));
        }

        public void GetVelocityAtWorldPoint(ref Vector2 worldPoint, out Vector2 velocity)
        {
            Vector2 r = worldPoint - Position;
            velocity = LinearVelocity + new Vector2(-AngularVelocity * r.Y, AngularVelocity * r.X);
        }

        public void ApplyForceAtWorldPoint(Vector2 amount, Vector2 point)
        {
            force += amount;
            torque += Calculator.Cross(point - Position, amount);
        }

        public void ApplyForceAtLocalPoint(Vector2 amount, Vector2 point)
        {
            ApplyForceAtWorldPoint(amount, GetWorldPosition(point));
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
            force = Vector2.Zero;
            torque = 0;
        }

        internal void Integrate(Vector2 gravity, float dt)
        {
            Vector2 acceleration = IgnoreGravity ? Vector2.Zero : gravity;
            if (Mass > 0)
                acceleration += force / Mass;
            LinearVelocity += acceleration * dt;
            Position += LinearVelocity * dt;
            if (MomentOfInertia > 0 && !float.IsInfinity(MomentOfInertia))
                AngularVelocity += torque / MomentOfInertia * dt;
            Rotation += AngularVelocity * dt;
            force = Vector2.Zero;
            torque = 0;
        }

        public void Dispose() { }
    }
}
