// Stand-in for Android.Graphics and .Graphics.Drawables (Mono.Android): colours, a 3x3 transform matrix, surface textures, pixel formats and colour drawables.
using Android.Media;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public enum Format
    {
        Rgba8888 = 1,
    }

    /// <summary>
    /// An affine transform kept as scale and translation, which is all the renderers set.
    /// </summary>
    public class Matrix
    {
        public float ScaleX { get; private set; } = 1;

        public float ScaleY { get; private set; } = 1;

        public float TranslateX { get; private set; }

        public float TranslateY { get; private set; }

        public void Set(Matrix src)
        {
            ScaleX = src.ScaleX;
            ScaleY = src.ScaleY;
            TranslateX = src.TranslateX;
            TranslateY = src.TranslateY;
        }

        public void SetScale(float sx, float sy)
        {
            ScaleX = sx;
            ScaleY = sy;
            TranslateX = 0;
            TranslateY = 0;
        }

        public bool PostTranslate(float dx, float dy)
        {
            TranslateX += dx;
            TranslateY += dy;
            return true;
        }
    }

    public class SurfaceTexture
    {
        /// <summary>
        /// The texture name is ignored and no OpenGL texture is attached, as Android would do; the
        /// object only records which player outputs to it.
        /// </summary>
        public SurfaceTexture(int texName)
        {
        }

        internal MediaPlayer Player { get; set; }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
