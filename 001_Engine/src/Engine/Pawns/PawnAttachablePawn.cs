/*
 * Gives pawns a pose that follows the physics body of a level geometry piece. While parentGeometry
 * and its body are both set, position, rotation and the world matrix come from the body; otherwise
 * the pawn's initial values or the base matrix are used unchanged.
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
    public abstract class AttachablePawn : Pawn
    {
        /// <summary>
        /// When this is set and its body exists, initialPosition and initialRotation act as offsets
        /// relative to the geometry's body rather than as world values.
        /// </summary>
        public LevelGeometry parentGeometry;

        #region Initialisation

        public AttachablePawn(Engine engine) : base(engine)
        {
        }

        #endregion

        public override Vector2 Position
        {
            get
            {
                if (parentGeometry == null || parentGeometry.body == null)
                    return initialPosition;
                // offsetVector is added to the local position before the body converts it to world
                // space.
                return parentGeometry.body.GetWorldPosition(initialPosition + parentGeometry.offsetVector);
            }
        }

        public override float Rotation
        {
            get
            {
                if (parentGeometry == null || parentGeometry.body == null)
                    return initialRotation;
                return initialRotation + parentGeometry.body.Rotation;
            }
        }

        public override Matrix WorldMatrix
        {
            get
            {
                if (parentGeometry == null || parentGeometry.body == null)
                    return base.WorldMatrix;
                // Multiplies the pawn's own matrix by the body's matrix, so the pawn is placed in
                // body space first and then carried along by the body.
                return base.WorldMatrix * parentGeometry.body.GetBodyMatrix();
            }
        }
    }
}
