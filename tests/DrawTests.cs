/*
 * Builds small levels in memory from LevelBuilder pieces and pawns, starts each one with
 * Run.Level, and checks the sprites that Run.Draw records, along with triggers printed through
 * Run.Print and captured by Run.Output. The tests cover light sprites and what the last light
 * drawn reached, the order of layers, light detectors that fire or stay silent, alpha fades of
 * named lights and pawns, and text and ambient sprites placed through the camera. Each test builds
 * its own LevelObjectContainer; the Engine that constructs the pawns is shared.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    /// <summary>
    /// Lights, shadows, fades and what a level draws, from a level file.
    /// </summary>
    public class DrawTests
    {
        /// <summary>
        /// Passed only to LevelBuilder and to pawn constructors; the engine that runs each level
        /// comes from Run.Level.
        /// </summary>
        static readonly Engine maker = new Engine();

        /// <summary>
        /// Square shadow caster with side size and lower-left corner (left, bottom); the radius is
        /// the full side, not half of it. The index list splits the outline into two triangles, so
        /// it expects four outline points in order. Example: Shadow(100, 100, 40) spans 100 to 140
        /// on both axes with its centre at (120, 120).
        /// </summary>
        static LevelShadow Shadow(float left, float bottom, float size)
        {
            Vector2[] box = LevelBuilder.Geometry(maker, left, bottom, left + size, bottom + size).outline.ToArray();
            LevelShadow shadow = new LevelShadow { vertices = box, center = new Vector2(left + size / 2, bottom + size / 2), shadowCasterRadius = size };
            ShadowResource.Build(box, new int[] { 0, 1, 2, 0, 2, 3 }, out shadow.shadow);
            return shadow;
        }

        [Fact]
        public void DrawingALevelLightsItWithTheShadowsInReachThenDrawsItsLayersAndTheFade()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // This caster's centre (120, 120) is about 216 units from the level light at (0, 300),
            // inside its radius of 400; the next one, centred at (2020, 20), is far outside it.
            // The triangle men at (0, 200) and (3000, 0) are split the same way.
            level.Shadows.Add(Shadow(100, 100, 40));
            level.Shadows.Add(Shadow(2000, 0, 40));
            level.Lights.Add(LevelBuilder.Light(new Vector2(0, 300), 400));
            level.Gems.Add(new LevelGem { vertices = new Vector2[] { Vector2.Zero, new Vector2(0, 10), new Vector2(10, 0) } });
            level.Pawns.Add(new PlayerStart(maker) { initialPosition = new Vector2(-300, 100) });
            level.Pawns.Add(new StandardPickup(maker) { initialPosition = new Vector2(120, 120) });
            level.Pawns.Add(new TriangleMan(maker) { initialPosition = new Vector2(0, 200) });
            level.Pawns.Add(new TriangleMan(maker) { initialPosition = new Vector2(3000, 0) });
            level.Pawns.Add(LevelBuilder.Text(maker, null, Vector2.Zero, true, "top"));
            ((Text)level.Pawns[level.Pawns.Count - 1]).topLayer = true;
            level.Pawns.Add(new AmbientSprite(maker) { textureName = "wing", displayWidth = 50 });
            Engine engine = Run.Level(level);
            GlobalResources res = engine.GlobalResources;

            List<DrawnSprite> drawn = Run.Draw(engine);

            // the level's light, then the pickup's, with the camera on the player at (-300, 164)
            List<DrawnSprite> lights = drawn.FindAll(d => d.BlendMode == SpriteBlendMode.Additive);
            // On screen, x is the world x minus the camera's x plus 640: 0 + 300 + 640 = 940 and
            // 120 + 300 + 640 = 1060.
            Assert.Equal(new float[] { 940, 1060 }, lights.ConvertAll(d => d.Position.X));
            // Each light sprite is the shared circle scaled to its radius: 400 for the level light
            // and 160 for the pickup's light.
            Assert.Equal(new float[] { 400 / res.circleRadius, 160 / res.circleRadius }, lights.ConvertAll(d => d.Scale));
            // what the last light reached
            Assert.Equal(new bool[] { true, false }, engine.level.Shadows.ConvertAll(s => s.lightDrawTemp));
            Assert.Equal(new bool[] { true, false }, engine.level.triangleMen.ConvertAll(t => t.lightDrawTemp));

            // The wing is found by its scale, 50 over a 32-pixel-wide texture, as the 64-wide wing
            // drawn at scale 2 in the last test shows. The top text is found by its image being
            // the string "top", and the player's eyes by the last use of the circle texture.
            int wing = drawn.FindIndex(d => d.Scale == 50f / 32), text = drawn.FindIndex(d => "top".Equals(d.Image));
            int playerEyes = drawn.FindLastIndex(d => d.Image == res.circle);
            // Order: all light sprites, then the ambient sprite, then the top-layer text, then the
            // player's eyes, with exactly one sprite after the eyes, the fade.
            Assert.True(lights.Count < wing && wing < text && text < playerEyes && playerEyes == drawn.Count - 2);
            // the level starts black and fades in
            Assert.Equal(255, drawn[drawn.Count - 1].Color.A);
            Run.Frames(engine, 60);
            // After 60 frames of fading, the eyes keep their place in the draw order.
            Assert.Equal(playerEyes, Run.Draw(engine).FindLastIndex(d => d.Image == res.circle));
        }

        [Fact]
        public void LightDetectorSeesNamedLightsUnlessSomethingBlocksThem()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            level.Geometries.Add(LevelBuilder.Geometry(maker, -500, -100, 1000, 0));
            LevelLight lamp = LevelBuilder.Light(new Vector2(0, 300), 500);
            lamp.name = "lamp";
            level.Lights.Add(lamp);
            level.Shadows.Add(Shadow(280, 100, 40));
            level.Pawns.Add(new PlayerStart(maker) { initialPosition = new Vector2(-400, 100) });
            // Fires "on" when it starts seeing the lamp and "off" when it stops.
            level.Pawns.Add(new LightDetector(maker) { initialPosition = new Vector2(0, 10), targetLightSource = "lamp", triggerOnActivate = "on", triggerOnDeactivate = "off" });
            // At 300 along x the lamp is about 417 units away, inside its radius of 500, yet
            // "shadowed" is never printed.
            level.Pawns.Add(new LightDetector(maker) { initialPosition = new Vector2(300, 10), targetLightSource = "lamp", triggerOnActivate = "shadowed" });
            level.Pawns.Add(new StandardPickup(maker) { name = "gem", initialPosition = new Vector2(600, 100) });
            // A detector can also name a pawn, here the pickup called gem, as its light source.
            level.Pawns.Add(new LightDetector(maker) { initialPosition = new Vector2(600, 10), targetLightSource = "gem", triggerOnActivate = "gem" });
            level.Pawns.Add(Run.Print("on"));
            level.Pawns.Add(Run.Print("off"));
            level.Pawns.Add(Run.Print("shadowed"));
            level.Pawns.Add(Run.Print("gem"));
            Engine engine = Run.Level(level);
            string nl = Environment.NewLine;

            // Only the first detector fires while the player stands at (-400, 100), well away from
            // the detectors.
            Assert.Equal("on" + nl, Run.Output(() => Run.Frames(engine, 30)));
            Assert.Equal("off" + nl, Run.Output(() =>
            {
                // Standing on the first detector hides the lamp from it.
                engine.Player.Position = new Vector2(0, 64);
                Run.Frames(engine, 30);
            }));
            Assert.Equal("on" + nl + "gem" + nl, Run.Output(() =>
            {
                engine.Player.Position = new Vector2(-400, 64);
                // Triggering the pickup makes its light visible to the third detector; within the
                // first 30 frames that detector never fired.
                engine.level.GetNamedPawns("gem")[0].Trigger(null);
                Run.Frames(engine, 30);
            }));
        }

        [Fact]
        public void FadesChangeTheAlphaOfNamedLightsAndPawns()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            LevelLight lamp = LevelBuilder.Light(Vector2.Zero, 100);
            lamp.name = "lamp";
            level.Lights.Add(lamp);
            level.Pawns.Add(LevelBuilder.Text(maker, "sign", Vector2.Zero, true, "sign"));
            level.Pawns.Add(LevelBuilder.Text(maker, "ghost", Vector2.Zero, true, "ghost"));
            // Sets the ghost's alpha to 0 as soon as the level is loaded, before any frame runs.
            level.Pawns.Add(new StartTransparent(maker) { alphaModifyTarget = "ghost" });
            // Both fades share the name "fade", so the single start trigger below starts both.
            level.Pawns.Add(new LightFadeAlpha(maker) { name = "fade", target = "lamp", fadeTime = 1, fromAlpha = 0, toAlpha = 1, cubicInterpolate = false });
            level.Pawns.Add(new FadeAlpha(maker) { name = "fade", alphaModifyTarget = "sign", fadeTime = 1, fromAlpha = 1, toAlpha = 0, target = "faded" });
            level.Pawns.Add(new TriggerOnLevelStart(maker) { target = "fade" });
            level.Pawns.Add(Run.Print("faded"));
            Engine engine = Run.Level(level);
            Pawn sign = engine.level.GetNamedPawns("sign")[0], ghost = engine.level.GetNamedPawns("ghost")[0];
            Assert.Equal(0, ghost.displayColour.A);

            Run.Frames(engine, 30);
            // Halfway through the one-second linear fade: 0.5 × 255 = 127.5, seen as 128.
            Assert.Equal(128, engine.level.Lights[0].actualLight.colour.A);
            // The range leaves room for how FadeAlpha interpolates, since it does not set
            // cubicInterpolate.
            Assert.InRange(sign.displayColour.A, 120, 135);
            // By frame 70 both fades are over, and the sign's fade fires its target "faded" once.
            Assert.Equal("faded" + Environment.NewLine, Run.Output(() => Run.Frames(engine, 40)));
            Assert.Equal(255, engine.level.Lights[0].actualLight.colour.A);
            Assert.Equal(0, sign.displayColour.A);
            // A sign faded to alpha 0 is still drawn, with alpha 0.
            Assert.Equal(0, Run.Draw(engine).Find(d => "sign".Equals(d.Image)).Color.A);

            engine.StopLevel();
            engine.StartLevel(true);
            // After a restart, with no frame run yet, the lamp has full alpha again.
            Assert.Equal(255, engine.level.Lights[0].actualLight.colour.A);
        }

        [Fact]
        public void TextAndAmbientSpritesDrawThroughTheCamera()
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // The null middle line draws nothing but still takes a line, so "three" sits two lines
            // below "one".
            level.Pawns.Add(LevelBuilder.Text(maker, "left", new Vector2(100, 0), false, "one", null, "three"));
            level.Pawns.Add(LevelBuilder.Text(maker, "centred", new Vector2(0, 100), true, "two"));
            level.Pawns.Add(new AmbientSprite(maker) { textureName = "wing", displayWidth = 64, flipHorizontal = true, topLayer = true });
            // A missing texture draws nothing; it does not throw.
            level.Pawns.Add(new AmbientSprite(maker) { textureName = "no such texture" });
            Engine engine = Run.Level(level);
            ((Text)engine.level.GetNamedPawns("centred")[0]).DisplayText = new string[] { "four" };

            List<DrawnSprite> drawn = Run.Draw(engine);
            // Drops the final sprite, the fade overlay.
            drawn.RemoveAt(drawn.Count - 1);
            Assert.Equal(new string[] { "one", "three", "four", "Texture2D" }, drawn.ConvertAll(d => d.Image as string ?? d.Image.GetType().Name));
            // 48 units a line of a font with 32 pixels a line; the origin is in the font's pixels
            Assert.Equal(new Vector2(740, 360), drawn[0].Position);
            // Two lines down is 2 × 32 font pixels, shown as an origin y of −64 at a scale of 48 /
            // 32 = 1.5.
            Assert.Equal(new Vector2(0, -64), drawn[1].Origin);
            Assert.Equal(1.5f, drawn[1].Scale);
            // Centring keeps the position at 640 + 0 and moves the origin instead; the text itself
            // comes from the DisplayText set after loading.
            Assert.Equal(new Vector2(640, 260), drawn[2].Position);
            Assert.Equal(new Vector2(32, 0), drawn[2].Origin);
            // 64 units wide over the 32-pixel wing texture gives scale 2.
            Assert.Equal(2f, drawn[3].Scale);
            Assert.Equal(SpriteEffects.FlipHorizontally, drawn[3].Effects);
        }
    }
}
