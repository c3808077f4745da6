using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace com.torvevan.inkstone
{         
    //图片压缩工具
    public static class BitmapHelpers
    {
        //缩小图片工具
        public static Android.Graphics.Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (width != 0 && height != 0)
            {
                options.OutHeight = height;
                options.OutWidth = width;
            }

            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }


        public static Android.Graphics.Bitmap ResizeBitmapStream(this Stream s, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (width != 0 && height != 0)
            {
                options.OutHeight = height;
                options.OutWidth = width;
            }

            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeStream(s, new Rect(0, 0, 0, 0), options);
            return resizedBitmap;
        }
    }
}
