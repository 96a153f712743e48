/*
 * Builds, stores, uploads and draws vertex and index data for 2D shadow shapes.
 * ShadowResource.Build turns an outline plus its triangle list into three vertices per outline
 * point, with shadow indices first and the solid shape last. BuildSolidOnly keeps only the shape,
 * and the Count methods record which ranges each Draw call uses. LoadContent copies the arrays
 * into GPU buffers; it must come before any Draw, and UnloadContent undoes it. ShadowCaster
 * rebuilds a resource from its outline on LoadContent, while the Load and Save methods read and
 * write the same data in binary form.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheEngine {
    // Vertex information for a shadow. Besides its position, each vertex carries a projection
    // flag and its neighbouring vertices ("Back", "Other", and "Forward") for the vertex shader.
    public struct ShadowVertex {
        /// <summary>
        /// The outline point this vertex sits on. Build gives it to all three vertices it makes for
        /// that point.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// Zero for the unprojected caster vertex. Build sets (1, -1) and (1, 1) on the two wing
        /// vertices.
        /// </summary>
        public Vector2 Project;
        public Vector2 Back;
        public Vector2 Other;
        public Vector2 Forward;

        public ShadowVertex(Vector2 position, Vector2 project, Vector2 back, Vector2 other, Vector2 forward) {
            Position = position;
            Project = project;
            Back = back;
            Other = other;
            Forward = forward;
        }

        /// <summary>
        /// Five Vector2 fields of two 4-byte floats each makes 40 bytes. This must stay in step
        /// with the VertexElements offsets and the ten floats LoadBuffer reads per vertex.
        /// </summary>
        public static int SizeInBytes { get { return sizeof(float) * 2 * 5; } }

        // The vertex element definitions in this class must match the definition in ShadowVertex.vsh.
        public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0 * sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 1 * sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 2 * sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 1),
            new VertexElement(0, 3 * sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 2),
            new VertexElement(0, 4 * sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 3),
        };

        /// <summary>
        /// Reads the format SaveBuffer writes: a presence flag, the stored vertex size, the count,
        /// then ten floats per vertex. A false flag returns null.
        /// </summary>
        public static ShadowVertex[] LoadBuffer(BinaryReader reader, int version) {
            if (!reader.ReadBoolean()) {
                return null;
            }
            int vertexSize = reader.ReadInt32();
            int length = reader.ReadInt32();
            // A size that differs from the current layout cannot be read field by field. The bytes
            // are skipped so the reader stays aligned for what follows; for example, a size of 32
            // with 10 vertices skips 320 bytes.
            if (vertexSize != ShadowVertex.SizeInBytes) {
                reader.ReadBytes(vertexSize * length);
                return null;
            }
            ShadowVertex[] data = new ShadowVertex[length];
            for (int i = 0; i < length; i++) {
                // The field order must match SaveBuffer exactly.
                data[i].Position.X = reader.ReadSingle();
                data[i].Position.Y = reader.ReadSingle();
                data[i].Project.X = reader.ReadSingle();
                data[i].Project.Y = reader.ReadSingle();
                data[i].Back.X = reader.ReadSingle();
                data[i].Back.Y = reader.ReadSingle();
                data[i].Other.X = reader.ReadSingle();
                data[i].Other.Y = reader.ReadSingle();
                data[i].Forward.X = reader.ReadSingle();
                data[i].Forward.Y = reader.ReadSingle();
            }
            return data;
        }

        public static void SaveBuffer(ShadowVertex[] buffer, BinaryWriter writer, int version) {
            // A null buffer writes only false, which LoadBuffer reads back as null.
            if (buffer == null) {
                writer.Write(false);
                return;
            }
            writer.Write(true);
            // Storing the current size lets LoadBuffer detect a layout mismatch and skip the data.
            writer.Write(ShadowVertex.SizeInBytes);
            writer.Write(buffer.Length);
            for (int i = 0; i < buffer.Length; i++) {
                writer.Write(buffer[i].Position.X);
                writer.Write(buffer[i].Position.Y);
                writer.Write(buffer[i].Project.X);
                writer.Write(buffer[i].Project.Y);
                writer.Write(buffer[i].Back.X);
                writer.Write(buffer[i].Back.Y);
                writer.Write(buffer[i].Other.X);
                writer.Write(buffer[i].Other.Y);
                writer.Write(buffer[i].Forward.X);
                writer.Write(buffer[i].Forward.Y);
            }
        }

        public override string ToString() {
            return Position.ToString() + " {Proj: " + Project.Y + "}";
        }
    }

    // ShadowResource stores the vertex and index data of a shadow shape, along with the counts
    // that decide which parts of it are drawn as penumbra, umbra and solid.
    public struct ShadowResource {
        /// <summary>
        /// After Build there are three vertices per outline point, at i*3, i*3+1 and i*3+2. After
        /// BuildSolidOnly there is one per point.
        /// </summary>
        public ShadowVertex[] vertexData;
        /// <summary>
        /// After Build this holds six shadow indices per outline point, followed by the caster's
        /// triangle indices multiplied by 3. After BuildSolidOnly it holds the caster indices
        /// unchanged.
        /// </summary>
        short[] indexData;
        int vertexCount; // Both use - vertices from [0, vertexCount)
        int penumbraPrimitiveCount; // how many triangles to draw for the shadow antialiasing (non-indexed triangle list)
        int umbraAndSolidPrimitiveCount; // how many indexed triangles to draw for the shadow caster's umbra and solid shape
        int solidIndexStart; // first index of the solid shape's triangles
        int solidPrimitiveCount;

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        [Conditional("DEBUG")]
        void SetShadowState(bool flag) { }

        [Conditional("DEBUG")]
        void AssertShadowState(bool flag) { }

        /// <summary>
        /// Derives draw ranges from Build's layout. Example for a square with 4 points and 6
        /// geometry indices: 12 vertices give 4 penumbra triangles, and 30 indices give 10 indexed
        /// triangles. The solid range starts at index 24 with 2 triangles, leaving 8 umbra
        /// triangles.
        /// </summary>
        void CountForShadows() {
            vertexCount = vertexData.Length;
            penumbraPrimitiveCount = vertexData.Length / 3;
            umbraAndSolidPrimitiveCount = indexData.Length / 3;
            // vertexData.Length * 2 equals len * 6, the end of the shadow indices, because Build
            // makes three vertices per point.
            solidIndexStart = vertexData.Length * 2;
            solidPrimitiveCount = (indexData.Length - solidIndexStart) / 3;
        }

        /// <summary>
        /// There is no shadow part here, so every indexed triangle is solid and the solid range
        /// starts at 0.
        /// </summary>
        void CountForSolidOnly() {
            vertexCount = vertexData.Length;
            penumbraPrimitiveCount = 0;
            umbraAndSolidPrimitiveCount = indexData.Length / 3;
            solidIndexStart = 0;
            solidPrimitiveCount = umbraAndSolidPrimitiveCount;
        }

        public bool HasSolid { get { return solidPrimitiveCount > 0; } }
        public bool HasUmbra { get { return umbraAndSolidPrimitiveCount - solidPrimitiveCount > 0; } }
        public bool HasPenumbra { get { return penumbraPrimitiveCount > 0; } }
        /// <summary>
        /// True when shadow indices precede the solid ones, and also when there are no index
        /// triangles at all. Save writes this flag so Load can choose the matching Count method.
        /// </summary>
        public bool HasShadow { get { return umbraAndSolidPrimitiveCount == 0 || solidIndexStart > 0; } }
        /// <summary>
        /// Only CountForShadows with a non-empty outline sets solidIndexStart above zero.
        /// </summary>
        public bool IsLightBlocker { get { return solidIndexStart > 0; } }

        /// <summary>
        /// Treats the outline as clockwise.
        /// </summary>
        public static void Build(Vector2[] vertices, int[] geometryIndices, out ShadowResource shadowResource) { Build(vertices, geometryIndices, out shadowResource, true); }
        public static void Build(Vector2[] vertices, int[] geometryIndices, out ShadowResource shadowResource, bool verticesClockwise) {
            shadowResource = new ShadowResource();
            int len = vertices.Length;
            shadowResource.vertexData = new ShadowVertex[len * 3];
            // Six indices per point for its shadow quad, plus the caller's triangle list. Every
            // index is cast to short, so vertex indices up to len*3-1 must fit within 32767.
            shadowResource.indexData = new short[len * 6 + geometryIndices.Length];
            for (int i = 0; i < len; i++) {
                // i     is the vertex we're on,
                // i - 1 is the back vertex,
                // i - 2 is the back "to thin" point,
                // i + 1 is the other vertex,
                // i + 2 is the forward vertex.
                int mod = verticesClockwise ? 1 : -1;
                // Adding len*2 keeps the value non-negative before the modulo, and a false
                // verticesClockwise flips the offsets' sign. Example for len 4, i 0, clockwise:
                // thinBack = (0-2+8)%4 = 2, back = 3, other = 1, forward = 2.
                int thinBack = (i - 2 * mod + len * 2) % len;
                int back = (i - 1 * mod + len * 2) % len;
                int other = (i + 1 * mod + len * 2) % len;
                int forward = (i + 2 * mod + len * 2) % len;
                // Shadow caster shape is not projected
                shadowResource.vertexData[i * 3 + 0] = new ShadowVertex(vertices[i], Vector2.Zero, vertices[back], vertices[other], vertices[forward]);
                // Shadow "wing" vertices
                shadowResource.vertexData[i * 3 + 1] = new ShadowVertex(vertices[i], new Vector2(1, -1), vertices[other], vertices[back], vertices[thinBack]);
                // Compared with the vertex above, the i*3+1 wing swaps Back and Other and uses the
                // thin-back point as Forward.
                shadowResource.vertexData[i * 3 + 2] = new ShadowVertex(vertices[i], new Vector2(1, 1), vertices[back], vertices[other], vertices[forward]);
                // Shadow triangles
                shadowResource.indexData[i * 6 + 0] = (short)(i * 3 + 0);
                shadowResource.indexData[i * 6 + 1] = (short)(i * 3 + 2);
                shadowResource.indexData[i * 6 + 2] = (short)(other * 3 + 0);
                shadowResource.indexData[i * 6 + 3] = (short)(other * 3 + 0);
                shadowResource.indexData[i * 6 + 4] = (short)(i * 3 + 2);
                shadowResource.indexData[i * 6 + 5] = (short)(other * 3 + 1);
            }
            for (int i = 0; i < geometryIndices.Length; i++) {
                // Multiplying by 3 points each caster index at the unprojected vertex i*3 of that
                // outline point.
                shadowResource.indexData[len * 6 + i] = (short)(geometryIndices[i] * 3);
            }
            shadowResource.CountForShadows();
        }

        /// <summary>
        /// Uses the same neighbour rules as Build, but makes one unprojected vertex per point and
        /// copies the caster indices as given, so no shadow range exists.
        /// </summary>
        public static void BuildSolidOnly(Vector2[] vertices, int[] geometryIndices, out ShadowResource shadowResource, bool verticesClockwise) { 
            shadowResource = new ShadowResource();
            int len = vertices.Length;
            shadowResource.vertexData = new ShadowVertex[len];
            shadowResource.indexData = new short[geometryIndices.Length];
            for (int i = 0; i < len; i++) {
                // i     is the vertex we're on,
                // i - 1 is the back vertex,
                // i + 1 is the other vertex,
                // i + 2 is the forward vertex.
                int mod = verticesClockwise ? 1 : -1;
                int back = (i - 1 * mod + len * 2) % len;
                int other = (i + 1 * mod + len * 2) % len;
                int forward = (i + 2 * mod + len * 2) % len;
                // Shadow caster shape is not projected
                shadowResource.vertexData[i] = new ShadowVertex(vertices[i], Vector2.Zero, vertices[back], vertices[other], vertices[forward]);
            }
            for (int i = 0; i < geometryIndices.Length; i++) {
                shadowResource.indexData[i] = (short)geometryIndices[i];
            }
            shadowResource.CountForSolidOnly();
        }

        public void LoadContent(GraphicsDevice device) {
            // Buffers are created only with at least one vertex and one full triangle of indices;
            // otherwise they stay null.
            if (vertexCount > 0 && indexData.Length >= 3) {
                vertexBuffer = new VertexBuffer(device, vertexData.Length * ShadowVertex.SizeInBytes, BufferUsage.WriteOnly);
                vertexBuffer.SetData(vertexData);
                // Two bytes per 16-bit index.
                indexBuffer = new IndexBuffer(device, indexData.Length * 2, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
                indexBuffer.SetData(indexData);
            }
        }

        public void UnloadContent() {
            if (vertexBuffer != null) {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
            if (indexBuffer != null) {
                indexBuffer.Dispose();
                indexBuffer = null;
            }
        }

        public void DrawPenumbra(GraphicsDevice device) {
            if (penumbraPrimitiveCount > 0) {
                device.Vertices[0].SetSource(vertexBuffer, 0, ShadowVertex.SizeInBytes);
                // Non-indexed, so vertices are taken in order three at a time. After Build, each
                // outline point's three vertices form one penumbra triangle.
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, penumbraPrimitiveCount);
            }
        }

        public void DrawUmbraAndSolid(GraphicsDevice device) {
            if (umbraAndSolidPrimitiveCount > 0) {
                device.Vertices[0].SetSource(vertexBuffer, 0, ShadowVertex.SizeInBytes);
                device.Indices = indexBuffer;
                // Draws the whole index list from 0: shadow quads first, then the solid shape.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, umbraAndSolidPrimitiveCount);
            }
        }

        public void DrawUmbra(GraphicsDevice device) {
            if (umbraAndSolidPrimitiveCount - solidPrimitiveCount > 0) {
                device.Vertices[0].SetSource(vertexBuffer, 0, ShadowVertex.SizeInBytes);
                device.Indices = indexBuffer;
                // Starts at index 0 and draws the total minus the solid triangles, so it stops at
                // solidIndexStart, where Build placed the solid shape.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, umbraAndSolidPrimitiveCount - solidPrimitiveCount);
            }
        }

        public void DrawSolid(GraphicsDevice device) {
            if (solidPrimitiveCount > 0) {
                device.Vertices[0].SetSource(vertexBuffer, 0, ShadowVertex.SizeInBytes);
                device.Indices = indexBuffer;
                // Starts at solidIndexStart, so only the caster's own triangles are drawn.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, solidIndexStart, solidPrimitiveCount);
            }
        }

        /// <summary>
        /// Reads in Save's order. The shadow flag is read even when a buffer is missing, which
        /// keeps the reader aligned; in that case the counts are left unchanged.
        /// </summary>
        public void Load(BinaryReader reader, int version) {
            vertexData = ShadowVertex.LoadBuffer(reader, version);
            indexData = BinaryHelper.LoadIndexBuffer(reader, version);
            bool hasShadow = reader.ReadBoolean();
            if (vertexData == null || indexData == null) {
                return;
            }
            if (hasShadow) {
                CountForShadows();
            } else {
                CountForSolidOnly();
            }
        }

        /// <summary>
        /// Writing HasShadow lets Load pick between the two count layouts without storing the
        /// counts themselves.
        /// </summary>
        public void Save(BinaryWriter writer, int version) {
            ShadowVertex.SaveBuffer(vertexData, writer, version);
            BinaryHelper.SaveIndexBuffer(indexData, writer, version);
            writer.Write(HasShadow);
        }
    }

    /// <summary>
    /// Holds a caster outline and triangle list, and builds its ShadowResource from them on every
    /// LoadContent.
    /// </summary>
    public class ShadowCaster {
        public Vector2[] vertices;
        private int[] geometryIndices;
        public ShadowResource shadow;

        public ShadowCaster(Vector2[] vertices, int[] geometryIndices) {
            // Rejects a triangle list that does not consist of whole triangles.
            if (geometryIndices.Length % 3 != 0) {
                throw new ArgumentException("geometryIndices.Length must be divisible by 3.");
            }
            this.vertices = vertices;
            this.geometryIndices = geometryIndices;
        }

        public void LoadContent(GraphicsDevice device) {
            // Uses the clockwise Build overload, so the vertices are taken as clockwise.
            ShadowResource.Build(vertices, geometryIndices, out shadow);
            shadow.LoadContent(device);
        }

        public void UnloadContent() {
            shadow.UnloadContent();
        }

        public void DrawPenumbra(GraphicsDevice device) { shadow.DrawPenumbra(device); }
        public void DrawUmbraAndSolid(GraphicsDevice device) { shadow.DrawUmbraAndSolid(device); }
        public void DrawUmbra(GraphicsDevice device) { shadow.DrawUmbra(device); }
        public void DrawSolid(GraphicsDevice device) { shadow.DrawSolid(device); }
    }
}
