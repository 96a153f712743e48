/*
 * Runs the player character's body in the Farseer physics engine and turns input into movement.
 * SetupPhysics creates a diamond-shaped collision geometry and a response-free square sensor at
 * the feet. Their callbacks record ground contacts and sensor hits during the physics step. Each
 * frame, UpdateBeforePhysics must run before the step and UpdateAfterPhysics after it. The first
 * decays the ground timer, handles jumping and horizontal control, pushes down on the surface
 * being stood on, and records where the feet sit on it. The second carries the player along with
 * moving ground, snaps the feet to the highest suitable edge, and tracks being stuck.
 */
using System;
using System.Collections.Generic;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TheEngine.Pawns;

namespace TheEngine
{
	public class PhysicsException : Exception
	{
		public PhysicsException( Exception cause ) : base( "Physics Error", cause )
		{ }
	}

	public class Player : IEyeTarget
	{
		#region Constants

		public const float width = 48f;
		public const float height = 128f;
		public const float mass = 1f;

		/// <summary>
		/// A contact counts as ground only if the hit geometry's CollidesWith includes this
		/// category.
		/// </summary>
		public const CollisionCategory GroundDetectorCollisionCategory = CollisionCategory.Cat31;

		private const float baseGroundVelocity = 280f;
		private const float groundAcceleration = 1300f;

		private const float baseAirVelocity = 250f;
		private const float airAcceleration = 800f;

		private const float baseJumpVelocity = 400f;
		private const float jumpDeceleration = 1000f;
		private const double jumpTimeout = 0.5; // not used.

		private const float groundMinAngle = 50f;
		private const float ceilingMaxAngle = 50f;

		private const float maxFeetDistance = 3f;
		private const float minSeparation = -2f;
		private const float biggestGroundForcePerFrame = -10000f;
		private const float groundForcePerFrameFactor = 0.75f;

		private const float jumpForceOnGround = -10000f;

		private const float gravityFactorBeforeDampen = 1.05f;

		private const float groundSensorWidth = 32f;
		private const float groundSensorHeight = 32f;
		/// <summary>
		/// Setting OnGround to true loads groundTime with this value, and each frame subtracts its
		/// seconds. At 60 updates per second, grounding therefore lasts through three frames
		/// without fresh contact and ends on the fourth.
		/// </summary>
		private const double groundTimeout = 0.058333333333333334;

		/// <summary>
		/// A surface is ground when its normal's Y exceeds cos 50° ≈ 0.643, meaning slopes up to
		/// 50° from horizontal. The ceiling limit is the same value negated, for surfaces facing
		/// downward.
		/// </summary>
		private readonly float groundMinNormalY = (float)Math.Cos( MathHelper.ToRadians( groundMinAngle ) );
		private readonly float ceilingMaxNormalY = -(float)Math.Cos( MathHelper.ToRadians( ceilingMaxAngle ) );

		/// <summary>
		/// A diamond 48 wide and 128 tall around the body centre, with Y pointing up. Its bottom
		/// vertex (0, -64) equals centerToBase, the feet point.
		/// </summary>
		public static readonly Vector2[] shape =
		{
			new Vector2( 0, 64 ),
			new Vector2( 24, 0 ),
			new Vector2( 0, -64 ),
			new Vector2( -24, 0 )
		};

		public static readonly int[] geometryIndexData =
		{
			0, 1, 3,
			3, 1, 2
		};

		#endregion

		#region Jump stuff

		private enum JumpState
		{
			NotJumping,
			Jumping,
			JumpDecelerate
		}

		#endregion

		#region Variables

		private Engine engine;
		private PlayerInput input;
		private Body body;
		private Geom geom;
		private Geom groundSensor;

		private bool groundEnabled = true;
		private bool groundWantForce = true;

		/// <summary>
		/// A negative value means not grounded.
		/// </summary>
		private double groundTime = -1;
		private Geom groundGeom;
		private Vector2 groundNormal = Vector2.UnitY;

