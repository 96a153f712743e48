/*
 * For each cached target pawn, turns off wantUpdates when the one-shot action runs. A null target
 * cache leaves everything unchanged, and the action returns true in every case.
 */
using System;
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
    class DisablePawns : PawnTargetingOneShot
    {
        public DisablePawns(Engine engine) : base(engine)
        {
        }

        public override bool Action(float seconds)
        {
            if (this.targetCache != null) {
                for (int i = 0; i < this.targetCache.Count; i++) {
                    this.targetCache[i].wantUpdates = false;
                }
            }
            return true;
        }
    }
}
