/*
 * Moves every joint with a given name along a named path at a speed, starting at level start or on
 * trigger. Link gathers the joints and snaps each onto the path, Update advances them each frame
 * and fires targets at path ends, and Load and Save persist the settings in a fixed order.
 */
using System.Collections.Generic;
using System.IO;

using FarseerGames.FarseerPhysics;

using Microsoft.Xna.Framework;

namespace TheEngine.Pawns.Worker
{
	public class PathMoveJoint : PawnTargeting
	{
		[PawnProperty( Description = "Speed to move along path in units per second." )]
		public float speed;
		[PawnProperty( Description = "If false, trigger to start moving." )]
		public bool startAtLevelStart = true;
		[PawnProperty( Description = "Disable the joint once it reaches the end of a non-closed path." )]
		public bool detachAtEnd;

		[PawnProperty]
		public string jointName;
		[PawnProperty]
		public string pathName;
		
		// Data
		private List<LevelJoint> joints = new List<LevelJoint>();
		private LevelPath path;
		float[] positionsOnPath;
		bool[] moveOnPath;
		public float actualSpeed;

		public PathMoveJoint( Engine engine )
			: base( engine )
		{ }

		bool PathValid
		{
			get { return path != null && path.Count > 0; }
		}

		public override void Link( Level level )
		{
			base.Link( level );

			// Cleared first so that linking again does not add the same joints twice.
			joints.Clear();
			List<LevelJoint> namedJoints = level.GetNamedJoints( this.jointName );
			foreach ( LevelJoint j in namedJoints )
				if ( j.HasWorldAttachPosition )
					joints.Add( j );

			path = level.GetNamedPath( pathName );

			// The arrays are sized even when the path is invalid, so Update can index them once a
			// valid path exists; their entries then stay false and zero.
			positionsOnPath = new float[joints.Count];
			moveOnPath = new bool[joints.Count];
			if ( PathValid )
				for ( int i = 0; i < joints.Count; i++ )
				{
					// Positions are fractions of the path, with 0 and 1 as its ends, as the end
					// check in Update shows.
					positionsOnPath[i] = path.SnapToPath( joints[i].WorldAttachPosition );
					moveOnPath[i] = true;
				}
		}

		public override void Initialize()
		{
			base.Initialize();
			// The joint stays still until LevelStart or Trigger sets a speed.
			actualSpeed = 0;
		}

		public override void LevelStart()
		{
			base.LevelStart();
			if ( startAtLevelStart )
				actualSpeed = speed;
		}

		public override void Update( float seconds )
		{
			base.Update( seconds );

			// Low level move-joint code.
			if ( PathValid )
			{
				for ( int i = 0; i < joints.Count; i++ )
				{
					if ( moveOnPath[i] )
					{
						// Speed in units per second becomes a fraction of the path per second:
						// speed 5 on a path 50 long gives 0.1 per second. A negative speed runs
						// backwards and ends below 0.
						positionsOnPath[i] += actualSpeed / path.pathLength * seconds;
						// The value is kept before PositionFor, which takes the position by ref,
						// so the end check below sees the unadjusted value.
						float pos = positionsOnPath[i];
                        Vector2 target = path.PositionFor( ref positionsOnPath[i] );
						joints[i].WorldAttachPosition = target;

						if ( pos < 0.0f || pos > 1.0f )
						{
							// This fires once for each joint that passes an end; on a closed path
							// it fires again on every lap.
							TriggerTargets();
							if ( !path.closed )
							{
								moveOnPath[i] = false;
								if ( detachAtEnd )
									joints[i].SetEnabled( false );
							}
						}
					}
				}
			}
		}

		public override void Trigger( object sender )
		{
			base.Trigger( sender );
			actualSpeed = speed;
		}

		public override void Load( BinaryReader reader, int version )
		{
			base.Load( reader, version );
			jointName = BinaryHelper.ReadString( reader );
			pathName = BinaryHelper.ReadString( reader );
			startAtLevelStart = reader.ReadBoolean();
			detachAtEnd = reader.ReadBoolean();
			speed = reader.ReadSingle();
		}

		public override void Save( BinaryWriter writer, int version )
		{
			base.Save( writer, version );
			BinaryHelper.Write( writer, jointName );
			BinaryHelper.Write( writer, pathName );
			writer.Write( startAtLevelStart );
			writer.Write( detachAtEnd );
			writer.Write( speed );
		}
	}
}