		/// <summary>
		/// The feet are stored in the ground's local coordinates before physics runs. After the
		/// step, the world position of that local point shows how far the ground moved.
		/// </summary>
		private Geom groundStartGeom;
		private Vector2 groundStartPosition;
		private Vector2 feetStartPosition;

		private Vector2 groundMoveVelocity = Vector2.Zero;

		private List<Geom> groundSensorHits = new List<Geom>();
		/// <summary>
		/// Reset every frame. CollisionHandler keeps only contacts higher than this value.
		/// </summary>
		float highestGroundContactThisFrame = float.NegativeInfinity;

		private double notMovedTime = 0;

		private Vector2 centerToBase = new Vector2( 0f, -64f );
		private Vector2 lastPosition;
		
		private JumpState jumpState = JumpState.NotJumping;
		private float jumpStartVelocityY;

		private float yVelocityLastFrame;
		private float yVelocityThisFrame;
		private float groundForceBank;

		private Eyes eyes;
		private Vector2 centerToRightSide = new Vector2( 24f, 0f );
		private Vector2 startPosition = Vector2.Zero;

		private float moveTimer = 0;

		#endregion

		#region Constructor

		public Player( Engine engine, PlayerInput input )
		{
			this.engine = engine;
			this.input = input;

			this.eyes = new Eyes( this, new Vector2( 0, 22 ), 7.2f, 16f );
		}

		#endregion

		#region Properties

		public Matrix BodyMatrix
		{
			get { return body.GetBodyMatrix(); }
		}

		public Vector2 Position
		{
			get
			{
				if ( body != null )
					return body.Position;

				return Vector2.Zero;
			}
			set
			{
				if ( body != null )
					body.Position = value;
			}
		}

		public Vector2 FeetPosition
		{
			get { return body.Position + centerToBase; }
			// Moves the body so that its feet land on the given point.
			private set { body.Position = value - centerToBase; }
		}

		public Vector2 Velocity
		{
			get { return body.LinearVelocity; }
			set { body.LinearVelocity = value; }
		}

		/// <summary>
		/// A point for the camera to look at that is a little bit higher than Position.
		/// </summary>
		public Vector2 CameraTarget
		{
			get
			{
				return Position + new Vector2( 0, 64 );
			}
		}

		#endregion

		#region Physics

		public void SetupPhysics( PhysicsSimulator physics )
		{
			// An infinite moment of inertia keeps contacts from spinning the body, and
			// UpdateAfterPhysics also sets Rotation back to 0.
			body = BodyFactory.Instance.CreateEllipseBody( physics, width / 2, height / 2, mass );
			body.Position = startPosition;
			body.MomentOfInertia = float.PositiveInfinity;
			body.Tag = this;


			geom = GeomFactory.Instance.CreatePolygonGeom( physics, body, new Vertices( shape ), -1 );
			geom.FrictionCoefficient = 0.1f;
			geom.OnCollision += CollisionHandler;

			// The sensor is centred on the feet and has collision response disabled, so it only
			// reports overlaps through its handler.
			groundSensor = GeomFactory.Instance.CreatePolygonGeom( physics, body,
				Vertices.CreateSimpleRectangle( groundSensorWidth, groundSensorHeight ), centerToBase, 0f, -1 );
			groundSensor.CollisionResponseEnabled = false;
			groundSensor.CollisionCategories = GroundDetectorCollisionCategory;
			groundSensor.CollidesWith = CollisionCategory.None;
			groundSensor.OnCollision += GroundSensorCollisionHandler;
		}
		public void ClearPhysics( PhysicsSimulator physics )
		{
			// After this the body is null. Position then returns zero, but BodyMatrix,
			// FeetPosition and Velocity still need a body.
			physics.Remove( body );
			physics.Remove( geom );
			physics.Remove( groundSensor );
			body = null;
			geom = null;
			groundSensor = null;

		}

		bool OnGround
		{
			// Grounded only while the timer is positive and groundEnabled is true. Setting it to
			// false writes -1.
			get { return groundTime > 0 && groundEnabled; }
			set { groundTime = value ? groundTimeout : -1; }
		}


