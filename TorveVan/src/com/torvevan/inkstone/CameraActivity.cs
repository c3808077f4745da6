/*
 * Opens the camera as soon as the translucent activity is created and asks it to write the photo
 * to a file on external storage. When the camera returns, a resized copy of that file is loaded
 * into an image view. The output file's Uri is kept in a field between TakeAPicture and
 * OnActivityResult, which turns it back into a path through getPath. getPath and its helpers map
 * file, content and document-provider Uris to filesystem paths, reading the MediaStore _data
 * column where needed; they are static and hold no state.
 */
using System;
using Java.IO;
using Android.Net;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Provider;
using Android.Media;
using Android.Content;
using System.Collections.Generic;
using Uri = Android.Net.Uri;
using Environment = Android.OS.Environment;

namespace com.torvevan.inkstone
{
    //拍照
    [Activity(Theme = "@android:style/Theme.Translucent", Label = "拍照")]
    public class CameraActivity : Activity
    {
        private ImageView _imageView;
        /// <summary>
        /// File handed to the camera; OnActivityResult replaces it with a File built from the
        /// resolved path.
        /// </summary>
        private File sdcardTempFile = null;
        /// <summary>
        /// Uri of the capture target; set before the camera starts and read when it returns.
        /// </summary>
        private Uri fileuri = null;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.camera);
            _imageView = FindViewById<ImageView>(Resource.Id.imageView1);
            // Capture starts at once, without waiting for any user action.
            TakeAPicture(null, null);

        }

        private void CreateDirectoryForPictures()
        {
            // Points the shared App._dir at a CameraAppDemo folder in the public Pictures
            // directory, creating any missing parent folders as well.
            App._dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        private bool IsThereAnAppToTakePictures()
        {
            // MatchDefaultOnly limits the query to activities that accept the default category;
            // the method returns true when at least one is found.
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities =
                PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        private void TakeAPicture(object sender, EventArgs eventArgs)
        {
            // The name uses the thread's CPU time in milliseconds. App._file gets this first File,
            // while the camera is given a second File built from a fresh clock read.
            sdcardTempFile = new File("/mnt/sdcard/", "tmp_pic_" + SystemClock.CurrentThreadTimeMillis() + ".jpg");
            App._file = sdcardTempFile;

            sdcardTempFile = new File(
               "/mnt/sdcard/", "tmp_pic_" + SystemClock.CurrentThreadTimeMillis() + ".jpg");
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            fileuri = Uri.FromFile(sdcardTempFile);
            intent.PutExtra(MediaStore.ExtraOutput, fileuri);
            // Request code 3 tags this capture when its result comes back.
            StartActivityForResult(intent, 3);


        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            string realpath = getPath (this.BaseContext,fileuri);

            sdcardTempFile =new File(realpath);

            // Loaded scaled toward 400x400 before display. The shared App.bitmap is cleared once
            // the view holds it, and a managed collection is forced afterwards.
            App.bitmap = BitmapHelpers.LoadAndResizeBitmap(sdcardTempFile.AbsolutePath, 400, 400);
            if (App.bitmap != null)
            {
                _imageView.SetImageBitmap(App.bitmap);
                App.bitmap = null;
            }
            System.GC.Collect();
        }

        /// <param name="context">上下文对象</param>
        /// <param name="uri">当前相册照片的Uri</param>
        /// <returns>解析后的Uri对应的String</returns>
        public static string getPath(Context context, Uri uri)
        {
            // Returns null on versions before KitKat, and also for any Uri that none of the
            // branches below recognizes.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
                return null;
            if (DocumentsContract.IsDocumentUri(context, uri))
            {
                // External storage document ids have the form type:path, and only the primary
                // volume is mapped. For example, primary:DCIM/a.jpg becomes the external storage
                // directory plus /DCIM/a.jpg; other volumes fall through to null.
                if (isExternalStorageDocument(uri))
                {
                    String docId = DocumentsContract.GetDocumentId(uri);
                    String[] split = docId.Split(":");
                    String type = split[0];
                    if ("primary".Equals(type))
                    {
                        return Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }
                else if (isDownloadsDocument(uri))
                {
                    String id = DocumentsContract.GetDocumentId(uri);
                    // The downloads document id must be numeric: it is appended to the public
                    // downloads content Uri and that row's _data is read. A non-numeric id makes
                    // Convert.ToInt64 throw FormatException.
                    Uri contentUri = ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), Convert.ToInt64(id));
                    return getDataColumn(context, contentUri, null, null);
                }
                else if (isMediaDocument(uri))
                {
                    // Media ids look like image:42; the part before the colon picks the MediaStore
                    // table, and the part after it becomes the _id selection argument.
                    String docId = DocumentsContract.GetDocumentId(uri);
                    String[] split = docId.Split(":");
                    String type = split[0];

                    Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    String selection = "_id=?";
                    String[] selectionArgs = new String[] {
                           split[1]
                    };

                    return getDataColumn(context, contentUri, selection, selectionArgs);
                }
            } 
            else
            {
                if ("content".Equals(uri.Scheme))
                {
                    // For this photos content authority, the last path segment is returned as it
                    // is, without any query.
                    if (isGooglePhotosUri(uri))
                        return uri.LastPathSegment;

                    return getDataColumn(context, uri, null, null);
                }
                else if ("file".Equals(uri.Scheme))
                {
                    return uri.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the _data column of the first matching row, or returns null when the cursor is
        /// null or empty. The finally block closes the cursor even when the method returns from
        /// inside the try.
        /// </summary>
        public static String getDataColumn(Context context, Uri uri, String selection, String[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            String column = "_data";
            String[] projection = {
                    column
            };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// These helpers compare only the Uri authority against fixed provider names.
        /// </summary>
        public static bool isExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool isDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool isMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        public static bool isGooglePhotosUri(Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

    }
}
