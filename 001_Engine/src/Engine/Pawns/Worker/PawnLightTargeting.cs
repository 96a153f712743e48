/*
 * Base for targeting pawns that act on level lights. At link time it resolves the target name to a
 * list of LevelLight objects and caches that list for subclasses.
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

namespace TheEngine.Pawns.Worker
{
    public abstract class LightTargeting : Targeting
    {
        protected List<LevelLight> targetCache;

        public LightTargeting(Engine engine) : base(engine) { }

        /// <summary>
        /// Each link replaces the cache with whatever GetNamedLights returns for target.
        /// </summary>
        public override void Link(Level level)
        {
            targetCache = level.GetNamedLights(target);
        }
    }
}