		/// <summary>
		/// Snap to the ground geometry based on position, returning the snapped position and surface normal via out
		/// parameters.
		/// </summary>
		private bool SnapToGround( Geom ground, float limitMin, float limitMax, Vector2 position, out Vector2 newPosition, out Vector2 newNormal )
		{
			// Start pessimistic
			newNormal = Vector2.UnitY;
			newPosition = position;
			bool foundNewNormal = false;

			// Collision space: Both position and set of vertices are in world coordinates.
			Vertices vertices = ground.WorldVertices;
			// Only edges with a.X < x < b.X are tested. This skips vertical edges and edges
			// running toward -X, and keeps ox strictly between 0 and 1, so the division never has
			// a zero divisor.
			for ( int idx = 0; idx < vertices.Count; idx++ )
			{
				// Take each consecutive pair of verts. (vertices[idx], vertices[idx+1]) is an edge detected as a possible
				// surface.
				Vector2 a = vertices[idx];
				Vector2 b = vertices[( idx + 1 ) % vertices.Count]; // wraps back to start at end of list.

				// If the x-coordinate of our position is in the x-bounds of this edge
				if ( a.X < position.X && position.X < b.X )
				{
					// Calculate a normal on this edge, storing it in n
					Vector2 surface = b - a; // aka tangent
					surface.Normalize();
					// This rotates the tangent 90° counter-clockwise, so an edge running toward +X
					// gives a normal with positive, upward Y.
					Vector2 n = new Vector2( -surface.Y, surface.X ); // surface normal

					// Calculate the y-position along the edge
					float ox = ( position.X - a.X ) / ( b.X - a.X ); // ox = one part of interpolation, from 0 to 1
					// For example, a = (0, 0), b = (10, 5) and x = 4 give ox = 0.4 and y = 2.
					float y = a.Y * ( 1f - ox ) + b.Y * ox; // y is the interpolated value

					float h = y - position.Y; // the height adjustment to push the player up
					// The edge height must lie between limitMin and limitMax relative to the feet
					// and be walkable. Among the edges accepted, the highest one wins.
					if ( h > limitMin && h < limitMax && n.Y > groundMinNormalY )
					{
						if ( !foundNewNormal || y > newPosition.Y )
						{
							newNormal = n;
							newPosition.Y = y;
							foundNewNormal = true;
						}
					}
				}
			}
			return foundNewNormal;
		}

		private bool GroundSensorCollisionHandler( Geom me, Geom hit, ContactList contacts )
		{
			// The list is cleared in UpdateBeforePhysics and read as snap candidates in
			// UpdateAfterPhysics.
			groundSensorHits.Add( hit );

			return true;
		}

		private bool CollisionHandler( Geom me, Geom hit, ContactList contacts )
		{
			// With ground handling off, every contact is kept as an ordinary collision.
			if ( !groundEnabled )
			{
				return true;
			}

			bool returnValue = false;
			// Check collisions for safety.
			foreach ( Contact contact in contacts )
			{
				Vector2 normal = contact.Normal;
				var worldPos = contact.Position;
				var pos = Vector2.Zero;
				geom.TransformToLocalCoordinates( ref worldPos, ref pos );
				// The normal is flipped to point from the contact back toward the body centre. A
				// floor under the feet at local (0, -64) then gets an upward normal.
				if ( Vector2.Dot( normal, pos ) > 0 )
					normal = -normal;

				// Ground requires an upward normal within 50°, separation above -2, a contact
				// within 3 units of the feet point, and a hit geometry that works with the sensor
				// category.
				bool isGround = normal.Y > groundMinNormalY
					&& contact.Separation > minSeparation
					&& Vector2.DistanceSquared( pos, centerToBase ) < maxFeetDistance * maxFeetDistance
					&& ( hit.CollidesWith & GroundDetectorCollisionCategory ) != 0;

				// Accepted ground contacts leave the return value false. The method returns false
				// only when every contact was ground, which drops the physics response and leaves
				// support to snapping and ignored gravity.
				if ( isGround && jumpState == JumpState.NotJumping )
				{
					// Pick the highest geometry for us to stand on.
					if ( contact.Position.Y > highestGroundContactThisFrame )
					{
						highestGroundContactThisFrame = contact.Position.Y;
						groundGeom = hit;
						groundNormal = normal;
						OnGround = true;
					}
				}
				else
				{
					returnValue = true;

					// Hitting a roof ends the jump state, which stops jump deceleration and turns
					// snapping back on.
					if ( normal.Y < ceilingMaxNormalY )
					{
						OnHitRoof();
					}
				}

			}

			return returnValue;
		}

