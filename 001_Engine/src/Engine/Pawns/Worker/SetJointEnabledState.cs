/*
 * When triggered, enables or disables every joint in the inherited joint target cache according to
 * setEnabled. The flag is saved as a single Boolean after the base targeting data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using System.Xml.Serialization;
using System.IO;

namespace TheEngine.Pawns.Worker
{
    public class SetJointEnabledState : JointTargeting
    {
        /// <summary>
        /// Value passed to SetEnabled on every cached joint; false disables the joints.
        /// </summary>
        [PawnProperty]
        public bool setEnabled = false;

        public SetJointEnabledState(Engine engine)
            : base(engine)
        {
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);

            // The cache is filled by JointTargeting.Link; a null cache means nothing is changed.
            if (targetCache != null)
            {
                foreach (LevelJoint joint in targetCache)
                {
                    joint.SetEnabled(setEnabled);
                }
            }
        }

        #region Load/Save

        /// <summary>
        /// Must stay in the same order that Save writes: the base data first, then the flag.
        /// </summary>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            setEnabled = reader.ReadBoolean();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);

            writer.Write(setEnabled);
        }
        #endregion
    }
}
