/*
 * Moves the player to this pawn's position behind a fade to black. Trigger starts the fade and
 * sets fadingOut. A later Update waits until the screen is fully black, or until fading is not
 * allowed. It then stops the player, moves them here, cuts the camera to them, fires this pawn's
 * targets and fades back in.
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

namespace TheEngine.Pawns
{
    public class TeleportPlayer : PawnTargeting
    {

        public TeleportPlayer(Engine engine)
            : base(engine)
        {
        }

        /// <summary>
        /// Set by Trigger and cleared in Update once the teleport has run.
        /// </summary>
        bool fadingOut = false;

        public override void Update(float seconds)
        {
            base.Update(seconds);
            
            // Waits for full black when fading is allowed, so the move happens behind a black
            // screen. It runs straight away when fading to black is disabled.
            if (fadingOut && (Engine.fullBlack || !Engine.AllowFadeToBlack))
            {
                // Teleport and long fade in
                if (Engine.Player != null)
                {
                    Engine.Player.Velocity = Vector2.Zero;
                    Engine.Player.Position = Position;
                    Engine.cameraDirector.CutToPlayer(Engine.Player.CameraTarget, 1.0f, this);
                }

                TriggerTargets();

                // Cleared so that the teleport runs once per trigger rather than on every frame
                // while the screen stays black.
                fadingOut = false;
                Engine.FadeIn();
            }
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);

            // Need to fade to black
            Engine.FadeToBlack();

            // We'll teleport on fade end
            fadingOut = true;
        }
    }
}
