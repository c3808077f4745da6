/*
 * An Android activity whose OnCreate only calls the base implementation; starting it sets no
 * content view and does no speech work.
 */
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Widget;
using static Android.Icu.Text.CaseMap;
using Android.Content;
using com.torvevan.inkstone;
using Android.Media;
using Android.Speech;
using Java.Util;
using Android.Hardware;

namespace Torvevan
{
    [Activity(Label = "SpeechSearchActivity")]
    public class SpeechSearchActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
