// Stand-in for Android's camera (Android.Hardware.Camera, Camera2) and TextureView: the camera sees <DataDir>/camera.png.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Host;
using D = System.Drawing;

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        static readonly object gate = new object();
        static D.Bitmap picture;
        static bool torch;
        bool lit, previewing;
        SurfaceTexture texture;

        internal static void Reset() { picture = null; torch = false; }
        public static void DevicePictureChanged() { lock (gate) picture = null; }
        // What the camera sees now, or null when there is no camera.png.
        internal static D.Bitmap Picture
        {
            get
            {
                lock (gate)
                {
                    var path = System.IO.Path.Combine(Device.DataDir, "camera.png");
                    if (picture == null && File.Exists(path))
                    {
                        using (var img = new D.Bitmap(new MemoryStream(File.ReadAllBytes(path))))
                            picture = new D.Bitmap(img);
                    }
                    return picture;
                }
            }
        }
        static void Torch(bool on)
        {
            if (torch != on)
                Device.Print("[camera] torch " + (on ? "on" : "off"));
            torch = on;
        }

        Parameters parameters = new Parameters();
        public static Camera Open(int cameraId)
        {
            if (!Device.Granted(Android.Manifest.Permission.Camera))
                throw new InvalidOperationException("Fail to connect to camera service");
            return new Camera();
        }
        public Parameters GetParameters() { return parameters; }
        public void SetParameters(Parameters p)
        {
            parameters = p;
            lit = p.FlashMode == Parameters.FlashModeTorch;
            Torch(lit);
        }
        /// <summary>
        /// The orientation is ignored in this stub, unlike Android, which rotates the preview by
        /// it.
        /// </summary>
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewTexture(SurfaceTexture surfaceTexture) { texture = surfaceTexture; }
        public void StartPreview()
        {
            previewing = true;
            if (texture != null)
                texture.Preview = this;
        }
        public void AutoFocus(IAutoFocusCallback cb) { Device.Post(() => cb.OnAutoFocus(previewing, this)); }
        public void Release()
        {
            previewing = false;
            if (texture != null && texture.Preview == this)
                texture.Preview = null;
            if (lit)
                Torch(false);
            lit = false;
        }

        public interface IAutoFocusCallback
        {
            void OnAutoFocus(bool success, Camera camera);
        }
        public class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }
            public int Width, Height;
        }
        public class Parameters : Java.Lang.Object
        {
            public const string FlashModeTorch = "torch";
            public string FocusMode { get; set; } = "auto";
            public string FlashMode { get; set; } = "off";
            public ImageFormatType PictureFormat { get; set; } = ImageFormatType.Jpeg;
            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
            public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
            /// <summary>
            /// The size is ignored in this stub, unlike Android, which stores it in the parameters
            /// for pictures taken later.
            /// </summary>
            public void SetPictureSize(int width, int height) { }
            /// <summary>
            /// The size is ignored in this stub, unlike Android, which stores it in the parameters
            /// for the preview.
            /// </summary>
            public void SetPreviewSize(int width, int height) { }
        }
    }
}
namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object { }
}
namespace Android.Hardware.Camera2.Params { class Empty { } }
namespace Android.Views
{
    public class TextureView : View
    {
        public TextureView(Context context) : base(context) { }
        public SurfaceTexture SurfaceTexture { get; private set; }
        public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;
        public event EventHandler<SurfaceTextureDestroyedEventArgs> SurfaceTextureDestroyed;

        internal override void OnShown()
        {
            if (SurfaceTexture != null)
                return;
            SurfaceTexture = new SurfaceTexture();
            // The event arguments carry no surface, width or height here, unlike Android, whose
            // available callback passes all three.
            SurfaceTextureAvailable?.Invoke(this, new SurfaceTextureAvailableEventArgs());
        }
        internal override void OnHidden()
        {
            if (SurfaceTexture == null)
                return;
            SurfaceTexture = null;
            SurfaceTextureDestroyed?.Invoke(this, new SurfaceTextureDestroyedEventArgs());
        }
        // While a camera preview runs on the surface: the camera's picture fitted into width x height on white; else a blank bitmap.
        public Bitmap GetBitmap(int width, int height)
        {
            // Without a running preview this stub still returns a blank bitmap, unlike Android's
            // getBitmap, which returns null while the surface is not available.
            var b = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var pic = SurfaceTexture?.Preview != null ? Android.Hardware.Camera.Picture : null;
            if (pic == null)
                return b;
            using (var g = D.Graphics.FromImage(b.Image))
            {
                g.Clear(D.Color.White);
                float r = Math.Min(width * 1f / pic.Width, height * 1f / pic.Height);
                float w = pic.Width * r, h = pic.Height * r;
                g.DrawImage(pic, (width - w) / 2, (height - h) / 2, w, h);
            }
            return b;
        }

        public class SurfaceTextureAvailableEventArgs : EventArgs { }
        public class SurfaceTextureDestroyedEventArgs : EventArgs { }
    }
}
