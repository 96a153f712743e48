/*
 * A trigger pawn that, when fired, asks the engine's camera director to move the camera to the
 * player's camera target or to this pawn's own position at the set zoom. The move is either an
 * instant cut or a tween lasting tweenTime. The pawn's own targets fire at once after a cut, or
 * from the director's completion callback after a tween. Load and Save keep the four settings in
 * one fixed order after the base data.
 */
using System.Linq;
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

namespace TheEngine.Pawns
{
    /// <summary>
    /// Controls the camera.
    /// Can take it back from the player or give it back or target any object
    /// It can cut instantly or drag over time.
    /// </summary>
    public class CameraControl : PawnTargeting
    {
        #region Properties

        [PawnProperty]
        public bool targetPlayer = false;

        [PawnProperty]
        public bool cut = false;

        [PawnProperty]
        public float zoom = 1.0f;

        [PawnProperty]
        public float tweenTime = 3.0f;

        #endregion

        #region Initialization

        public CameraControl(Engine engine)
            : base(engine)
        {
        }

        #endregion

        #region Frame updates

        public override void Trigger(object sender)
        {
            base.Trigger(sender);

            // While this pawn is still the last one to take camera control, a repeat trigger does
            // nothing, so the move does not restart and the targets do not fire again.
            if (this.Engine.cameraDirector.LastControlSender == this)
                return;

            if (targetPlayer)
            {
                // With no player, the cut goes to Vector2.Zero.
                if (cut)
                    this.Engine.cameraDirector.CutToPlayer(Engine.Player != null ? Engine.Player.CameraTarget : Vector2.Zero,
                        zoom, this);
                else
                    this.Engine.cameraDirector.TweenToPlayer(tweenTime, zoom, this, delegate()
                    {
                        TriggerTargets();
                    });
            }
            else
            {
                if (cut)
                    this.Engine.cameraDirector.CutToTarget(this.Position, zoom, this);
                else
                    this.Engine.cameraDirector.TweenToTarget(tweenTime, this.Position, zoom, this, delegate()
                    {
                        TriggerTargets();
                    });
            }
            // A cut finishes at once and has no callback, so its targets fire here instead.
            if (cut)
                TriggerTargets();
        }
        #endregion

        #region Loading / Saving
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            // The read order must match Save: targetPlayer, zoom, cut, then tweenTime. This
            // differs from the order the fields are declared.
            targetPlayer = reader.ReadBoolean();
            zoom = reader.ReadSingle();
            cut = reader.ReadBoolean();
            tweenTime = reader.ReadSingle();
        }


        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);

            writer.Write(targetPlayer);
            writer.Write(zoom);
            writer.Write(cut);
            writer.Write(tweenTime);
        }

        #endregion
    }
}
