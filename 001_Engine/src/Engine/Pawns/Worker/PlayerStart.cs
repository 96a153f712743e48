/*
 * Pawn subclass that adds no behaviour; its constructor only passes the engine to Pawn, so all of
 * its behaviour comes from Pawn.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace TheEngine.Pawns.Worker
{
	public class PlayerStart : Pawn
	{
		public PlayerStart(Engine engine) : base(engine)
		{
		}
	}
}
