/*
 * Splash screen that shows cached cover and logo images with a countdown label and progress bar,
 * then closes itself with a fade. OnCreate makes the system bars translucent on KitKat and later,
 * then builds the screen. LoadSplash reads the countdown length from the "TimeOut" setting into
 * the shared field ts before a background thread starts TimeCycle. TimeCycle decrements ts once a
 * second and uses RunOnUiThread for every view change. Tapping the cover opens frmWebView with the
 * "SplashUri" setting, and the back button is ignored.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.IO;
using Android.Graphics;
using Android.Content;
using System.Threading;

namespace com.torvevan.inkstone
{
    [Activity(Label = "青石砚台", Theme = "@style/MyTheme.Splash", ScreenOrientation = ScreenOrientation.Portrait)]
    public class Splash : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                this.Window.AddFlags(WindowManagerFlags.TranslucentStatus);
                this.Window.AddFlags(WindowManagerFlags.TranslucentNavigation);
            }
            InitializeSplash();
        }

        /// <summary>
        /// Seconds left, shared by the UI thread and the countdown thread; LoadSplash replaces this
        /// 3 with the configured value.
        /// </summary>
        int ts = 3; //倒计时
        TextView lblTC = null;
        ImageView imgCover = null;
        ImageView appLogo = null;
        ProgressBar pbar = null;
        void InitializeSplash()
        {
            this.SetContentView(Resource.Layout.Splash);

            lblTC = this.FindViewById<TextView>(Resource.Id.lblTC);
            imgCover = this.FindViewById<ImageView>(Resource.Id.imgCover);
            appLogo = this.FindViewById<ImageView>(Resource.Id.appLogo);
            pbar = this.FindViewById<ProgressBar>(Resource.Id.pbar);

            imgCover.Click += ImgCover_Click;
            //进度条
            pbar.Max = 5;
            // These bar values stay in effect only if LoadSplash throws before it sets the bar
            // from the configured timeout.
            pbar.Progress = 5;
            pbar.Indeterminate = false;
            pbar.Progress = 5;
            pbar.SecondaryProgress = 0;
            pbar.Alpha = 0.5f;
            pbar.SetBackgroundColor(Color.Transparent);
            lblTC.SetBackgroundColor(Color.Transparent);

            LoadSplash();

            // Set after LoadSplash so the label shows the configured countdown, not the field's
            // initial value.
            lblTC.Text = ts + "s";
            //开始倒计时
            Thread t = new Thread(TimeCycle);
            t.IsBackground = true;
            t.Start();
        }

        private void ImgCover_Click(object sender, EventArgs e)
        {
            // An empty setting means tapping the cover does nothing.
            var url = InkstoneConfig.GetConfiguration("SplashUri", "");
            if (url != "")
            {
                Intent webview = new Intent(this.BaseContext, typeof(frmWebView));
                webview.PutExtra("Uri", url);
                StartActivity(webview);
            }
        }

        private void LoadSplash()
        {
            try
            {
                var logoH = 0;
                var appLogoPath = this.BaseContext.CacheDir.Path + "\\AppLogo.png";
                if (File.Exists(appLogoPath))
                {
                    var bitmap = BitmapFactory.DecodeFile(appLogoPath);
                    appLogo.SetImageBitmap(bitmap);
                    // Stays 0 when there is no logo file or it fails to decode, so the cover can
                    // use the full display height.
                    logoH = bitmap?.Height ?? 0;
                }

                var url = this.BaseContext.CacheDir.Path + "\\Splash.png";
                if (File.Exists(url))
                {
                    var bitmap = BitmapFactory.DecodeFile(url);
                    if (bitmap != null)
                    {
                        // Example: display 1080x1920 with a 200px logo gives height 1720; a
                        // 1080x1920 cover has ratio about 1.778, so width comes out about 968,
                        // below 1080, so it becomes 1080 wide and 1920 tall.
                        var imgHeight = (WindowManager.DefaultDisplay.Height - logoH) * 1f;
                        var ratio = (bitmap.Height * 1f) / (bitmap.Width * 1f);
                        //使用固定高度进行宽度拉伸
                        var imgWidth = Convert.ToInt32(imgHeight / ratio);
                        int imgHeight1 = Convert.ToInt32(imgHeight);
                        if (imgWidth < WindowManager.DefaultDisplay.Width)
                        {
                            imgWidth = WindowManager.DefaultDisplay.Width;
                            imgHeight1 = Convert.ToInt32(imgWidth * ratio);
                        }

                        var b = Bitmap.CreateScaledBitmap(bitmap, imgWidth, imgHeight1, true);
                        imgCover.ClipBounds = new Rect(0, 0, imgWidth, imgHeight1);
                        imgCover.SetImageBitmap(b);
                    }
                }
                // A non-numeric value throws here and is caught below, leaving ts at 3 and the bar
                // at 5 of 5.
                ts = Convert.ToInt32(InkstoneConfig.GetConfiguration("TimeOut", "3"));
                pbar.Max = ts;
                pbar.Progress = ts;
                pbar.SecondaryProgress = 0;
            }
            catch (Exception edd)
            {
                System.Console.Write(edd.ToString());
            }
        }

        private async void TimeCycle()
        {
            while (true)
            {
                // With ts at 3 the label shows 2 and then 1, and the third tick reaches 0 and
                // leaves the loop, so 0 is never displayed.
                await System.Threading.Tasks.Task.Delay(1000);
                ts--;
                if (ts <= 0)
                    break;
                RunOnUiThread(() =>
                {
                    UpdateText();
                });
            }

            System.Threading.Thread.Sleep(100);
            RunOnUiThread(() =>
            {
                // Finish and the fade transition must run on the UI thread because this method
                // runs off it.
                Finish();
                OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);
            });
        }

        private void UpdateText()
        {
            lblTC.Text = ts + "s";
            pbar.Progress = ts;
        }

        /// <summary>
        /// Empty override so the back button cannot close the splash early.
        /// </summary>
        public override void OnBackPressed()
        {
           
        }
    }
}
