// Stand-in for the Microsoft XNA Framework 3.1 (Graphics): devices, buffers, sprites and effects that hold
// what they are given and draw nothing; sprite batches note what they were given, for the tests.
// A texture's size is read from its placeholder PNG.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum DeviceType { Hardware }
    public enum MultiSampleType { None, FourSamples }
    public enum BufferUsage { None, WriteOnly }
    public enum IndexElementSize { SixteenBits }
    public enum PrimitiveType { TriangleList }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum VertexElementFormat { Vector2 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, TextureCoordinate }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

    public class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class GraphicsAdapter
    {
        static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }

        // There is no display here: the stand-in reports a 1280x720 one.
        public DisplayMode CurrentDisplayMode
        {
            get { return new DisplayMode { Width = 1280, Height = 720 }; }
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
        }
    }

    public class VertexStreamCollection
    {
        VertexStream[] streams = { new VertexStream() };

        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle,
            PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Viewport = new Viewport { Width = presentationParameters.BackBufferWidth, Height = presentationParameters.BackBufferHeight };
            Vertices = new VertexStreamCollection();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>
        /// Besides drawing nothing, clearing empties the sprite batches' shared record, so after a
        /// frame the record holds only that frame's sprites and texts.
        /// </summary>
        public void Clear(Color color) { SpriteBatch.Drawn.Clear(); }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices,
            int startIndex, int primitiveCount) { }
    }

    public class Texture2D : IDisposable
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
        }

        // Content: the width and height of a PNG file's header.
        internal Texture2D(string file)
        {
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(file))
                stream.ReadExactly(header, 0, header.Length);
            // A PNG's 8-byte signature and its IHDR chunk's length and type fill bytes 0 to 15, so
            // bytes 16 to 19 and 20 to 23 are the big-endian width and height; a file shorter than
            // 24 bytes makes ReadExactly throw.
            Width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            Height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct { }
        public void Dispose() { }
    }

    // Content: a font whose characters are all half as wide as its line spacing.
    public class SpriteFont
    {
        internal SpriteFont(string file)
        {
            LineSpacing = 32;
        }

        public int LineSpacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            // Unlike XNA, a newline counts as one more character here: "Hi!" measures 3 × 32 / 2 =
            // 48 by 32.
            return new Vector2(text.Length * LineSpacing / 2f, LineSpacing);
        }
    }

    // A sprite or a text that a sprite batch was given, for the tests.
    internal struct DrawnSprite
    {
        public object Image;
        public Vector2 Position;
        public Vector2 Origin;
        public Color Color;
        public float Scale;
        public SpriteEffects Effects;
        public SpriteBlendMode BlendMode;
    }

    public class SpriteBatch : IDisposable
    {
        // Every sprite and text given to any sprite batch since the screen was last cleared.
        internal static readonly List<DrawnSprite> Drawn = new List<DrawnSprite>();
        SpriteBlendMode blendMode;

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend); }
        /// <summary>
        /// No Begin and End pairing is checked here, unlike XNA, which throws
        /// InvalidOperationException on a second Begin or on a Draw outside Begin and End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode) { this.blendMode = blendMode; }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            // The rectangle's size is dropped and the scale is recorded as 1, so the record keeps
            // only where the sprite starts.
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), Vector2.Zero, color, 1, SpriteEffects.None);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Record(texture, position, origin, color, scale, effects);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Record(text, position, origin, color, scale, effects);
        }

        void Record(object image, Vector2 position, Vector2 origin, Color color, float scale, SpriteEffects effects)
        {
            Drawn.Add(new DrawnSprite { Image = image, Position = position, Origin = origin, Color = color, Scale = scale,
                Effects = effects, BlendMode = blendMode });
        }

        public void End() { }
        public void Dispose() { }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod,
            VertexElementUsage elementUsage, byte usageIndex) { }
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }

        public void Dispose() { }
    }

    public class VertexBuffer : IDisposable
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { }

        public void SetData<T>(T[] data) where T : struct { }
        public void Dispose() { }
    }

    public class IndexBuffer : IDisposable
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) { }

        public void SetData<T>(T[] data) where T : struct { }
        public void Dispose() { }
    }

    public class EffectParameter
    {
        public void SetValue(float value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(Vector4 value) { }
        public void SetValue(Matrix value) { }
    }

    public class EffectParameterCollection
    {
        Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                // An unknown name creates a parameter here, where XNA gives null.
                if (!parameters.TryGetValue(name, out parameter))
                    parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public IList<EffectPass> Passes { get; internal set; }
    }

    // Content: an effect whose one technique has one pass.
    public class Effect : IDisposable
    {
        internal Effect(string file)
        {
            Parameters = new EffectParameterCollection();
            CurrentTechnique = new EffectTechnique { Passes = new EffectPass[] { new EffectPass() } };
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; private set; }

        public void Begin() { }
        public void End() { }
        public void Dispose() { }
    }
}