		private bool Stuck
		{
			get
			{
				// notMovedTime > 0.20 is "hacky" -- Really we should find a high
				// velocity and a small movement over a long time.
				return !OnGround && jumpState == JumpState.NotJumping && notMovedTime > 0.20;
			}
		}

		private void UpdateStuckStatus( Vector2 position, double seconds )
		{
			// 1.0f may not the same as "1m per second", but it's close to a constraint solver error.
			if ( Vector2.Distance( this.lastPosition, position ) < (float)seconds )
			{
				notMovedTime += seconds;
			}
			else
			{
				notMovedTime = 0;
			}
			lastPosition = position;
		}


		private void OnHitRoof()
		{
			jumpState = JumpState.NotJumping;
		}

		private bool Jump( float seconds )
		{
			// Landing clears any jump state.
			if ( OnGround )
			{
				jumpState = JumpState.NotJumping;
			}

			// Releasing jump while rising starts deceleration. Y velocity then loses 1000·seconds
			// per frame, about 16.7 at 1/60 s, until it is clamped to jumpStartVelocityY.
			if ( jumpState == JumpState.Jumping && !input.Jump )
			{
				jumpState = JumpState.JumpDecelerate;
				engine.playerJumpSoundInstance.Stop();
			}

			if ( jumpState == JumpState.JumpDecelerate )
			{
				if ( Velocity.Y - jumpDeceleration * seconds > jumpStartVelocityY )
				{
					Velocity = new Vector2( Velocity.X, Velocity.Y - jumpDeceleration * seconds );
				}
				else if ( Velocity.Y > jumpStartVelocityY )
				{
					Velocity = new Vector2( Velocity.X, jumpStartVelocityY );
				}
				else
				{
					jumpState = JumpState.NotJumping;
				}
			}

			// Jumping from ground or when un-jumpable (stuck)
			bool onGroundBeforeJump = OnGround;
			if ( OnGround || Stuck )
			{
				if ( input.EatJumpStart() )
				{
					// Add constant velocity to sprite body. - Don't need to add velocity before since ignoreGravity is true.
					jumpStartVelocityY = groundMoveVelocity.Y;
					// The jump speed is added to the ground's movement, so a jump from a moving
					// platform keeps the platform's velocity.
					Velocity = new Vector2( Velocity.X, baseJumpVelocity ) + groundMoveVelocity;

				    if ( onGroundBeforeJump && groundWantForce )
				    {
				        groundGeom.Body.ApplyForceAtWorldPoint( new Vector2( 0, jumpForceOnGround ), FeetPosition );
					}
					// Clearing OnGround stops the ground timer from holding the player on the
					// ground after takeoff.
					OnGround = false;
					jumpState = JumpState.Jumping;
					engine.playerJumpSoundInstance.Stop();
					engine.SetSoundForCamera( engine.playerJumpSoundInstance, Position, 1f );
					engine.playerJumpSoundInstance.Play();
					return true;
				}
			}
			return false;
		}

