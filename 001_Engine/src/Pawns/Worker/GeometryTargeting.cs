/*
 * Provides worker pawns that act on level content found by a target name. The geometry-targeting
 * base looks up its named geometries in Link. One subclass sums the angular velocities of those
 * geometries' bodies on each Update and writes the scaled sum into every matching PathMoveJoint
 * pawn. The light fade pawn moves a 0-to-1 parameter forward over fadeTime once triggered and sets
 * each cached light's alpha from it. Link must run before Update, because Update reads the caches
 * that Link fills.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

namespace TheEngine.Pawns.Worker
{
	public abstract class GeometryTargeting : Targeting
	{
		protected List<LevelGeometry> targetCache;

		public GeometryTargeting( Engine engine )
			: base( engine )
		{ }

		public override void Link( Level level )
		{
			base.Link( level );
			// The lookup runs again on every Link, so the cache always belongs to the level that
			// was linked last.
			targetCache = level.GetNamedGeometries( this.target );
		}
	}

	internal class SetSpeedToAngularVelocity : GeometryTargeting
	{	
		[PawnProperty]
		public float multiplier;

		[PawnProperty]
		public string setSpeedOf;
		private List<PathMoveJoint> pathMoveJointsPawns = new List<PathMoveJoint>();

		public SetSpeedToAngularVelocity( Engine engine )
			: base( engine )
		{ }

		public override void Link( Level level )
		{
			base.Link( level );
			// The list is cleared before refilling so that linking again does not add the same
			// joints twice.
			pathMoveJointsPawns.Clear();

			var setSpeedPawns = level.GetNamedPawns( setSpeedOf );
			// A null result leaves the list empty, and Update then changes no speed.
			if ( setSpeedPawns != null )
				foreach ( var pawn in setSpeedPawns )
					if ( pawn is PathMoveJoint )
						pathMoveJointsPawns.Add( ( PathMoveJoint ) pawn );
		}

		public override void Update( float seconds )
		{
			base.Update( seconds );

			// Geometries without a body add nothing. For example, bodies spinning at 1.5 and -0.5
			// with multiplier 2 give every joint an actualSpeed of 2.
			float sum = 0;
			foreach ( var g in targetCache )
				if ( g.body != null )
					sum += g.body.AngularVelocity;
			foreach ( var p in pathMoveJointsPawns )
				p.actualSpeed = sum * multiplier;
		}

		public override void Load( BinaryReader reader, int version )
		{
			base.Load( reader, version );
			// Fields are read in the same order Save writes them: string first, then float.
			setSpeedOf = BinaryHelper.ReadString( reader );
			multiplier = reader.ReadSingle();
		}

		public override void Save( BinaryWriter writer, int version )
		{
			base.Save( writer, version );
			BinaryHelper.Write( writer, setSpeedOf );
			writer.Write( multiplier );
		}
	}

	public class LightFadeAlpha : LightTargeting
	{
		[PawnProperty]
		public float fadeTime;
		[PawnProperty]
		public float fromAlpha;
		[PawnProperty]
		public float toAlpha = 1;
		[PawnProperty( Description = "Use cubic interpolation, otherwise linear.")]
		public bool cubicInterpolate = true;
		
		private float t;
		private bool inProgress;

		public LightFadeAlpha( Engine engine )
			: base( engine )
		{ }

		public override void Update( float seconds )
		{
			if ( inProgress )
			{
				// t grows by the fraction of fadeTime that passed this frame. With fadeTime 2 and
				// 0.5 s frames it reaches 1 on the fourth update. It is then clamped, so the last
				// frame applies exactly toAlpha and the fade stops.
				t += seconds / fadeTime;
				if ( t > 1 )
				{
					t = 1;
					inProgress = false;
				}

				float alpha;
				// SmoothStep eases in and out, while Lerp changes at a constant rate. Both give
				// the midpoint at t = 0.5.
				if ( cubicInterpolate )
					alpha = MathHelper.SmoothStep( fromAlpha, toAlpha, t );
				else
					alpha = MathHelper.Lerp( fromAlpha, toAlpha, t );
				if ( targetCache != null )
					for ( int i = 0; i < targetCache.Count; i++ )
						targetCache[i].actualLight.colour = new Microsoft.Xna.Framework.Graphics.Color( targetCache[i].actualLight.colour, alpha );
			}
		}

		public override void Trigger( object sender )
		{
			base.Trigger( sender );
			// Triggering again during a fade restarts it from fromAlpha.
			inProgress = true;
			t = 0;
		}

		public override void Load( BinaryReader reader, int version )
		{
			base.Load( reader, version );
			fadeTime = reader.ReadSingle();
			fromAlpha = reader.ReadSingle();
			toAlpha = reader.ReadSingle();
			cubicInterpolate = reader.ReadBoolean();
		}

		public override void Save( BinaryWriter writer, int version )
		{
			base.Save( writer, version );
			writer.Write( fadeTime );
			writer.Write( fromAlpha );
			writer.Write( toAlpha );
			writer.Write( cubicInterpolate );
		}
	}

    public class ThirtyFramesPerSecond : Pawn
    {
        public ThirtyFramesPerSecond( Engine engine )
            : base( engine )
        { }
    }
}
