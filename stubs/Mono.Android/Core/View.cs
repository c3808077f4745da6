// Stand-in for Android's views, widgets, dialogs and toasts: a view tree in memory; what shows on the screen is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Only Visible and Gone exist in this stub, unlike Android, which also has Invisible.
    /// </summary>
    public enum ViewStates { Visible = 0, Gone = 8 }
    [Flags]
    public enum WindowManagerFlags { TranslucentStatus = 67108864, TranslucentNavigation = 134217728 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public int Width { get; private set; }
        public float Alpha { get; set; } = 1;
        public Rect ClipBounds { get; set; }
        public Drawable Background { get; set; }
        public event EventHandler Click;
        internal virtual string ScreenText => null;
        internal virtual void OnShown() { }
        internal virtual void OnHidden() { }
        public virtual void Draw(Canvas canvas) { }
        /// <summary>
        /// Only Width is set here, and t and b are ignored, unlike Android, which also stores the
        /// top and bottom edges and so gives the view a height.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
        }
        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        /// <summary>
        /// The value is ignored in this stub, unlike Android, which keeps it as the view's minimum
        /// width when measuring.
        /// </summary>
        public void SetMinimumWidth(int minWidth) { }
        /// <summary>
        /// A disabled view returns false here without running Click, unlike Android's performClick,
        /// which runs the click listener whatever the enabled state.
        /// </summary>
        public bool PerformClick()
        {
            if (!Enabled || Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }
        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            return (this as ViewGroup)?.Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }
        public T FindViewById<T>(int id) where T : View { return FindViewById(id) as T; }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View child) { Children.Add(child); }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }
        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var v = Device.Inflate(context, resource);
            if (root == null || !attachToRoot)
                return v;
            root.AddView(v);
            return root;
        }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// The display is always 1080 by 1920 in this stub, unlike Android, which reports the real
        /// screen size.
        /// </summary>
        public int Width => 1080;
        public int Height => 1920;
    }

    public class WindowManager : Java.Lang.Object
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Window : Java.Lang.Object
    {
        public WindowManager WindowManager { get; } = new WindowManager();
        /// <summary>
        /// The flags are ignored in this stub, unlike Android, which applies them to the window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Long = 1 }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        string text = "";
        // What the shown screen's text views change to is printed, e.g. Splash's countdown.
        public string Text
        {
            get { return text; }
            set
            {
                if (value != text && Context == Device.Top)
                    Device.Print("[text] " + Device.NameOf("Id", Id) + " " + value);
                text = value;
            }
        }
        internal override string ScreenText => Text;
        /// <summary>
        /// The color is ignored in this stub, unlike Android, which sets the text color.
        /// </summary>
        public void SetTextColor(Color color) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageBitmap(Bitmap bm) { Drawable = new BitmapDrawable(null, bm); }
        internal override string ScreenText => (Drawable as BitmapDrawable)?.Bitmap is Bitmap b ? b.Width + "x" + b.Height : null;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public int SecondaryProgress { get; set; }
        public bool Indeterminate { get; set; }
        internal override string ScreenText => Progress + "/" + Max;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ListView : ViewGroup
    {
        BaseAdapter adapter;
        readonly Dictionary<int, View> items = new Dictionary<int, View>();
        public ListView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                foreach (var k in items.Keys.Where(k => k >= (value?.Count ?? 0)).ToList())
                    items.Remove(k);
            }
        }
        // The row's view, built (or rebound) by the adapter as when the row scrolls into sight.
        internal View ItemView(int position)
        {
            items.TryGetValue(position, out var old);
            return items[position] = adapter.GetView(position, old, this);
        }
        internal void Click(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(ItemView(position), position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position)
            {
                View = view;
                Position = position;
            }
            public View View { get; }
            public int Position { get; }
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The context and the duration are ignored in this stub, unlike Android, where the
        /// duration sets how long the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
        public void Show() { Device.Print("[toast] " + text); }
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        bool showing, hidden;
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public Activity OwnerActivity { get; set; }
        public string Title { get; private set; } = "";
        internal View View { get; set; }
        public bool IsShowing => showing && !hidden;
        public event EventHandler DismissEvent;
        public void SetTitle(string title) { Title = title ?? ""; }
        public View FindViewById(int id) { return View?.FindViewById(id); }
        internal virtual string Line => Title + " | " + ((View?.FindViewById(Device.IdOf("Id", "dialog_body")) as Widget.TextView)?.Text ?? "");
        public void Show()
        {
            if (IsShowing)
                return;
            showing = true;
            hidden = false;
            Device.Dialogs.Add(this);
            Device.Print("[dialog] " + Line);
        }
        public void Hide()
        {
            if (!IsShowing)
                return;
            hidden = true;
            Device.Dialogs.Remove(this);
            Device.Print("[dialog] closed " + Title);
        }
        public void Cancel()
        {
            if (!showing)
                return;
            if (!hidden)
                Hide();
            showing = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog : Dialog
    {
        internal readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons = new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
        AlertDialog(Context context) : base(context) { }
        public void SetView(View view) { View = view; }
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons[-1] = Tuple.Create(text, handler); }
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) { Buttons[-2] = Tuple.Create(text, handler); }
        internal override string Line => base.Line + " | " + string.Join(", ", Buttons.Values.Select(b => b.Item1));

        // A button runs its handler, then the dialog goes away.
        internal bool Tap(int which)
        {
            if (!Buttons.TryGetValue(which, out var b))
                return false;
            b.Item2?.Invoke(this, new DialogClickEventArgs());
            Device.Post(Cancel);
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            /// <summary>
            /// The theme is ignored in this stub, unlike Android, which styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) { this.context = context; }
            public AlertDialog Create() { return new AlertDialog(context); }
        }
    }
}
