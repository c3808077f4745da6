// Stand-in for Android.Webkit: a WebView running its page's inline scripts on a Jint engine, its client, settings and JavaScript bridge.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Android.Webkit
{
    /// <summary>
    /// Loading swaps in a fresh Jint engine and fetches the page. It downloads img and script src
    /// targets only to report failures, then runs the inline scripts if JavaScript is enabled.
    /// Unlike Android's WebView, it never executes external scripts, applies no CSS, and draws the
    /// page as plain text lines.
    /// </summary>
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IWebResourceRequest
    {
        bool IsForMainFrame { get; }
    }
    public class WebResourceError : Java.Lang.Object { }
    public class WebResourceResponse : Java.Lang.Object { }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebView : Android.Views.View
    {
        /// <summary>
        /// The injected location object has only href, unlike a browser's window.location;
        /// assigning it goes through Navigate.
        /// </summary>
        const string Glue = "(function(p,u,g){var w=globalThis;w.window=w;var c=w.console={log:function(){p([].map.call(arguments,function(a){" +
            "return typeof a=='object'&&a?JSON.stringify(a):String(a)}).join(' '))}};c.info=c.warn=c.error=c.debug=c.log;" +
            "Object.defineProperty(w.location={},'href',{get:u,set:function(v){g(String(v))}})})";
        static readonly Regex Scripts = new Regex(@"<script(?![^>]*\ssrc\s*=)[^>]*>([\s\S]*?)</script\s*>", RegexOptions.IgnoreCase);
        static readonly Regex Sources = new Regex(@"<(?:img|script)\s[^>]*\bsrc\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);
        readonly Dictionary<string, Java.Lang.Object> bridges = new Dictionary<string, Java.Lang.Object>();
        Dictionary<Java.Lang.Object, JsObject> wrappers;
        Engine engine;
        string html = "";

        public WebView(Context context) : base(context) { NewEngine(); }
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; set; }
        public string Url { get; private set; }
        public string OriginalUrl { get; private set; }
        public void SetWebViewClient(WebViewClient client) { WebViewClient = client; }
        /// <summary>
        /// Does nothing here, while Android's ClearCache empties the WebView cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }
        internal override string ScreenText => Url;

        public void LoadUrl(string url)
        {
            Load(url, () =>
            {
                using (var c = new WebClient { Encoding = Encoding.UTF8 })
                    return c.DownloadString(url);
            });
        }

        // As a data: url: unless base64, %xx is decoded and a '#' starts the fragment, which is not shown.
        public void LoadData(string data, string mimeType, string encoding)
        {
            Load("about:blank", () => encoding == "base64" ? Encoding.UTF8.GetString(Convert.FromBase64String(data)) : System.Uri.UnescapeDataString(data.Split('#')[0]));
        }

        /// <summary>
        /// mimeType, encoding and historyUrl are ignored here, and the data is taken as
        /// already-decoded text.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Load(baseUrl ?? "about:blank", () => data); }

        void Load(string url, Func<string> fetch)
        {
            Device.RunOnUi(() =>
            {
                OriginalUrl = Url = url;
                NewEngine();
                var request = new Request(true);
                WebViewClient?.OnPageStarted(this, url, null);
                try
                {
                    html = fetch();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse r)
                {
                    using (var s = new StreamReader(r.GetResponseStream()))
                        html = s.ReadToEnd();
                    WebViewClient?.OnReceivedHttpError(this, request, new WebResourceResponse());
                }
                catch (Exception)
                {
                    html = "";
                    WebViewClient?.OnReceivedError(this, request, new WebResourceError());
                    return;
                }
                // Sub-resources (img, script src): a failed load is reported for its own request.
                foreach (Match m in Sources.Matches(html))
                {
                    try
                    {
                        if (System.Uri.TryCreate(new System.Uri(url), m.Groups[1].Value, out var src) && (src.Scheme == "http" || src.Scheme == "https" || src.Scheme == "file"))
                            using (var c = new WebClient())
                                c.DownloadData(src);
                    }
                    catch (WebException)
                    {
                        WebViewClient?.OnReceivedError(this, new Request(false), new WebResourceError());
                    }
                }
                if (Settings.JavaScriptEnabled)
                    foreach (Match m in Scripts.Matches(html))
                        Report(Run(m.Groups[1].Value, false));
                WebViewClient?.OnPageFinished(this, url);
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Device.RunOnUi(() =>
            {
                var r = Report(Run(script, resultCallback != null)) ?? "null";
                resultCallback?.OnReceiveValue(new Java.Lang.String(r));
            });
        }

        // Runs js on the UI thread; the JSON of its result, or "Error: <message>".
        public string Evaluate(string js) { return Device.Invoke(() => Run(js, true)); }

        /// <summary>
        /// On Android an added interface appears only after the next page load. Here the object is
        /// bound into the current engine at once, and every later NewEngine binds it again.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            bridges[interfaceName] = obj;
            engine.SetValue(interfaceName, Wrap(obj));
        }

        public override void Draw(Canvas canvas)
        {
            canvas.DrawColor(Color.White);
            var text = Regex.Replace(html, @"<(script|style)[^>]*>[\s\S]*?</\1\s*>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h\d|table)\s*>", "\n", RegexOptions.IgnoreCase);
            var lines = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Split('\n')
                .Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != "").ToArray();
            var paint = new Paint { Color = Color.Black, TextSize = 16 };
            for (int i = 0; i < lines.Length; i++)
                canvas.DrawText(lines[i], 0, 16 + i * 20, paint);
        }

        void NewEngine()
        {
            engine = new Engine();
            wrappers = new Dictionary<Java.Lang.Object, JsObject>();
            engine.Invoke(engine.Evaluate(Glue), new Action<string>(s => Device.Print("[console] " + s)), new Func<string>(() => Url), new Action<string>(Navigate));
            foreach (var b in bridges)
                engine.SetValue(b.Key, Wrap(b.Value));
        }

        void Navigate(string url)
        {
            if (Url != null && !Regex.IsMatch(url, "^[a-zA-Z][a-zA-Z0-9+.-]*:") && System.Uri.TryCreate(new System.Uri(Url), url, out var u))
                url = u.AbsoluteUri;
            if (WebViewClient == null || !WebViewClient.ShouldOverrideUrlLoading(this, url))
                Device.Post(() => LoadUrl(url));
        }

        string Run(string js, bool json)
        {
            try
            {
                var v = engine.Evaluate(js);
                var s = json ? new JsonSerializer(engine).Serialize(v) : null;
                return s != null && s.IsString() ? s.AsString() : "null";
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        static string Report(string result)
        {
            if (!result.StartsWith("Error: "))
                return result;
            Device.Print("[console] Uncaught " + result.Substring(7));
            return null;
        }

        JsValue Wrap(Java.Lang.Object obj)
        {
            if (wrappers.TryGetValue(obj, out var o))
                return o;
            wrappers[obj] = o = new JsObject(engine);
            // Any public method carrying Export is exposed, whether or not it also has
            // JavascriptInterface, which Android requires for apps targeting API 17 and later.
            foreach (var m in obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var export = m.GetCustomAttribute<Java.Interop.ExportAttribute>();
                if (export != null)
                    o.Set(export.Name ?? m.Name, new ClrFunction(engine, m.Name, (self, args) => Call(obj, m, args)));
            }
            return o;
        }

        JsValue Call(Java.Lang.Object obj, MethodInfo m, JsValue[] args)
        {
            var values = m.GetParameters().Select((p, i) => i >= args.Length && p.HasDefaultValue ? p.DefaultValue
                : Arg(p.ParameterType, i < args.Length ? args[i] : JsValue.Undefined)).ToArray();
            object r;
            try
            {
                r = m.Invoke(obj, values);
            }
            catch (TargetInvocationException ex)
            {
                Device.Print("[crash] " + ex.InnerException);
                throw new JavaScriptException(engine.Intrinsics.Error, "Java exception was raised during method invocation: " + ex.InnerException.Message);
            }
            return m.ReturnType == typeof(void) ? JsValue.Undefined : r is Java.Lang.Object j ? Wrap(j) : JsValue.FromObject(engine, r);
        }

        object Arg(Type t, JsValue v)
        {
            if (t == typeof(string))
                return v.IsNull() || v.IsUndefined() ? null : TypeConverter.ToString(v);
            if (t == typeof(bool))
                return TypeConverter.ToBoolean(v);
            if (t.IsPrimitive)
            {
                var d = TypeConverter.ToNumber(v);
                return Convert.ChangeType(double.IsNaN(d) ? 0 : Math.Truncate(d), t);
            }
            return typeof(Context).IsAssignableFrom(t) ? Context : null;
        }

        sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            internal Request(bool mainFrame) { IsForMainFrame = mainFrame; }
            public bool IsForMainFrame { get; }
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }
}
