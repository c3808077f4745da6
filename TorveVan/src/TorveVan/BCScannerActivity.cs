/*
 * Shows the camera preview in a TextureView, repeatedly grabs bitmaps of it and decodes barcodes
 * from them with ZXing. On a hit it sends the text to the JavaScript function named by the
 * "JsCallBack" intent extra and closes. The camera opens only once permission is granted and the
 * surface texture exists, through either SurfaceTextureAvailable or the permission result. Two
 * background threads share the StartScanning flag: one asks for autofocus every three seconds, and
 * the other grabs a preview bitmap on the UI thread and decodes it roughly every 100 ms. The flash
 * button suspends both threads, toggles FlashState and reopens the camera, which resumes them.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using AlertDialog = Android.App.AlertDialog;
using Android.Hardware;
using Android.Support.V4.App;
using Android.Content.PM;
using ZXing;
using ZXing.OneD;
using ZXing.QrCode;
using System.Threading;
using Java.Util.Concurrent;
using Result = ZXing.Result;
using Android.Speech.Tts;
using com.torvevan.inkstone;
using Newtonsoft.Json;

namespace Torvevan
{
    [Activity(Label = "扫一扫", Theme = "@style/MyTheme.ScanCode")]                
    public class BCScannerActivity : Activity
    {

         
        Android.Hardware.Camera2.CameraManager cm;

        TextureView tvPreview = null;
        /// <summary>
        /// The open camera; InitializeCamera replaces it and TvPreview_SurfaceTextureDestroyed
        /// releases it.
        /// </summary>
        Android.Hardware.Camera camera = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_scanner);

          

            tvPreview = FindViewById<TextureView>(Resource.Id.tvPreview);
           
            btnFlash = FindViewById<ImageView>(Resource.Id.btnFlash);
            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            tvPreview.SurfaceTextureDestroyed += TvPreview_SurfaceTextureDestroyed;
            tvPreview.SurfaceTextureAvailable += TvPreview_SurfaceTextureAvailable;



            // GetStringExtra yields null when the extra is absent; the value is only used when a
            // code is decoded.
            JsCallback = this.Intent.GetStringExtra("JsCallBack") ;

          



            Logs.Log("JS Callback:" + JsCallback);

            btnBack.Click += BtnBack_Click;
            btnFlash.Click += BtnFlash_Click;
            tvPreview.Click += TvPreview_Click;

            // When permission is already granted, the camera opens as soon as the surface texture
            // becomes available.
            Android.Content.PM.Permission checkSelfPermission = PackageManager.CheckPermission(Android.Manifest.Permission.Camera, PackageName);

            if (checkSelfPermission == Android.Content.PM.Permission.Granted)
            {
                CameraPermission = true;
            }
            else
            {
                // Otherwise a worker thread waits one second and then posts the request to the UI
                // thread; the answer arrives in OnRequestPermissionsResult with request code 2011.
                Thread th = new Thread(() =>
                {
                    Thread.Sleep(1000);
                    RunOnUiThread(() =>
                    {

                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, 2011);
                    });

                });
                th.Start();
            }
        }

        private void TvPreview_Click(object sender, EventArgs e)
        {

            // A tap on the preview asks for a fresh autofocus, in addition to the timed requests
            // from CaptureImage.
            if (camera != null)
                camera.AutoFocus(AFC);
        }

        private void TvPreview_SurfaceTextureAvailable(object sender, TextureView.SurfaceTextureAvailableEventArgs e)
        {

            // The surface can appear before permission is granted; in that case the camera is
            // opened from OnRequestPermissionsResult instead.
            if (CameraPermission)
            {
                InitializeCamera() ;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            //获取权限后处理
            if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)   
            {
                // Only the first result is checked, since the request asks for the camera
                // permission alone.
                CameraPermission = true;
                InitializeCamera();
             
            }
        }

        /// <summary>
        /// Clearing StartScanning lets both worker loops leave on their next check.
        /// </summary>
        private void TvPreview_SurfaceTextureDestroyed(object sender, TextureView.SurfaceTextureDestroyedEventArgs e)
        {

            // 停止
            StartScanning = false;
            if (camera != null)
            {
             
                camera.Release();
            }
        }


        

        /// <summary>
        /// Set once camera permission is known to be granted; until then the surface callback does
        /// not open the camera.
        /// </summary>
        bool CameraPermission = false;
        /// <summary>
        /// Whether the torch is on; InitializeCamera reads it when it builds the camera parameters.
        /// </summary>
        bool FlashState = false;
        ImageView btnFlash = null;
        private void BtnFlash_Click(object sender, EventArgs e)
        {
            // The workers pause while the camera is reopened with the new flash mode. Before
            // InitializeCamera has run there are no workers yet, and it creates them.
            thd?.Suspend();
            thdCapture?.Suspend();


            // Toggled before the camera is reopened so the new instance gets the new mode, and the
            // icon switches between the two drawables to match.
            FlashState = !FlashState;

            if (FlashState) btnFlash.SetImageBitmap(BitmapFactory.DecodeResource(Resources, Resource.Drawable.flashopened));
            else btnFlash.SetImageBitmap(BitmapFactory.DecodeResource(Resources, Resource.Drawable.flashopen));

            InitializeCamera();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {  
            // Clearing the flag lets both worker loops end on their next check after the activity
            // finishes.
            StartScanning = false;
            Finish();
        }

        /// <summary>
        /// Size in pixels of the bitmaps taken from the preview for decoding; InitializeCamera sets
        /// it and ScanningBarCode reads it.
        /// </summary>
        System.Drawing.Size CSize = System.Drawing.Size.Empty;
        AutoFocusCallBack AFC = new AutoFocusCallBack();
        /// <summary>
        /// thdCapture runs CaptureImage and thd runs ScanningBarCode.
        /// </summary>
        Thread thdCapture = null, thd = null;
        /// <summary>
        /// Shared stop flag for both loops; it is cleared on back, on surface destruction and after
        /// a successful decode.
        /// </summary>
        bool StartScanning = true;



        /// <summary>
        /// Opens camera 0 from scratch and releases any earlier instance first. It sets the preview
        /// and picture sizes and binds the preview to tvPreview. It starts the two worker threads
        /// when none are running and resumes them after the flash button suspended them.
        /// </summary>
        private void InitializeCamera()
        {

            try
            {
          
                

                // Release any existing camera first.
                if (camera != null)
                {
                    camera.Release();
                    camera.Dispose();
                }

                // Open throws if the camera cannot be opened, which lands in the catch below and
                // shows the toast.
                camera = Android.Hardware.Camera.Open(0);

                Android.Hardware.Camera.Parameters parameters = camera.GetParameters();

                parameters.FocusMode = "auto";
                // 设置闪光灯模式
                if (FlashState) parameters.FlashMode = Android.Hardware.Camera.Parameters.FlashModeTorch;





                Android.Views.Display display = Window.WindowManager.DefaultDisplay;


                // 设置照片的格式

                parameters.PictureFormat = ImageFormatType.Jpeg;







                // The first and last supported sizes are compared and the wider one is kept, so
                // the result does not depend on the order of the list.
                Android.Hardware.Camera.Size previewSize = parameters.SupportedPreviewSizes[0];
                Android.Hardware.Camera.Size snapshotSize = parameters.SupportedPictureSizes[0];
                Android.Hardware.Camera.Size MAXsnapshotSize = parameters.SupportedPictureSizes[parameters.SupportedPictureSizes.Count - 1];

                Android.Hardware.Camera.Size MAXpreviewSize = parameters.SupportedPreviewSizes[parameters.SupportedPreviewSizes.Count - 1];

                if (MAXsnapshotSize.Width > snapshotSize.Width) snapshotSize = MAXsnapshotSize;
                if (MAXpreviewSize.Width > previewSize.Width) previewSize = MAXpreviewSize;

                // If a later step throws before the final size is computed, CSize keeps this
                // 800x600 value.
                CSize = new System.Drawing.Size(800, 600);

                // 获取最佳预览大小
                foreach (Android.Hardware.Camera.Size s in parameters.SupportedPreviewSizes)
                {
                    // A preview size equal to the display with width and height swapped is
                    // preferred, because the preview is shown rotated by 90 degrees; if none
                    // matches, the wider size chosen above stays.
                    if (s.Width == display.Height && s.Height == display.Width)
                    {
                        previewSize = s;
                        break;
                    }
                }






                // w and h are preview-to-display ratios with the axes swapped for the rotation,
                // and the smaller one is used so the scaled view covers the display both ways. For
                // example, a 1920x1080 preview on a 1080x2160 display gives w ≈ 0.889 and h = 1,
                // so r ≈ 0.889, nw = 2160 and nh = 1215.
                float w = (previewSize.Width * 1.0f / display.Height);
                float h = previewSize.Height * 1.0f / display.Width;

                float r = h;
                if (r > w) r = w;

                int nw = Convert.ToInt32(previewSize.Width / r);
                int nh = Convert.ToInt32(previewSize.Height / r);
                // Layout takes left, top, right, bottom, so the view is nh wide and nw tall,
                // matching the rotated preview.
                tvPreview.Layout(0, 0, nh, nw);


                // Rescales so the grabbed bitmap is 720 pixels wide; in the example r = 720/1215,
                // giving 720x1280.
                r = 720f / nh;
                nh = Convert.ToInt32(nh * r);
                nw = Convert.ToInt32(nw * r);



                
                // Width nh by height nw, the portrait orientation of the rotated preview.
                CSize = new System.Drawing.Size(nh, nw);
             

                parameters.SetPictureSize(snapshotSize.Width, snapshotSize.Height);
                parameters.SetPreviewSize(previewSize.Width, previewSize.Height);

                // 设置PreviewDisplay的方向，效果就是将捕获的画面旋转多少度显示
                camera.SetDisplayOrientation(90);

                camera.SetParameters(parameters); //有的手机上这么一行代码会报错，在Catch里边弹出个提示
             

                // Set the TextureView as the Camera's display.
                camera.SetPreviewTexture(tvPreview.SurfaceTexture);
                // Start the Camera preview.
                camera.StartPreview();
                // First focus right after the preview starts; CaptureImage repeats this later.
                camera.AutoFocus(AFC);

                // 开启扫码线程
                if (thdCapture == null || !StartScanning)
                {
                    // The threads are created on the first call and again after the surface was
                    // destroyed, which ended them; the flash button's call resumes the suspended pair.
                    StartScanning = true;
                    thdCapture = new Thread(CaptureImage);
                    thdCapture.IsBackground = true;
                    thdCapture.Start();

                    thd = new Thread(ScanningBarCode);
                    thd.IsBackground = true;
                    thd.Start();

                }
                else
                {
                    thdCapture.Resume();

                    thd.Resume();
                }

                StartScanning = true;








            }
            catch (Exception)
            {
                // Any failure above, including Open or SetParameters, only shows this toast, and
                // if it happens before the thread step, no worker threads are started or resumed.
                Android.Widget.Toast.MakeText(this, "相机初始化失败！", ToastLength.Long).Show();
            }
        }


        /// <summary>
        /// Asks for autofocus every three seconds while StartScanning holds; exceptions, such as
        /// those from calls on a released camera, are swallowed so the loop keeps running.
        /// </summary>
        private void CaptureImage()
        {

            while (this.StartScanning)
            {
                try
                {
                    if (camera != null)
                        camera.AutoFocus(AFC);

                    System.Threading.Thread.Sleep(3000);

                }
                catch (Exception)
                {
                }


            }


        }

        /// <summary>
        /// Latest preview bitmap; it is written on the UI thread and read by the ScanningBarCode
        /// thread.
        /// </summary>
        Android.Graphics.Bitmap CBitmap = null;

        /// <summary>
        /// Handoff flag: the UI thread sets it to 2 after grabbing a bitmap, and the worker decodes
        /// only when it sees 2, resetting it to 0 first.
        /// </summary>
        public int focused = 0;
        Result result = null;
        BarcodeReader br = new BarcodeReader();
        /// <summary>
        /// Each pass posts a bitmap grab to the UI thread, because the TextureView is read there,
        /// and then decodes CBitmap if a grab has completed. RunOnUiThread does not wait, so a pass
        /// can decode a bitmap grabbed in an earlier pass or find nothing new.
        /// </summary>
        private void ScanningBarCode()
        {


            while (this.StartScanning)
            {
                RunOnUiThread(() =>
                {
                  



                    try
                    {
                        System.GC.Collect();
                     
                       

                         

                        


                        // GetBitmap returns the current preview content scaled to CSize.
                        CBitmap = tvPreview.GetBitmap(CSize.Width, CSize.Height);
                        focused = 2;
                    }
                    catch (System.Exception)
                    {
                    }

                });
                try
                {
                    if (CBitmap != null && focused == 2)
                    {
                        focused = 0;
                        br.Options.CharacterSet = "UTF-8";
                        result = br.Decode(CBitmap);
                        
                       

                        // On a hit the phone vibrates for 100 ms, both loops are stopped, the text
                        // is sent to the callback, and the activity finishes from this worker
                        // thread.
                        if (result != null)
                        {
                            Vibrator vibrator = (Vibrator)GetSystemService(Android.Content.Context.VibratorService);
                            vibrator.Vibrate(100);  
                            this.StartScanning = false;
                             
                            // The text is serialized as a JSON string literal, so any quotes or
                            // backslashes in it are escaped before they reach the callback.
                            JSIBaseClass.InvokeJsCallback(JsCallback, JsonConvert.SerializeObject(result.Text));

                            this.Finish();

                             
                        }



                    }



                }
                catch (Exception)
                {
                }



                Thread.Sleep(100);
            }


        }

        private void Br_ResultFound(Result obj)
        {


        }

        string JsCallback = "";
    }



    /// <summary>
    /// Satisfies the autofocus callback interface with an empty handler; focus results are ignored
    /// and scanning runs on its own timer.
    /// </summary>
    public class AutoFocusCallBack : Java.Lang.Object, Android.Hardware.Camera.IAutoFocusCallback
    {
        public void OnAutoFocus(bool success, Android.Hardware.Camera camera)
        {
        }


    }

    

}
