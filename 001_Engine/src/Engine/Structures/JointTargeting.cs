/*
 * Base for targeting pawns that act on level joints. Link resolves the target name through the
 * level and caches the resulting list for subclasses such as SetJointEnabledState.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using System.Xml.Serialization;

namespace TheEngine.Pawns
{
    public abstract class JointTargeting : Targeting
    {
        protected List<LevelJoint> targetCache;

        public JointTargeting(Engine engine) : base(engine) { }

        /// <summary>
        /// Each link replaces the cache with whatever GetNamedJoints returns for target.
        /// </summary>
        public override void Link(Level level)
        {
            targetCache = level.GetNamedJoints(target);
        }
    }
}
