/*
 * Holds two static strings, HmsToken and AAID, which start empty, alongside a static RegisterToken
 * method that takes a Context.
 */
using Android.Content;
using Android.OS;
using Xamarin.Essentials;

namespace com.torvevan.inkstone.CommonClasses
{
    public class PushService
    {
        public static string HmsToken = "";
        public static string AAID = "";

        public  static void  RegisterToken(Context context)
        {
        }
    }
}
