/*
 * Launches the camera or the gallery from a translucent activity, then decodes the returned image.
 * When W and H are given, it optionally crops the image centrally to W:H and then scales it to
 * W×H. The image is posted as Base64 JPEG with MsgBody to UploadUrl on a background task. The
 * server's reply goes to the JS callback, and the activity finishes whether or not the upload
 * succeeds.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using Newtonsoft.Json;
using Torvevan;
using Uri = Android.Net.Uri;

namespace com.torvevan.inkstone
{
    //拍照或选图，裁剪缩放成 W×H 的 JPEG 后上传，服务器的回复交给 JS 回调
    [Activity(Theme = "@android:style/Theme.Translucent", Label = "图片")]
    public class ImageCropper : Activity
    {
        /// <summary>
        /// This stays non-null only in camera mode, and OnActivityResult uses that to choose
        /// between this file and the picked content URI.
        /// </summary>
        private Java.IO.File picFile = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            if (Intent.GetStringExtra("Mode") == "1")
            {
                //相册
                intent = new Intent(Intent.ActionPick);
                intent.SetType("image/*");
            }
            else
            {
                // The camera writes its full-size picture to this file through ExtraOutput.
                picFile = new Java.IO.File(GetExternalFilesDir(null), "crop_" + SystemClock.CurrentThreadTimeMillis() + ".jpg");
                intent.PutExtra(MediaStore.ExtraOutput, Uri.FromFile(picFile));
            }
            StartActivityForResult(intent, 1);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled or empty result gives null and finishes without uploading. In gallery
            // mode data.Data is the picked image's content URI.
            Bitmap bmp = resultCode != Result.Ok ? null : picFile != null ? BitmapFactory.DecodeFile(picFile.AbsolutePath) : BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(data.Data));
            if (bmp == null)
            {
                //取消
                Finish();
                return;
            }
            int w = Intent.GetIntExtra("W", 0), h = Intent.GetIntExtra("H", 0);
            if (w > 0 && h > 0)
            {
                if (Intent.GetIntExtra("FixAspectRatio", 0) == 1)
                {
                    //先按 W:H 居中裁剪
                    int cw = Math.Min(bmp.Width, bmp.Height * w / h), ch = Math.Min(bmp.Height, bmp.Width * h / w);
                    bmp = Bitmap.CreateBitmap(bmp, (bmp.Width - cw) / 2, (bmp.Height - ch) / 2, cw, ch);
                }
                // Without FixAspectRatio the picture is stretched to W×H. If W or H is missing or
                // 0, the image keeps its size.
                bmp = Bitmap.CreateScaledBitmap(bmp, w, h, true);
            }
            var ms = new MemoryStream();
            bmp.Compress(Bitmap.CompressFormat.Jpeg, 90, ms);
            // UploadValues sends this form as an application/x-www-form-urlencoded POST, and a
            // missing MsgBody becomes empty.
            var form = new NameValueCollection { { "MsgBody", Intent.GetStringExtra("MsgBody") ?? "" }, { "Image", Convert.ToBase64String(ms.ToArray()) } };
            var url = Intent.GetStringExtra("UploadUrl");
            var callback = Intent.GetStringExtra("Callback");
            // The upload runs off the UI thread, so the Toast and Finish are posted back through
            // RunOnUiThread.
            Task.Run(() =>
            {
                try
                {
                    var reply = Encoding.UTF8.GetString(new WebClient().UploadValues(url, form));
                    // SerializeObject turns the reply into a quoted, escaped JSON string literal
                    // that can be passed as a JS argument.
                    JSIBaseClass.InvokeJsCallback(callback, JsonConvert.SerializeObject(reply));
                }
                catch (Exception ex)
                {
                    Logs.Log(ex.ToString());
                    RunOnUiThread(() => Toast.MakeText(this, "图片上传失败！", ToastLength.Long).Show());
                }
                // This runs after both success and failure, so the activity closes once the upload
                // attempt ends.
                RunOnUiThread(Finish);
            });
        }
    }

    //从相册选图，与 ImageCropper 相同
    [Activity(Theme = "@android:style/Theme.Translucent", Label = "选择图片")]
    public class ImagePickerActivity : ImageCropper
    {
    }
}
