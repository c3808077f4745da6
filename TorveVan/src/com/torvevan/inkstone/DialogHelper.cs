/*
 * Extension methods on Activity that build and show AlertDialogs using the shared dialog theme and
 * an inflated layout, each at least 90% as wide as the shared WebView. All construction runs
 * inside RunOnUiThread, which executes immediately on the UI thread and otherwise queues the work.
 * Button handlers hide and cancel the dialog and report the choice to a callback supplied by the
 * caller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace com.torvevan.inkstone
{
    //对话框工具
    public static class DialogHelper
    {
        /// <summary>
        /// Returns the dialog only when called on the UI thread; from another thread the
        /// construction is queued and the returned value may still be null. clicked receives true
        /// for the positive button and false for the negative one.
        /// </summary>
        public static AlertDialog ShowQuestion(this Activity activity, string title, string positiveText, string negativeText, string body, Action<bool> clicked)
        {
            AlertDialog adDialog = null;
            activity.RunOnUiThread(() =>
            {
                adDialog = new AlertDialog.Builder(activity, Resource.Style.DialogTheme).Create();
                View view = LayoutInflater.From(activity).Inflate(Resource.Layout.dialog_question, null);
                TextView bodyText = view.FindViewById<TextView>(Resource.Id.dialog_body);
                bodyText.Text = body;
                view.SetBackgroundColor(Color.Transparent);
                // For example, a WebView 1080 pixels wide gives a minimum width of 972.
                int minWidth = Convert.ToInt32(Torvevan.JSIBaseClass.WebView.Width * 0.9);
                view.SetMinimumWidth(minWidth);
                bodyText.SetTextColor(Color.Black);
                adDialog.SetTitle(title);
                adDialog.SetView(view);
                adDialog.SetButton(positiveText, (s, args) =>
                {
                    // Click handlers already run on the UI thread, so this hide and cancel happen
                    // at once, before clicked is called.
                    activity.RunOnUiThread(() =>
                    {
                        adDialog.Hide();
                        adDialog.Cancel();
                    });
                    clicked(true);
                });
                adDialog.SetButton2(negativeText, (s, args) =>
                {
                    activity.RunOnUiThread(() =>
                    {
                        adDialog.Hide();
                        adDialog.Cancel();
                    });
                    clicked(false);
                });
                adDialog.Show();
            });
            return adDialog;
        }

        /// <summary>
        /// The layout given by resID must contain a TextView with id dialog_body; otherwise setting
        /// its text throws.
        /// </summary>
        public static void ShowDialog(this Activity activity, int resID, Action<bool> clicked, Action<AlertDialog> Loaded)
        {
            AlertDialog adDialog = null;
            activity.RunOnUiThread(() =>
            {
                adDialog = new AlertDialog.Builder(activity, Resource.Style.DialogTheme).Create();
                View view = LayoutInflater.From(activity).Inflate(resID, null);
                TextView bodyText = view.FindViewById<TextView>(Resource.Id.dialog_body);
                bodyText.Text = "";
                view.SetBackgroundColor(Color.Transparent);
                int minWidth = Convert.ToInt32(Torvevan.JSIBaseClass.WebView.Width * 0.9);
                view.SetMinimumWidth(minWidth);
                bodyText.SetTextColor(Color.Black);
                adDialog.SetTitle("");
                adDialog.SetView(view);
                adDialog.SetButton2("取消", (s, args) =>
                {
                    activity.RunOnUiThread(() =>
                    {
                        adDialog.Hide();
                        adDialog.Cancel();
                    });
                    clicked(false);
                });
                adDialog.Show();
                adDialog.OwnerActivity = activity;
                // Loaded runs after Show, so the caller can look up views in the displayed layout
                // and keep a reference to the dialog.
                Loaded(adDialog);
                // Any dismissal, not only the cancel button, reports false to clicked.
                adDialog.DismissEvent += (s, e) =>
                {
                    clicked(false);
                };
            });
        }

        /// <summary>
        /// A one-button notice with no callback; the confirm button only closes it.
        /// </summary>
        public static void ShowTipsDialog(this Activity activity, int resID, string title, string body)
        {
            AlertDialog ad = null;
            activity.RunOnUiThread(() =>
            {
                ad = new AlertDialog.Builder(activity, Resource.Style.DialogTheme).Create();
                View view = LayoutInflater.From(activity).Inflate(resID, null);
                ad.SetView(view);
                TextView bodyText = view.FindViewById<TextView>(Resource.Id.dialog_body);
                bodyText.Text = body;
                view.SetBackgroundColor(Color.Transparent);
                int minWidth = Convert.ToInt32(Torvevan.JSIBaseClass.WebView.Width * 0.9);
                view.SetMinimumWidth(minWidth);
                bodyText.SetTextColor(Color.Black);
                ad.SetTitle(title);
                ad.SetButton("确定", (s, args) =>
                {
                    activity.RunOnUiThread(() =>
                    {
                        ad.Hide();
                        ad.Cancel();
                    });
                });
                ad.Show();
                ad.OwnerActivity = activity;
            });
        }
    }
}