		private void SetVelocityFromInput( float seconds )
		{
			float x = input.HorizontalControl;
			float targetVelocity = 0;
			float acceleration = 0;

			if ( OnGround )
			{
				float upFactor = Math.Abs( groundNormal.Y );
				// Going downhill, or x = 0, divides by cos(slope); going uphill multiplies by it.
				// On a 30° slope the target speed is about 323 downhill and 242 uphill. On flat
				// ground the factor is 1.
				if ( Math.Sign( x ) != -Math.Sign( groundNormal.X ) )
				{
					upFactor = 1f / upFactor;
				}

				targetVelocity = x * baseGroundVelocity * upFactor;
				acceleration = groundAcceleration;
			}
			else
			{
				targetVelocity = x * baseAirVelocity;
				acceleration = airAcceleration;
			}

			var vel = Velocity;
			// The speed moves toward the target by at most acceleration·seconds per frame without
			// passing it. On the ground at 1/60 s that is about 21.7 per frame, so going from 0 to
			// 280 takes 13 frames.
			if ( vel.X < targetVelocity )
			{
				// Move right
				vel.X = Math.Min( Velocity.X + acceleration * seconds, targetVelocity );
			}
			else
			{
				// Move left
				vel.X = Math.Max( Velocity.X - acceleration * seconds, targetVelocity );
			}
			Velocity = vel;
		}

		private bool DebugMovement()
		{
			bool debug = false;

			return debug;
		}

		public void UpdateBeforePhysics( double seconds )
		{
			input.Update( seconds, engine );

			#region Ground check

			// The timer decays before the physics step, and any ground contact during the step
			// loads it again.
			groundTime -= (float)seconds;
			highestGroundContactThisFrame = float.NegativeInfinity;

			groundSensorHits.Clear();

			#endregion

			#region Movement

			if ( !DebugMovement() )
			{
				Jump( (float)seconds );

				SetVelocityFromInput( (float)seconds );
			}

			#endregion

			#region Handling Ground Forces

				Vector2 feetPosition = FeetPosition;

				bool wasOnGround = OnGround;

				yVelocityLastFrame = yVelocityThisFrame;
				yVelocityThisFrame = body.LinearVelocity.Y;

				if ( wasOnGround )
				{
					Vector2 velocityOfGround;
					groundGeom.Body.GetVelocityAtWorldPoint( ref feetPosition, out velocityOfGround );
					yVelocityThisFrame += velocityOfGround.Y;
				}

				// OMGan! is approximating z acceleration as delta z last frame and delta z this frame.
				float zAcceleration = yVelocityThisFrame - yVelocityLastFrame; // m/s, m/s, m => m/s^2, aka "Oh Mah Gawd Acceleration"

				// The bank starts over when the player was in the air or has moved onto a
				// different geometry.
				if ( !wasOnGround || groundStartGeom != groundGeom )
				{
					groundForceBank = 0f;
				}
				if ( wasOnGround )
				{
					// Something has defeated gravity in the previous frame, so we must pull board back down.
					groundForceBank += -gravityFactorBeforeDampen * ( zAcceleration / (float)seconds - DepthPolicy.GravityConstant );

					float groundLimitedBank = Math.Max( groundForceBank, biggestGroundForcePerFrame * 0.05f / gravityFactorBeforeDampen );
					// The force is always zero or negative. A bank of -100 is applied in full. A
					// bank of -1000 applies 75%, which is -750, and the remaining -250 carries
					// over to the next frame.
					float groundForceThisFrame = Math.Max( Math.Min( groundLimitedBank, Math.Min( groundForceBank * groundForcePerFrameFactor, 0f ) ), biggestGroundForcePerFrame );

					groundForceBank -= groundForceThisFrame;

					Vector2 force = new Vector2( 0, groundForceThisFrame );
					if ( groundWantForce )
					{
						groundGeom.Body.ApplyForceAtWorldPoint( force, feetPosition );
					}
				}



				if ( OnGround )
				{
					body.IgnoreGravity = true;
					// While grounded, gravity and vertical velocity are removed. Vertical
					// placement then comes only from snapping and the moving-platform step.
					body.LinearVelocity.Y = 0f;
				}
				else
				{
					body.IgnoreGravity = false;
				}

				if ( OnGround )
				{
					// This records the feet relative to the ground, for the moving-platform step
					// in UpdateAfterPhysics.
					groundStartGeom = groundGeom;

					feetStartPosition = FeetPosition;
					groundStartGeom.TransformToLocalCoordinates( ref feetStartPosition, ref groundStartPosition );
				}
				else
				{
					groundStartGeom = null;
				}
			#endregion
		}

