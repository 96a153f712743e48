/*
 * Drives the angle joints of the targeted level joints by moving their target angle each frame at
 * the configured revolutions per minute. Initialize resets every target angle to 0. Update then
 * adds revolutionsPerMinute times factor times the elapsed seconds, handling both AngleJoint and
 * FixedAngleJoint and leaving other joint types alone.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Editor;
using TheEngine;

namespace TheEngine.Pawns.Worker
{
    class Motor : JointTargeting
    {
        // This number keeps the revolutionsPerMinute as simple as possible.
        // Changing the Angle is used because Joint.SetVelocity causes problems.
        const float factor = -0.10471976f;

        [PawnProperty(Description="Clockwise Revolutions Per Minute")]
        public float revolutionsPerMinute;

        public Motor(Engine engine) : base(engine)
        {

        }

        public override void Update(float seconds)
        {
            if (targetCache == null) return;
            foreach (LevelJoint joint in targetCache) {
                if (joint.angleJoint is AngleJoint)
                    ((AngleJoint)joint.angleJoint).TargetAngle += revolutionsPerMinute * factor * seconds;
                else if (joint.angleJoint is FixedAngleJoint)
                    ((FixedAngleJoint)joint.angleJoint).TargetAngle += revolutionsPerMinute * factor * seconds;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (targetCache == null) return;
            foreach (LevelJoint joint in targetCache) {
                if (joint.angleJoint is AngleJoint)
                    ((AngleJoint)joint.angleJoint).TargetAngle = 0f;
                else if (joint.angleJoint is FixedAngleJoint)
                    ((FixedAngleJoint)joint.angleJoint).TargetAngle = 0f;
            }
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            this.revolutionsPerMinute = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            writer.Write(this.revolutionsPerMinute);
        }
    }
}
