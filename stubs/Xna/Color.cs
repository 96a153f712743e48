// Stand-in for the Microsoft XNA Framework 3.1 (Graphics.Color): a packed ARGB colour with real arithmetic.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Unlike XNA's Color, this stub defines no == or != operator and no Equals override, so
    /// colours compare only by the default field-by-field struct equality.
    /// </summary>
    public struct Color
    {
        uint packedValue;

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public Color(Color rgb, float alpha) : this(rgb.R, rgb.G, rgb.B, ToByte(alpha)) { }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public byte A { get { return (byte)(packedValue >> 24); } set { Set(24, value); } }
        public byte R { get { return (byte)(packedValue >> 16); } set { Set(16, value); } }
        public byte G { get { return (byte)(packedValue >> 8); } set { Set(8, value); } }
        public byte B { get { return (byte)packedValue; } set { Set(0, value); } }

        void Set(int shift, byte value)
        {
            packedValue = (packedValue & ~(0xFFu << shift)) | ((uint)value << shift);
        }

        static byte ToByte(float value)
        {
            return (byte)(MathHelper.Clamp(value, 0, 1) * 255 + 0.5f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public static Color Lerp(Color a, Color b, float amount)
        {
            return new Color((byte)MathHelper.Lerp(a.R, b.R, amount), (byte)MathHelper.Lerp(a.G, b.G, amount),
                (byte)MathHelper.Lerp(a.B, b.B, amount), (byte)MathHelper.Lerp(a.A, b.A, amount));
        }

        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }
}
