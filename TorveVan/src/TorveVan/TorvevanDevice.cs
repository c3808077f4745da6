/*
 * Exposes device identifiers to JavaScript in a WebView and sets its Name to "Device". Calling
 * getDeviceId returns the id from the DeviceInfo plugin, and calling getDeviceSN returns
 * MainActivity.DeviceSN. Both methods carry JavascriptInterface and Export, so page scripts can
 * call them under those names.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Org.Json;
using System.Json;
using com.torvevan.inkstone;
using Handler = Android.OS.Handler;
using Environment = Android.OS.Environment;
using Android;
using Android.Util;
using AlertDialog = Android.App.AlertDialog;
using Com.Alipay.Sdk.App;
using Newtonsoft.Json;
using Android.Content;
using static Android.Graphics.ColorSpace;
using Android.Content.PM;
using Android.Graphics.Drawables;
using static Android.Icu.Text.ListFormatter;
using Android.Speech.Tts;
using Android.Bluetooth;
using Plugin.DeviceInfo.Abstractions;

namespace Torvevan
{
    public class TorvevanDevice : JSIBaseClass
    {
        public TorvevanDevice(WebView webv)
        {
            webView = webv;
            // The application context is kept only for the toast shown on failure.
            context = webv.Context.ApplicationContext;
            Name = "Device";
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getDeviceId")]
        public string getDeviceId()
        {
            string IMEI = "";
            try
            {

                 
                IDeviceInfo di = Plugin.DeviceInfo.CrossDeviceInfo.Current;
                IMEI = di.Id;
               
            }
            catch (Exception e)
            {
                // On failure the exception text is returned in place of the id, so the script
                // always gets a string and can only tell the two apart by its content.
                IMEI = e.ToString();


                Logs.Log("IMEI:" + e.ToString());
                Toast.MakeText(context, e.Message, ToastLength.Long).Show();

            }
            return IMEI;
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getDeviceSN")]
        public string getDeviceSN()
        {

            Console.WriteLine("#####################################################");
            Console.WriteLine(MainActivity.DeviceSN);

        

            // Returns whatever MainActivity.DeviceSN holds at call time; the console lines above
            // only log it.
            return MainActivity.DeviceSN;
        }



    }

}
