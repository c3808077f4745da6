/*
 * An Android activity whose OnCreate only calls the base implementation, so starting it sets no
 * layout of its own and does no further work.
 */
using Android.App;
using Android.Widget;
using Android.Runtime;



using Android.Views;
using Android.OS;
using Android.Content;
using Android.Media;
using Android.Hardware.Camera2;
using Android.Graphics;
using Android.Provider;
using Android.Graphics.Drawables;
using System.Json;
using Android.Hardware.Camera2.Params;
using Android.Util;
using com.torvevan.inkstone;
using Android.Hardware;
using Newtonsoft.Json;

namespace Torvevan
{
    [Activity(Label = "ImageIdentifyActivity")]
    public class ImageIdentifyActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

       
    }
}
