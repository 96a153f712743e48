/*
 * Reads keyboard or gamepad each frame into a horizontal value and a jump state, and buffers each
 * fresh jump press for 0.15 seconds so that EatJumpStart can consume it once while the button is
 * still held.
 */
using Microsoft.Xna.Framework.Input;

namespace TheEngine
{
	public class PlayerInput
	{
		KeyboardState kb = default( KeyboardState );
		KeyboardState kbLast = default( KeyboardState );
		GamePadState gp = default( GamePadState );
		GamePadState gpLast = default( GamePadState );

		const double jumpRequestLifetime = 0.15;
		/// <summary>
		/// Negative means there is no pending jump request.
		/// </summary>
		double jumpRequestTimer = -1;

		const Keys keyLeft = Keys.A;
		const Keys keyRight = Keys.D;
		const Keys keyJump = Keys.Space;
		const Buttons buttonJump = Buttons.A;

		bool jumpDown;
		float horizontal;

		public KeyboardState KeyboardState
		{
			get { return kb; }
		}

		public KeyboardState LastKeyboardState
		{
			get { return kbLast; }
		}

		public bool EatJumpStart()
		{
			// The request is consumed whether or not it succeeds, so one press yields at most one
			// jump start.
			bool result = jumpDown && jumpRequestTimer > 0;
			jumpRequestTimer = -1;
			return result;
		}

		public bool Jump
		{
			get { return jumpDown; }
		}

		public float HorizontalControl
		{
			get { return horizontal; }
		}

		public void Update( double seconds, Engine engine )
		{
			kbLast = kb;
			kb = Keyboard.GetState();
			gpLast = gp;
			gp = GamePad.GetState( engine.controller, GamePadDeadZone.Circular );

			// A press counts down from 0.15, so it stays valid for about 0.15 seconds of frames.
			jumpRequestTimer -= seconds;

			if ( engine.keyboard )
			{
				// Holding both keys cancels out to 0.
				horizontal = 0;
				if ( kb.IsKeyDown( keyLeft ) )
					horizontal -= 1f;

				if ( kb.IsKeyDown( keyRight ) )
					horizontal += 1f;

				// Only a press edge, down now and up last frame, starts the timer; holding the key
				// does not renew it.
				if ( ( jumpDown = kb.IsKeyDown( keyJump ) ) && kbLast.IsKeyUp( keyJump ) )
					jumpRequestTimer = jumpRequestLifetime;
			}
			else
			{
				horizontal = gp.ThumbSticks.Left.X;
				if ( ( jumpDown = gp.IsButtonDown( buttonJump ) ) && gpLast.IsButtonUp( buttonJump ) )
					jumpRequestTimer = jumpRequestLifetime;
			}

			// Letting go drops any pending request.
			if ( !jumpDown )
				jumpRequestTimer = -1;
		}
	}
}
