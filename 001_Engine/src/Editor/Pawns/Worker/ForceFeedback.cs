using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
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
    public class ForceFeedback : Pawn
    {
        [PawnProperty]
        public float leftMotor = 1f;
        [PawnProperty]
        public float rightMotor = 1f;
        [PawnProperty]
        public float duration = 1f;
        float time;

        static ForceFeedback inControl;

        public ForceFeedback(Engine engine)
            : base(engine)
        {
        } 

        void SetVibration(float left, float right)
        {
            if (Engine.inputMethodSelected && !Engine.keyboard)
            {
#if !FNA
                GamePad.SetVibration(Engine.controller, left, right);
#endif
            }
        }

        public override void Update(float seconds)
        {
            base.Update(seconds);
            if (inControl == this)
            {
                time += seconds;
                if (time > this.duration)
                {
                    SetVibration(0, 0);
                    inControl = null;
                }
            }
        }

        public override void LevelStop()
        {
            base.LevelStop();
            SetVibration(0, 0);
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);
            inControl = this;
            this.time = 0;
            this.SetVibration(leftMotor, rightMotor);
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            leftMotor = reader.ReadSingle();
            rightMotor = reader.ReadSingle();
            duration = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            writer.Write(leftMotor);
            writer.Write(rightMotor);
            writer.Write(duration);
        }
    }
}
