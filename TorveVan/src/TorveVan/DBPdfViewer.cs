/*
 * Activity that shows a PDF from the URI string passed in the "PdfUri" intent extra, titling
 * itself with the file name and the current page. It can load another PDF when a child activity
 * returns one. GetFileName supplies the name, and the page-change handler keeps pageNumber and the
 * title current.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using PdfViewer;
using PdfViewer.Listener;
using com.torvevan.inkstone;

namespace Torvevan
{
    [Activity(Label = "PdfViewer")]
    public class DBPdfViewer : Activity
    {
        /// <summary>
        /// Zero-based index of the current page. It is also the starting page for any later load,
        /// so a second document opens at the same index.
        /// </summary>
        int pageNumber;
        string pdfFileName;

        PdfView pdfView = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.pdfview);
            pdfView = FindViewById<PdfView>(Resource.Id.pdfView);
            DisplayFromUri(Android.Net.Uri.Parse(Intent.GetStringExtra("PdfUri")));
        }
        void DisplayFromUri(Android.Net.Uri uri)
        {
            pdfFileName = GetFileName(uri);

            pdfView.FromUri(uri)
                    .DefaultPage(pageNumber)
                    .SetOnPageChanged((s, e) =>
                    {
                        pageNumber = e.Page;
                        // Page numbers shown are one-based: with e.Page 2 of 10 pages, the title
                        // reads "name 3/10".
                        Title = new StringBuilder(pdfFileName).Append(" ").Append(e.Page + 1).Append("/").Append(e.PageCount).ToString();
                    })
                    .EnableAnnotationRendering(true)
                    .SetOnLoad(LoadCompleted)
                    .ScrollHandle(new PdfViewer.Scroll.DefaultScrollHandle(this))
                    .Spacing(10) // in dp
                    .SetOnPageError((s, e) =>
                    {
                    })
                    .Load();
        }

        void LoadCompleted(object sender,LoadCompletedEventArgs e)
        {
            var meta = pdfView.DocumentMeta;
        }

        public string GetFileName(Android.Net.Uri uri)
        {
            string res = null;
            // Content URIs carry the display name in the provider's "_display_name" column. Other
            // schemes, or a query that returns no rows, fall back to the last path segment of the
            // URI.
            if (uri.Scheme.Equals("content"))
            {
                var cursor = ContentResolver.Query(uri, null, null, null, null);
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        res = cursor.GetString(cursor.GetColumnIndex("_display_name"));
                    }
                }
                finally
                {
                    // The cursor is closed in finally, so it is released even if reading the
                    // column throws.
                    if (cursor != null)
                        cursor.Close();
                }
            }
            return res ?? uri.LastPathSegment;
        }

        public void LoadPdfFromUri(string uri)
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            // The download is synchronous: the whole body is read into memory on the calling
            // thread before rendering starts.
            var data = wc.DownloadData(uri);

            pdfView.FromBytes(data).Load();

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Non-OK results, including cancellation, leave the current document in place.
            // Otherwise the returned intent must carry "PdfUri".
            if (resultCode != Result.Ok)
                return;
            var pdfuri = data.GetStringExtra("PdfUri");
            com.torvevan.inkstone.Logs.Log("PDF:" + pdfuri);
            DisplayFromUri(Android.Net.Uri.Parse(pdfuri));
        }

    }
}
