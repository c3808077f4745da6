// Stand-in for the PdfViewer binding (AndroidPdfViewer): Load reads the page count with PdfPig and raises the load and page events; a failed load raises neither.
using System;
using System.Net;
using Android.Content;
using PdfViewer.Listener;

namespace PdfViewer
{
    /// <summary>
    /// Load runs synchronously and only counts pages with PdfPig; nothing is rendered.
    /// </summary>
    public class PdfView : Android.Views.View
    {
        public PdfView(Context context) : base(context) { }

        public DocumentMeta DocumentMeta { get; private set; }

        public Configurator FromUri(Android.Net.Uri uri) => new Configurator(this, () => new WebClient().DownloadData(uri.ToString()));
        public Configurator FromBytes(byte[] bytes) => new Configurator(this, () => bytes);

        public class Configurator
        {
            readonly PdfView view;
            readonly Func<byte[]> source;
            int page;
            EventHandler<PageChangedEventArgs> pageChanged;
            EventHandler<LoadCompletedEventArgs> loaded;

            internal Configurator(PdfView view, Func<byte[]> source) { this.view = view; this.source = source; }
            public Configurator DefaultPage(int page) { this.page = page; return this; }
            public Configurator SetOnPageChanged(EventHandler<PageChangedEventArgs> h) { pageChanged = h; return this; }
            public Configurator SetOnLoad(EventHandler<LoadCompletedEventArgs> h) { loaded = h; return this; }
            /// <summary>
            /// Ignored here, like the next three settings, which the real viewer applies.
            /// </summary>
            public Configurator SetOnPageError(EventHandler<PageErrorEventArgs> h) => this;
            public Configurator EnableAnnotationRendering(bool enable) => this;
            public Configurator ScrollHandle(Scroll.DefaultScrollHandle handle) => this;
            public Configurator Spacing(int dp) => this;

            public void Load()
            {
                int pages;
                try
                {
                    using (var doc = UglyToad.PdfPig.PdfDocument.Open(source()))
                        pages = doc.NumberOfPages;
                }
                catch (Exception)
                {
                    return; // a failed load goes to the error listener, which the app doesn't set
                }
                view.DocumentMeta = new DocumentMeta();
                loaded?.Invoke(view, new LoadCompletedEventArgs());
                // Only one page-changed event, for the default page, is ever raised; scrolling
                // raises none.
                pageChanged?.Invoke(view, new PageChangedEventArgs(page, pages));
            }
        }
    }

    public class DocumentMeta { }
}

namespace PdfViewer.Listener
{
    public class LoadCompletedEventArgs : EventArgs { }

    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int page, int pageCount) { Page = page; PageCount = pageCount; }
        public int Page { get; }
        public int PageCount { get; }
    }

    public class PageErrorEventArgs : EventArgs { }
}

namespace PdfViewer.Scroll
{
    public class DefaultScrollHandle
    {
        public DefaultScrollHandle(Context context) { }
    }
}