		public void UpdateAfterPhysics( double seconds )
		{
			body.Rotation = 0;

			UpdateEyes( seconds );

			#region Moving platform check

			if ( OnGround && groundGeom == groundStartGeom ) // same as before = moving platforms
			{
				// This is the displacement of the ground under the feet during the step. If a
				// platform moves (2, 0) in 1/60 s, groundMoveVelocity becomes (120, 0), which Jump
				// adds on takeoff.
				Vector2 newPosition = groundStartGeom.GetWorldPosition( groundStartPosition ) - feetStartPosition;
				groundMoveVelocity = newPosition / (float)seconds;
				body.Position += newPosition;
			}

			#endregion

			#region Ground snap

			// There is no snapping while rising, so a jump is not pulled back onto the surface it
			// left.
			if ( jumpState != JumpState.Jumping && groundEnabled )
			{
				float heightTolerance = 0.1f;	// In meters.
				if ( OnGround )
				{
					// On the ground the tolerance grows with horizontal speed, so fast movement
					// down a slope still finds the surface. At vx = 280, 1/60 s and a flat normal
					// it is 5.6.
					heightTolerance = Math.Max( Math.Abs( Velocity.X * 1.2f * (float)seconds / groundNormal.Y ), heightTolerance );
				}

				bool changesMade = false;
				Vector2 result = new Vector2( float.NegativeInfinity );
				Vector2 normal = Vector2.UnitY;
				Geom geom = null;
				// The current ground stays a candidate even when the sensor did not report it.
				if ( groundGeom != null && !groundSensorHits.Contains( groundGeom ) )
					groundSensorHits.Add( groundGeom );

				foreach ( Geom candidate in groundSensorHits )
				{
					Vector2 candidateSnapResult, candidateSnapNormal;
					// Edges from heightTolerance below the feet up to 64 above them are accepted,
					// and the highest snap across all candidates wins.
					if ( SnapToGround( candidate, -heightTolerance, 64, FeetPosition, out candidateSnapResult,
						out candidateSnapNormal ) )
					{
						changesMade = true;
						if ( candidateSnapResult.Y > result.Y )
						{
							result = candidateSnapResult;
							geom = candidate;
							normal = candidateSnapNormal;
						}
					}
				}

				if ( changesMade )
				{
					FeetPosition = result;
					groundGeom = geom;
					groundNormal = normal;
					OnGround = true;
				}
			}

			#endregion

			// Runs after snapping, so the stuck check uses the final position for the frame.
			UpdateStuckStatus( Position, seconds );
		}

		#endregion

		#region Implementation of IEyeTarget

		public Vector2 EyeTarget
		{
			get { return eyes.EyeCenter; }
		}

		#endregion

		#region Graphics

		internal void SpritesTop( SpriteBatch sb, Camera camera )
		{
			Matrix bodyTransform = BodyMatrix;
			eyes.DrawEyes( engine.GlobalResources, ref bodyTransform, camera, sb );
		}

		private void UpdateEyes( double seconds )
		{
			Matrix bodyTransform = BodyMatrix;

			eyes.UpdateEyes( ( float )seconds, ref bodyTransform, engine.level.pawnEyeTargetCache, null );

			// After more than 1.5 s above speed 150, the eyes are forced to look along the
			// velocity. The 3 s cap limits how long the timer takes to fall back below 1.5 after
			// slowing down.
			if ( Velocity.Length() > 150 )
			{
				moveTimer += ( float )seconds;
				if ( moveTimer > 1.5f )
				{
					eyes.ForceLook( Velocity, 1.5f );
					if ( moveTimer > 3f )
						moveTimer = 3f;
				}
			}
			else
			{
				moveTimer -= ( float )seconds;
				if ( moveTimer < 0f )
					moveTimer = 0f;
			}
		}


		#endregion
	}
}
