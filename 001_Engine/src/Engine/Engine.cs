/*
 * Owns the running level and steps it frame by frame. LoadContent runs first. LoadLevel builds the
 * level and a new physics simulator. StartLevel resets lights, time and camera and may create the
 * player, and UnloadLevel drops the level and the simulator. Unless paused, each Update steps the
 * player, physics, level and camera in that order, and it always moves the screen fade and the
 * music cross-fade. A fade that reaches full black raises ChangeLevelEvent or ExitGameEvent. Draw
 * renders every light with its shadows, then gems, then pawn sprites, then the black overlay.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;

using TheEngine.Pawns;

namespace TheEngine
{
	/// <summary>
	/// Loads, runs and draws a level with its player, camera, fades, sound and music.
	/// </summary>
	public class Engine
	{
		public delegate void ChangeLevelDelegate(string levelName);
		public delegate void ExitGameDelegate();

		public event ChangeLevelDelegate ChangeLevelEvent;
		public event ExitGameDelegate ExitGameEvent;

		public static readonly Random Random = new Random();

		/// <summary>
		/// A fade from clear to black, or back, takes this many seconds.
		/// </summary>
		private const float fadeTime = 1f;
		/// <summary>
		/// Sound loudness falls linearly to nothing at this distance from the camera, and the pan
		/// reaches full left or right at half of it, 800 units.
		/// </summary>
		private const float hearingDistance = 1600f;
		/// <summary>
		/// A hit whose speed times mass reaches this plays at full volume before the distance
		/// falloff.
		/// </summary>
		private const float hitSoundFullImpulse = 2000f;
		/// <summary>
		/// Hits quieter than this, measured before the distance falloff, are not played at all.
		/// </summary>
		private const float hitSoundMinimumVolume = 0.05f;

		public Level level;
		public CameraDirector cameraDirector = new CameraDirector();
		public PlayerIndex controller = PlayerIndex.One;
		public bool inputMethodSelected;
		public bool externalPaused;
		public SoundEffectInstance playerJumpSoundInstance;

		private GraphicsDevice device;
		private ContentManager content;
		private FreshLoadContentManager levelContent;
		private PhysicsSimulator physics;
		private PlayerInput playerInput = new PlayerInput();
		private SpriteBatch spriteBatch;
		private Texture2D blank;
		private Effect shadowEffect;
		private VertexDeclaration shadowVertexDeclaration;
		private ShadowCaster playerShadow = new ShadowCaster(Player.shape, Player.geometryIndexData);
		private SoundEffect playerJumpSound;
		private SoundEffect geometryHitSound;

		private bool paused;
		private KeyboardState lastKeyboard;
		private GamePadState lastGamePad;
		private PlayerIndex lastController;

		/// <summary>
		/// fade is the opacity of the black overlay, from 0 (clear) to 1 (black). It starts at 1,
		/// so a level stays black until FadeIn is called.
		/// </summary>
		private float fade = 1f, fadeTarget = 1f;
		/// <summary>
		/// A pending level change or quit, acted on once fade reaches 1.
		/// </summary>
		private string fadeToLevel;
		private bool fadeToQuit;

		/// <summary>
		/// musicName is the song asked for last, and SetMusic ignores repeats of it.
		/// </summary>
		private string musicName;
		private Song nextSong;
		private float musicFadeTime;
		/// <summary>
		/// musicChanging stays true while a fade out or fade in runs. playingNextSong marks the
		/// switch from fading out the old song to fading in nextSong.
		/// </summary>
		private bool musicChanging;
		private bool playingNextSong;

		public Engine()
		{
			GlobalResources = new GlobalResources();
		}

		public GlobalResources GlobalResources { get; private set; }

		public Player Player { get; private set; }

		/// <summary>
		/// Seconds since the level started, not counting pauses.
		/// </summary>
		public double TotalSeconds { get; private set; }

		/// <summary>
		/// Whether the player plays with the keyboard: no game pad is connected as the controller.
		/// </summary>
		public bool keyboard
		{
			get { return !GamePad.GetState(controller).IsConnected; }
		}

		#region Content

		/// <summary>
		/// Must run before LoadLevel and Draw. Level assets go to levelContent, so Cleanup can
		/// unload them apart from the shared content. The 1x1 white texture is tinted black to draw
		/// the fade overlay.
		/// </summary>
		public void LoadContent(GraphicsDevice device, IServiceProvider services)
		{
			this.device = device;
			content = new ContentManager(services, "Content");
			levelContent = new FreshLoadContentManager(services, "Content");
			spriteBatch = new SpriteBatch(device);
			blank = new Texture2D(device, 1, 1);
			blank.SetData(new Color[] { Color.White });
			GlobalResources.LoadContent(device, content);
			playerShadow.LoadContent(device);
			shadowEffect = content.Load<Effect>("shadow");
			shadowVertexDeclaration = new VertexDeclaration(device, ShadowVertex.VertexElements);
			playerJumpSound = content.Load<SoundEffect>("sound/jump");
			playerJumpSoundInstance = playerJumpSound.CreateInstance();
			geometryHitSound = content.Load<SoundEffect>("sound/hit");
		}

		public void UnloadContent()
		{
			GlobalResources.UnloadContent();
			playerShadow.UnloadContent();
			playerJumpSoundInstance.Dispose();
			shadowVertexDeclaration.Dispose();
			spriteBatch.Dispose();
			blank.Dispose();
			levelContent.Unload();
			content.Unload();
		}

		#endregion

		#region Level lifetime

		/// <summary>
		/// Reads a level file: an int format version followed by the level's objects.
		/// </summary>
		public void LoadLevel(string file)
		{
			level = new Level();
			// Backslashes become the platform's separator, so level paths written with backslashes
			// also open where the separator differs.
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file.Replace('\\', Path.DirectorySeparatorChar)))) {
				int version = reader.ReadInt32();
				level.Load(reader, version, this);
			}
			// A new simulator is made for each load, with gravity of -500 along y. StartLevel and
			// Update use it, so both need a loaded level.
			physics = new PhysicsSimulator(new Vector2(0, DepthPolicy.GravityConstant));
			// This runs after Load has read every object, because setting up resources needs the
			// simulator made just above.
			level.SetupResources(device, levelContent, GlobalResources, physics);
			level.RefreshLevelInfo();
		}

		public void StartLevel(bool createPlayer)
		{
			// Puts each light back to its loaded settings, undoing changes pawns made during an
			// earlier run.
			foreach (LevelLight l in level.Lights)
				l.actualLight = l.light;
			// A player that survived an earlier start, because ClearPlayer was not called, is kept
			// where it is and not moved to playerStart.
			if (createPlayer && level.wantPlayer && Player == null) {
				Player = new Player(this, playerInput);
				Player.SetupPhysics(physics);
				Player.Position = level.playerStart;
			}
			cameraDirector.CutToPlayer(Player != null ? Player.CameraTarget : Vector2.Zero, 1f, null);
			paused = false;
			TotalSeconds = 0;
			level.Start();
		}

		public void StopLevel()
		{
			level.Stop();
		}

		/// <summary>
		/// Takes the player out of the current simulator. Call it before UnloadLevel, which sets
		/// physics to null.
		/// </summary>
		public void ClearPlayer()
		{
			if (Player != null) {
				Player.ClearPhysics(physics);
				Player = null;
			}
		}

		public void UnloadLevel()
		{
			level.ReleaseResources(physics);
			level = null;
			physics = null;
		}

		/// <summary>
		/// Lets go of the level content that is no longer used.
		/// </summary>
		public void Cleanup()
		{
			levelContent.Unload();
		}

		#endregion

		#region Frame updates

		public void Update(double seconds)
		{
			// externalPaused freezes everything, fade and music included. The player's own pause
			// still lets those run.
			if (externalPaused)
				return;

			KeyboardState kb = Keyboard.GetState();
			GamePadState gp = GamePad.GetState(controller);
			// a pad just picked as the controller still holds the button that picked it
			if (controller != lastController)
				lastGamePad = gp;
			lastController = controller;
			// A toggle needs a fresh press: down now but up in the previous state. Holding Escape
			// therefore flips the pause only once. The level can block the toggle.
			if (!level.blockPauseButton && ((kb.IsKeyDown(Keys.Escape) && lastKeyboard.IsKeyUp(Keys.Escape))
				|| (gp.IsButtonDown(Buttons.Start) && lastGamePad.IsButtonUp(Buttons.Start))))
				paused = !paused;
			lastKeyboard = kb;
			lastGamePad = gp;

			if (!paused) {
				// the time at the end of this step, which sensors see
				TotalSeconds += seconds;
				// The player is updated on both sides of the physics step. The level and camera
				// are updated only after it, so they see this step's positions.
				if (Player != null)
					Player.UpdateBeforePhysics(seconds);
				physics.Update((float)seconds);
				if (Player != null)
					Player.UpdateAfterPhysics(seconds);
				level.Update((float)seconds);
				cameraDirector.Update(Player != null ? Player.CameraTarget : Vector2.Zero, (float)seconds);
			}

			// The fade and music keep moving while the player's pause is on, so pausing does not
			// stall a pending level change or a song switch.
			UpdateFade((float)seconds);
			UpdateMusic((float)seconds);
		}

		#endregion

		#region Fades

		public bool fullBlack
		{
			get { return fade >= 1f; }
		}

		/// <summary>
		/// A level change or quit, once started, keeps the screen going black.
		/// </summary>
		public bool AllowFadeToBlack
		{
			get { return fadeToLevel == null && !fadeToQuit; }
		}

		public void FadeIn()
		{
			if (AllowFadeToBlack)
				fadeTarget = 0f;
		}

		public void FadeToBlack()
		{
			fadeTarget = 1f;
		}

		/// <summary>
		/// Once the screen is fully black, UpdateFade raises ChangeLevelEvent with this name. A
		/// second call before then replaces the name.
		/// </summary>
		public void FadeToBlack(string levelName)
		{
			fadeToLevel = levelName;
			fadeTarget = 1f;
		}

		public void FadeToBlackAndQuit()
		{
			fadeToQuit = true;
			fadeTarget = 1f;
		}

		private void UpdateFade(float seconds)
		{
			// fade steps toward fadeTarget by seconds / fadeTime and stops on it. With fadeTime 1
			// and 0.25 s per frame, going from 1 to 0 takes four frames.
			if (fade < fadeTarget)
				fade = Math.Min(fade + seconds / fadeTime, fadeTarget);
			else
				fade = Math.Max(fade - seconds / fadeTime, fadeTarget);

			// fadeToLevel is cleared before the event is raised. A FadeToBlack(name) called by the
			// handler is therefore kept, and each request fires only once.
			if (fullBlack && fadeToLevel != null) {
				string levelName = fadeToLevel;
				fadeToLevel = null;
				if (ChangeLevelEvent != null)
					ChangeLevelEvent(levelName);
			}
			// This check comes after the level change, so if both are pending the level change
			// fires first, then the exit.
			if (fullBlack && fadeToQuit) {
				fadeToQuit = false;
				if (ExitGameEvent != null)
					ExitGameEvent();
			}
		}

		#endregion

		#region Sound

		/// <summary>
		/// Pans and sets the volume of a sound at a position in the level by where the camera is.
		/// Returns whether it can be heard.
		/// </summary>
		public bool SetSoundForCamera(SoundEffectInstance sound, Vector2 position, float volume)
		{
			float pan;
			float loudness = LoudnessForCamera(position, volume, out pan);
			sound.Pan = pan;
			sound.Volume = MathHelper.Clamp(loudness, 0f, 1f);
			// Loudness is tested unclamped. A sound beyond hearingDistance has negative loudness,
			// so it returns false while its volume is set to 0.
			return loudness > 0f;
		}

		private float LoudnessForCamera(Vector2 position, float volume, out float pan)
		{
			// Volume 1 at 400 units away gives 1 - 400/1600 = 0.75. A horizontal offset of 400
			// gives a pan of 400 * 2 / 1600 = 0.5.
			Vector2 offset = position - cameraDirector.CameraPosition;
			pan = MathHelper.Clamp(offset.X * 2f / hearingDistance, -1f, 1f);
			return volume * (1f - offset.Length() / hearingDistance);
		}

		/// <summary>
		/// Geometry hit something: the harder the hit, the louder the sound.
		/// </summary>
		public void GeometryHitSound(ref Vector2 position, float speed, float mass)
		{
			// Volume is impulse over 2000, capped at 1. Speed 10 and mass 50 give 500 / 2000 =
			// 0.25. An impulse under 100 gives less than 0.05 and plays nothing.
			float volume = Math.Min(speed * mass / hitSoundFullImpulse, 1f);
			if (volume < hitSoundMinimumVolume)
				return;
			float pan;
			float loudness = LoudnessForCamera(position, volume, out pan);
			if (loudness > 0f)
				geometryHitSound.Play(loudness, 0f, pan);
		}

		/// <summary>
		/// Fades from the song playing to the named one over fadeTime seconds; no name stops the music.
		/// </summary>
		public void SetMusic(string name, float fadeTime)
		{
			// Repeating the current name does nothing, so this can be called every frame. Null and
			// an empty name both end in silence, but they count as different names.
			if (name == musicName)
				return;
			musicName = name;
			// Songs load through the shared content, so Cleanup does not unload them.
			nextSong = (name != null && name.Length > 0) ? content.Load<Song>("music/" + name) : null;
			musicFadeTime = fadeTime;
			musicChanging = true;
			playingNextSong = false;
		}

		private void UpdateMusic(float seconds)
		{
			if (!musicChanging)
				return;
			// step is the volume change per update, and the fade out and fade in each take half of
			// fadeTime. fadeTime 2 at 0.5 s per frame gives 0.5. A fadeTime of 0 or less moves the
			// volume the whole way in one update.
			float step = (musicFadeTime > 0) ? seconds * 2f / musicFadeTime : 1f;
			// A song that plays and was not started by this change fades out first. Once nothing
			// plays, the change either ends, when there is no new song, or starts nextSong at
			// volume 0.
			if (MediaPlayer.State == MediaState.Playing && !playingNextSong) {
				// fade out what plays
				MediaPlayer.Volume = Math.Max(MediaPlayer.Volume - step, 0f);
				if (MediaPlayer.Volume <= 0f)
					MediaPlayer.Stop();
			} else if (nextSong == null) {
				musicChanging = false;
			} else {
				// fade in the new song
				if (!playingNextSong) {
					MediaPlayer.Volume = 0f;
					MediaPlayer.IsRepeating = true;
					MediaPlayer.Play(nextSong);
					playingNextSong = true;
				}
				MediaPlayer.Volume = Math.Min(MediaPlayer.Volume + step, 1f);
				if (MediaPlayer.Volume >= 1f)
					musicChanging = false;
			}
		}

		#endregion

		#region Drawing

		public void Draw(GraphicsDevice device, Camera camera)
		{
			cameraDirector.SetCamera(camera);
			device.Clear(Color.Black);

			// All shadow passes this frame draw in level coordinates through the camera transform.
			shadowEffect.Parameters["View"].SetValue(camera.Transform);
			// Level lights use actualLight, which pawns may have changed, at a position that
			// follows their parent geometry.
			foreach (LevelLight light in level.Lights)
				DrawLight(device, camera, light.actualLight, light.TransformedPosition);
			foreach (Pawn pawn in level.Pawns) {
				for (int i = 0; i < pawn.LightCount; i++)
					DrawLight(device, camera, pawn.GetLight(i).light, pawn.GetLightPosition(i));
			}

			// DrawLight sets this only for lights that cast shadows, so it is set again before the
			// gems.
			device.VertexDeclaration = shadowVertexDeclaration;
			foreach (LevelGem gem in level.Gems)
				gem.Draw(device, shadowEffect);

			// Sprites come after all lights. Every pawn's bottom layer is drawn before any top
			// layer, the player's top layer goes over the pawns, and the fade overlay goes over
			// everything.
			spriteBatch.Begin();
			foreach (Pawn pawn in level.Pawns)
				pawn.SpritesBottom(spriteBatch, camera);
			foreach (Pawn pawn in level.Pawns)
				pawn.SpritesTop(spriteBatch, camera);
			if (Player != null)
				Player.SpritesTop(spriteBatch, camera);
			if (fade > 0f)
				spriteBatch.Draw(blank, new Rectangle(0, 0, camera.ViewportWidth, camera.ViewportHeight), new Color(Color.Black, fade));
			spriteBatch.End();
		}

		/// <summary>
		/// The shadows of what is in the light's reach, then the light itself.
		/// </summary>
		private void DrawLight(GraphicsDevice device, Camera camera, Light light, Vector2 position)
		{
			// Shadows are drawn before the light's circle, which then adds its colour on top.
			if (light.castShadows) {
				shadowEffect.Parameters["LightPosition"].SetValue(position);
				shadowEffect.Parameters["LightSourceRadius"].SetValue(light.sourceRadius);
				device.VertexDeclaration = shadowVertexDeclaration;
				shadowEffect.Begin();
				foreach (LevelShadow s in level.shadowCasters) {
					Matrix transformation = s.Transformation;
					// A shadow is drawn only where the light's circle and the caster's bounding
					// circle overlap. A light of radius 300 at (0, 0) reaches a caster of radius
					// 50 centred at (340, 0), since 340 < 350.
					s.lightDrawTemp = InReach(position, light.radius, Vector2.Transform(s.center, transformation), s.shadowCasterRadius);
					if (s.lightDrawTemp)
						DrawShadow(device, s.shadow, transformation, light.fullShadow);
				}
				foreach (Pawn pawn in level.pawnShadowCastCache) {
					ShadowCaster caster = pawn.ShadowCaster;
					bool inReach = InReach(position, light.radius, pawn.Position, CasterRadius(caster));
					// For TriangleMan pawns the reach result is kept on the pawn, as it is for
					// level shadows.
					if (pawn is TriangleMan)
						((TriangleMan)pawn).lightDrawTemp = inReach;
					if (inReach)
						DrawShadow(device, caster.shadow, pawn.WorldMatrix, light.fullShadow);
				}
				if (Player != null && InReach(position, light.radius, Player.Position, CasterRadius(playerShadow)))
					DrawShadow(device, playerShadow.shadow, Player.BodyMatrix, light.fullShadow);
				shadowEffect.End();
			}

			GlobalResources res = GlobalResources;
			// Additive blending makes overlapping lights add up. The circle is scaled so its
			// radius matches light.radius: radius 300 with a circleRadius of 64 gives a scale of
			// 300 / 64, which the camera then multiplies by Scale.
			spriteBatch.Begin(SpriteBlendMode.Additive);
			camera.Sprite(spriteBatch, res.circle, res.circleOrigin, light.colour, position, 0, light.radius / res.circleRadius);
			spriteBatch.End();
		}

		private void DrawShadow(GraphicsDevice device, ShadowResource shadow, Matrix world, bool fullShadow)
		{
			shadowEffect.Parameters["World"].SetValue(world);
			shadowEffect.CurrentTechnique.Passes[0].Begin();
			// A full-shadow light skips the penumbra and draws only the umbra and solid parts.
			if (!fullShadow)
				shadow.DrawPenumbra(device);
			shadow.DrawUmbraAndSolid(device);
			shadowEffect.CurrentTechnique.Passes[0].End();
		}

		private static bool InReach(Vector2 lightPosition, float lightRadius, Vector2 center, float radius)
		{
			// The test is strictly less than, so circles that only touch count as out of reach.
			return Vector2.Distance(lightPosition, center) < lightRadius + radius;
		}

		private static float CasterRadius(ShadowCaster caster)
		{
			// The radius is the distance of the farthest vertex from the local origin, so the
			// reach test treats the caster's position as that origin. With no vertices the radius
			// is 0.
			float radius = 0;
			foreach (Vector2 v in caster.vertices)
				radius = Math.Max(radius, v.Length());
			return radius;
		}

		#endregion
	}
}
