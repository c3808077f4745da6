// Stand-in for Android.Graphics (Bitmap, BitmapFactory, Canvas, Paint, Color, Rect, SurfaceTexture) over System.Drawing.
using System;
using System.IO;
using System.Linq;
using D = System.Drawing;
using DI = System.Drawing.Imaging;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R, G, B, A;
        public static Color Red => new Color(255, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color LightGray => new Color(211, 211, 211);
        internal D.Color Gdi => D.Color.FromArgb(A, R, G, B);
    }
    public class Rect
    {
        /// <summary>
        /// The coordinates are discarded in this stub, unlike Android's Rect, which keeps left,
        /// top, right and bottom.
        /// </summary>
        public Rect(int left, int top, int right, int bottom) { }
    }
    public enum ImageFormatType { Jpeg = 256 }
    public class ColorSpace : Java.Lang.Object { }
    public class SurfaceTexture : Java.Lang.Object
    {
        internal Android.Hardware.Camera Preview;
    }
    public class Bitmap : Java.Lang.Object
    {
        internal readonly D.Bitmap Image;
        internal Bitmap(D.Bitmap image) { Image = image; }
        public int Width => Image.Width;
        public int Height => Image.Height;
        public int GetPixel(int x, int y) { return Image.GetPixel(x, y).ToArgb(); }
        public static implicit operator D.Bitmap(Bitmap b) { return b?.Image; }
        /// <summary>
        /// Only ARGB_8888 exists in this stub, where Android offers several configs.
        /// </summary>
        public sealed class Config { public static readonly Config Argb8888 = new Config(); }
        public sealed class CompressFormat
        {
            internal DI.ImageFormat Format;
            public static readonly CompressFormat Png = new CompressFormat { Format = DI.ImageFormat.Png };
            public static readonly CompressFormat Jpeg = new CompressFormat { Format = DI.ImageFormat.Jpeg };
        }
        /// <summary>
        /// The config is ignored in this stub and every bitmap is 32-bit ARGB, whereas Android
        /// allocates the format the config names.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(new D.Bitmap(width, height, DI.PixelFormat.Format32bppArgb));
        }
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return new Bitmap(source.Image.Clone(new D.Rectangle(x, y, width, height), DI.PixelFormat.Format32bppArgb));
        }
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var b = new D.Bitmap(dstWidth, dstHeight, DI.PixelFormat.Format32bppArgb);
            using (var g = D.Graphics.FromImage(b))
            {
                g.InterpolationMode = filter ? D.Drawing2D.InterpolationMode.HighQualityBilinear : D.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = D.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(src.Image, 0, 0, dstWidth, dstHeight);
            }
            return new Bitmap(b);
        }
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format != CompressFormat.Jpeg)
            {
                Image.Save(stream, format.Format);
                return true;
            }
            var p = new DI.EncoderParameters(1);
            p.Param[0] = new DI.EncoderParameter(DI.Encoder.Quality, (long)quality);
            Image.Save(stream, DI.ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == DI.ImageFormat.Jpeg.Guid), p);
            return true;
        }
    }
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
        public static Bitmap DecodeStream(Stream stream, Rect outPadding = null, Options opts = null)
        {
            D.Bitmap b;
            try
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                ms.Position = 0;
                using (var img = new D.Bitmap(ms))
                {
                    if (opts != null && opts.InJustDecodeBounds)
                    {
                        opts.OutWidth = img.Width;
                        opts.OutHeight = img.Height;
                        return null;
                    }
                    // A sample size is rounded down to a power of 2; each side is divided by it.
                    int sample = 1;
                    while (opts != null && sample * 2 <= opts.InSampleSize)
                        sample *= 2;
                    b = new D.Bitmap(img, Math.Max(1, img.Width / sample), Math.Max(1, img.Height / sample));
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (opts != null) { opts.OutWidth = b.Width; opts.OutHeight = b.Height; }
            return new Bitmap(b);
        }
        public static Bitmap DecodeFile(string pathName, Options opts = null)
        {
            var path = new Java.IO.File(pathName).AbsolutePath;
            if (!File.Exists(path))
                return null;
            using (var s = File.OpenRead(path))
                return DecodeStream(s, null, opts);
        }
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var dir = Path.Combine(Android.Host.Device.AppDir, "Resources");
            var name = Android.Host.Device.NameOf("Drawable", id);
            return DecodeFile(Path.Combine(dir, name != null ? "drawable" : "mipmap", (name ?? Android.Host.Device.NameOf("Mipmap", id)) + ".png"));
        }
    }
    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
    }
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap bitmap;
        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }
        public void DrawColor(Color color)
        {
            using (var g = D.Graphics.FromImage(bitmap.Image))
                g.Clear(color.Gdi);
        }
        // y is the text's baseline, as on Android.
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var g = D.Graphics.FromImage(bitmap.Image))
            using (var font = new D.Font(D.FontFamily.GenericSansSerif, paint.TextSize, D.GraphicsUnit.Pixel))
            using (var brush = new D.SolidBrush(paint.Color.Gdi))
            {
                float ascent = paint.TextSize * font.FontFamily.GetCellAscent(D.FontStyle.Regular) / font.FontFamily.GetEmHeight(D.FontStyle.Regular);
                g.TextRenderingHint = D.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                g.DrawString(text, font, brush, x, y - ascent, D.StringFormat.GenericTypographic);
            }
        }
    }
}
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
    /// <summary>
    /// The color is dropped in this stub, unlike Android's ColorDrawable, which keeps it and draws
    /// it.
    /// </summary>
    public class ColorDrawable : Drawable { public ColorDrawable(Android.Graphics.Color color) { } }
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; }
        public Android.Graphics.Bitmap Bitmap { get; }
    }
}
namespace Android.Graphics.Pdf { class Empty { } }
