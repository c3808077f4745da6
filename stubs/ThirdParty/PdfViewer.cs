// Stand-in for the PdfViewer binding (AndroidPdfViewer): Load reads the page count with PdfPig and raises the load and page events.
using System;
using System.Net;
using Android.Content;
using PdfViewer.Listener;

namespace PdfViewer
{
    public class PdfView : Android.Views.View
    {
        public PdfView(Context context) : base(context) { }

        public DocumentMeta DocumentMeta { get; private set; }
        public int PageCount { get; private set; }

        public Configurator FromUri(Android.Net.Uri uri) => new Configurator(this, () => new WebClient().DownloadData(uri.ToString()));
        public Configurator FromBytes(byte[] bytes) => new Configurator(this, () => bytes);

        public class Configurator
        {
            readonly PdfView view;
            readonly Func<byte[]> source;
            int page;
            EventHandler<PageChangedEventArgs> pageChanged;
            EventHandler<LoadCompletedEventArgs> loaded;
            EventHandler<PageErrorEventArgs> pageError;

            internal Configurator(PdfView view, Func<byte[]> source) { this.view = view; this.source = source; }
            public Configurator DefaultPage(int page) { this.page = page; return this; }
            public Configurator SetOnPageChanged(EventHandler<PageChangedEventArgs> h) { pageChanged = h; return this; }
            public Configurator SetOnLoad(EventHandler<LoadCompletedEventArgs> h) { loaded = h; return this; }
            public Configurator SetOnPageError(EventHandler<PageErrorEventArgs> h) { pageError = h; return this; }
            public Configurator EnableAnnotationRendering(bool enable) => this;
            public Configurator ScrollHandle(Scroll.DefaultScrollHandle handle) => this;
            public Configurator Spacing(int dp) => this;

            public void Load()
            {
                using (var doc = UglyToad.PdfPig.PdfDocument.Open(source()))
                {
                    view.PageCount = doc.NumberOfPages;
                    view.DocumentMeta = new DocumentMeta { Title = doc.Information.Title, Author = doc.Information.Author };
                }
                loaded?.Invoke(view, new LoadCompletedEventArgs(view.PageCount));
                pageChanged?.Invoke(view, new PageChangedEventArgs(page, view.PageCount));
            }
        }
    }

    public class DocumentMeta
    {
        public string Title, Author;
    }
}

namespace PdfViewer.Listener
{
    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadCompletedEventArgs(int pages) { NbPages = pages; }
        public int NbPages { get; }
    }

    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int page, int pageCount) { Page = page; PageCount = pageCount; }
        public int Page { get; }
        public int PageCount { get; }
    }

    public class PageErrorEventArgs : EventArgs
    {
        public int Page { get; set; }
        public Exception Cause { get; set; }
    }
}

namespace PdfViewer.Scroll
{
    public class DefaultScrollHandle
    {
        public DefaultScrollHandle(Context context) { }
    }
}
