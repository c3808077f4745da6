/*
 * Shows the connection screen that the web client opens after a main-frame load error, with one
 * button to leave it. It registers itself on the main activity so the next successful page finish
 * can close it.
 */
using Android.App;
using Android.OS;
using Java.Security;
using Android.Views.InputMethods;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Text;

using Android.Graphics.Drawables;
using Android.Content.Res;
using AlertDialog = Android.App.AlertDialog;
using Android.Webkit;

using Android;
using Android.Content.PM;
using Android.Runtime;
using System;
using Android.Graphics;
using static Android.Support.V4.App.ActivityCompat;
using Android.Support.V4.Content;

namespace com.torvevan.inkstone

{
    [Activity(Label = "深蓝砚台")]
    public class NetConnectActivity : Activity
    {
        Button btncnt = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_NetConnect);

            btncnt = FindViewById(Resource.Id.btnNetConnect) as Button;
            btncnt.Click += Btncnt_Click;

            WebView = Torvevan.JSIBaseClass.WebView;
            Torvevan.JSIBaseClass.MainActivity.netConnectActivity = this;
        }

        WebView WebView = null;
        private void Btncnt_Click(object sender, System.EventArgs e)
        {
            // The button acts only while UId is still empty: it closes this screen, then calls
            // SetRuntimeMode on the main activity.
            if (Torvevan.JSIBaseClass.MainActivity.UId == "")
            {
                Finish();
                Torvevan.JSIBaseClass.MainActivity.SetRuntimeMode();
            }
        }

        /// <summary>
        /// Left empty, so the back key does nothing and the screen stays until the button or a
        /// clean page finish closes it.
        /// </summary>
        public override void OnBackPressed()
        {
        }
    }
}
