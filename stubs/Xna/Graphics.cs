// Stand-in for XNA 3.1, which no registry serves: the graphics surface. Nothing is rendered;
// states and buffers keep what the game writes, and SpriteBatch and ModelMesh.Draw tell Screen
// what was drawn.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    #region Enums

    public enum Blend { Zero, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor, BlendFactor, InverseBlendFactor }
    public enum BlendFunction { Add, Subtract, ReverseSubtract, Min, Max }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum FillMode { Point, WireFrame, Solid }
    public enum TextureFilter { None, Point, Linear, Anisotropic }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum SurfaceFormat { Color, Rgba64, Single, Unknown }
    public enum MultiSampleType { None, NonMaskable, TwoSamples, FourSamples }
    public enum BufferUsage { None, Points, WriteOnly }
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, Tangent, Binormal, PointSize, BlendIndices, BlendWeight }

    #endregion

    public struct Color : IEquatable<Color>
    {
        private byte m_r, m_g, m_b, m_a;

        public Color(byte r, byte g, byte b) { m_r = r; m_g = g; m_b = b; m_a = 255; }
        public Color(byte r, byte g, byte b, byte a) { m_r = r; m_g = g; m_b = b; m_a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { m_r = ToByte(r); m_g = ToByte(g); m_b = ToByte(b); m_a = ToByte(a); }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z, 1f) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }

        private static byte ToByte(float f)
        {
            f = f < 0 ? 0 : (f > 1 ? 1 : f);
            return (byte)Math.Round(f * 255f);
        }

        public byte R { get { return m_r; } set { m_r = value; } }
        public byte G { get { return m_g; } set { m_g = value; } }
        public byte B { get { return m_b; } set { m_b = value; } }
        public byte A { get { return m_a; } set { m_a = value; } }

        public Vector3 ToVector3() { return new Vector3(m_r / 255f, m_g / 255f, m_b / 255f); }
        public Vector4 ToVector4() { return new Vector4(m_r / 255f, m_g / 255f, m_b / 255f, m_a / 255f); }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color DarkRed { get { return new Color(139, 0, 0); } }

        public static bool operator ==(Color a, Color b) { return a.m_r == b.m_r && a.m_g == b.m_g && a.m_b == b.m_b && a.m_a == b.m_a; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return HashCode.Combine(m_r, m_g, m_b, m_a); }
        public override string ToString() { return "{R:" + m_r + " G:" + m_g + " B:" + m_b + " A:" + m_a + "}"; }
    }

    #region Device and states

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    public class DisplayMode
    {
        /// <summary>
        /// Always reports SurfaceFormat.Color, where XNA reports the adapter's current display
        /// format.
        /// </summary>
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public Color BlendFactor { get; set; }
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
        public float DepthBias { get; set; }
    }

    public class SamplerState
    {
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] m_aStates = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < m_aStates.Length; i++)
                m_aStates[i] = new SamplerState { MagFilter = TextureFilter.Linear, MinFilter = TextureFilter.Linear, MipFilter = TextureFilter.Linear };
        }

        public SamplerState this[int index] { get { return m_aStates[index]; } }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] m_aStreams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };

        public VertexStream this[int index] { get { return m_aStreams[index]; } }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice(PresentationParameters pp)
        {
            PresentationParameters = pp;
            Viewport = new Viewport { Width = pp.BackBufferWidth, Height = pp.BackBufferHeight };
            RenderState = new RenderState { DepthBufferEnable = true, DepthBufferWriteEnable = true, CullMode = CullMode.CullCounterClockwiseFace, FillMode = FillMode.Solid, SourceBlend = Blend.One, DestinationBlend = Blend.Zero, BlendFactor = Color.White };
            SamplerStates = new SamplerStateCollection();
            Vertices = new VertexStreamCollection();
            DisplayMode = new DisplayMode();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DisplayMode DisplayMode { get; private set; }

        /// <summary>
        /// Clearing, setting render targets and the Draw*Primitives calls do nothing and tell
        /// Screen nothing, where XNA renders them. Only SpriteBatch and ModelMesh.Draw leave a
        /// record.
        /// </summary>
        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void SetRenderTarget(int index, RenderTarget2D target) { }
        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertices, int offset, int count) where T : struct { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int numVertices, int[] indices, int indexOffset, int primitiveCount) where T : struct { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int numVertices, short[] indices, int indexOffset, int primitiveCount) where T : struct { }
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
    }

    #endregion

    #region Vertices and buffers

    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method, VertexElementUsage usage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = format;
            VertexElementMethod = method;
            VertexElementUsage = usage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements)
        {
            Elements = elements;
        }

        public VertexElement[] Elements { get; private set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
        public const int SizeInBytes = 16;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
        public const int SizeInBytes = 24;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
        public const int SizeInBytes = 32;
    }

    /// <summary>Bytes that SetData writes and GetData reads back.</summary>
    public abstract class GraphicsBuffer
    {
        protected byte[] m_aData;

        protected GraphicsBuffer(int sizeInBytes)
        {
            m_aData = new byte[sizeInBytes];
        }

        public int SizeInBytes { get { return m_aData.Length; } }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, data, 0, data.Length, Marshal.SizeOf<T>());
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            for (int i = 0; i < elementCount; i++)
            {
                ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, startIndex + i, 1));
                bytes.CopyTo(new Span<byte>(m_aData, offsetInBytes + i * stride, size));
            }
        }

        /// <summary>
        /// Reads the bytes back from the start of the buffer even when the buffer was created
        /// WriteOnly, which XNA refuses with an exception.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            int count = Math.Min(data.Length, m_aData.Length / size);
            new ReadOnlySpan<byte>(m_aData, 0, count * size).CopyTo(MemoryMarshal.AsBytes(new Span<T>(data, 0, count)));
        }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage)
            : base(sizeInBytes)
        {
        }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(GraphicsDevice device, Type indexType, int elementCount, BufferUsage usage)
            : base(elementCount * (indexType == typeof(short) || indexType == typeof(ushort) ? 2 : 4))
        {
            IndexElementSize = indexType == typeof(short) || indexType == typeof(ushort) ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits;
        }

        public IndexElementSize IndexElementSize { get; private set; }
    }

    #endregion

    #region Textures, fonts and sprites

    public abstract class GraphicsResource
    {
        public string Name { get; set; }
    }

    public class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Only the size is kept: the device is ignored and the texture holds no pixels, unlike an
        /// XNA texture.
        /// </summary>
        public Texture2D(GraphicsDevice device, int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class Texture3D : Texture
    {
    }

    public class RenderTarget2D
    {
        private readonly Texture2D m_texture;

        /// <summary>
        /// Levels, format, multisampling and quality are ignored, and nothing is ever drawn into
        /// the texture, so GetTexture gives a blank texture of the given size.
        /// </summary>
        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format, MultiSampleType multiSample, int quality)
        {
            m_texture = new Texture2D(device, width, height) { Name = "rendertarget" };
        }

        public Texture2D GetTexture() { return m_texture; }
    }

    /// <summary>A blank font: every character has the same width, every line the same height.</summary>
    public class SpriteFont
    {
        public const float CharWidth = 16;

        public SpriteFont()
        {
            LineSpacing = 32;
        }

        public int LineSpacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            // Widths come from CharWidth times the length of the longest line, not from the glyphs
            // as in XNA, and each line adds one LineSpacing of height. For example, "ab\ncde"
            // measures 3 × 16 = 48 wide and 2 × 32 = 64 high.
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice device)
        {
            GraphicsDevice = device;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Begin and End do nothing and keep no state, so Draw works even outside a Begin/End pair,
        /// which XNA rejects with an exception.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        /// <summary>
        /// Every Draw overload reports only the texture, its top-left position and the source
        /// rectangle. Color, rotation, origin, scale, effects and depth are ignored, and a
        /// destination rectangle passes on only its X and Y.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Screen.Sprite(texture, position, null);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Screen.Sprite(texture, position, sourceRectangle);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Screen.Sprite(texture, position, sourceRectangle);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Screen.Sprite(texture, position, sourceRectangle);
        }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Screen.Sprite(texture, new Vector2(destination.X, destination.Y), null);
        }

        public void Draw(Texture2D texture, Rectangle destination, Rectangle? sourceRectangle, Color color)
        {
            Screen.Sprite(texture, new Vector2(destination.X, destination.Y), sourceRectangle);
        }

        /// <summary>
        /// Only the text, position and color reach Screen; the font, rotation, origin, scale and
        /// depth are dropped.
        /// </summary>
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            Screen.Text(text, position, color);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Screen.Text(text, position, color);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Screen.Text(text, position, color);
        }
    }

    #endregion

    #region Effects

    /// <summary>Keeps the value last set, so that GetValue* reads it back.</summary>
    public class EffectParameter
    {
        private object m_value;

        public EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void SetValue(float value) { m_value = value; }
        public void SetValue(Vector2 value) { m_value = value; }
        public void SetValue(Vector3 value) { m_value = value; }
        public void SetValue(Vector4 value) { m_value = value; }
        public void SetValue(Matrix value) { m_value = value; }
        public void SetValue(Matrix[] value) { m_value = value; }
        public void SetValue(Texture value) { m_value = value; }

        public float GetValueSingle() { return m_value is float ? (float)m_value : 0f; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> m_parameters = new Dictionary<string, EffectParameter>();

        /// <summary>Any name is answered: the blank effect holds every parameter the game asks for.</summary>
        public EffectParameter this[string name]
        {
            // A name the effect lacks gets a fresh parameter, which is kept for later reads, where
            // XNA returns null.
            get
            {
                EffectParameter p;
                if (!m_parameters.TryGetValue(name, out p))
                {
                    p = new EffectParameter(name);
                    m_parameters[name] = p;
                }
                return p;
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection
    {
        private readonly EffectPass m_pass = new EffectPass();

        /// <summary>
        /// Every technique has exactly one pass, whatever the effect file holds.
        /// </summary>
        public int Count { get { return 1; } }
        public EffectPass this[int index] { get { return m_pass; } }
    }

    public class EffectTechnique
    {
        public EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection();
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectTechniqueCollection
    {
        private readonly Dictionary<string, EffectTechnique> m_techniques = new Dictionary<string, EffectTechnique>();

        /// <summary>
        /// Any technique name gives a technique, created on first use, where XNA returns null for
        /// an unknown name.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique t;
                if (!m_techniques.TryGetValue(name, out t))
                {
                    t = new EffectTechnique(name);
                    m_techniques[name] = t;
                }
                return t;
            }
        }
    }

    public class Effect : GraphicsResource
    {
        public Effect(GraphicsDevice device)
        {
            GraphicsDevice = device;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            // The blank effect starts on a technique named Default, which it creates itself; XNA
            // starts on the file's first technique.
            CurrentTechnique = Techniques["Default"];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }
    }

    #endregion

    #region Models

    public class ModelBone
    {
        public ModelBone()
        {
            Transform = Matrix.Identity;
        }

        public Matrix Transform { get; set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        internal ModelMesh(Model model)
        {
            Model = model;
            MeshParts = new List<ModelMeshPart>();
        }

        internal Model Model { get; private set; }
        public ModelBone ParentBone { get; set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
        public VertexBuffer VertexBuffer { get; set; }
        public IndexBuffer IndexBuffer { get; set; }

        /// <summary>
        /// Tells Screen only the model's name: the mesh parts' effects are not applied and nothing
        /// is drawn, unlike XNA, which draws each part with its effect.
        /// </summary>
        public void Draw()
        {
            Screen.Model(Model.Name);
        }
    }

    public class Model : GraphicsResource
    {
        public Model()
        {
            Meshes = new List<ModelMesh>();
        }

        public List<ModelMesh> Meshes { get; private set; }
        public object Tag { get; set; }
    }

    #endregion
}
