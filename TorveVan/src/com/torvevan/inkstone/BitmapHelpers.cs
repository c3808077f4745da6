/*
 * Decodes an image from a file path or a stream at a reduced size. A bounds-only decode reads the
 * dimensions, an integer inSampleSize is chosen from them, and a second decode returns the smaller
 * bitmap. Both extension methods share the same sizing rule.
 */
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
            BitmapFactory.DecodeFile(fileName, options);

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            // A width or height of 0 turns scaling off, and images already within both limits load
            // at full size.
            if (width != 0 && height != 0 && (outHeight > height || outWidth > width))
            {
                // Divides along the shorter side: a 4000×3000 photo for 800×600 gives 3000/600 =
                // 5, which the decoder rounds down to a power of two, 4. A 1000×300 image gives
                // 300/600 = 0, which Android treats as 1.
                inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
            }

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(fileName, options);
        }


        public static Android.Graphics.Bitmap ResizeBitmapStream(this Stream s, int width, int height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            //流只能读一次：先复制，读出尺寸后再从头解码
            var ms = new MemoryStream();
            // The whole stream is buffered in memory, leaving s at its end.
            s.CopyTo(ms);
            ms.Position = 0;
            // The position is reset before each decode because the bounds-only pass consumes the
            // buffer. The empty Rect only receives padding output.
            BitmapFactory.DecodeStream(ms, new Rect(0, 0, 0, 0), options);
            ms.Position = 0;

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (width != 0 && height != 0 && (outHeight > height || outWidth > width))
            {
                inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
            }

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeStream(ms, new Rect(0, 0, 0, 0), options);
        }
    }
}
