/*
 * Holds static fields for a file, a directory and a bitmap that any code in the process can read
 * or replace, plus an enum of crop presets.
 */
using TorveVan.Agora.Shared;

namespace com.torvevan.inkstone
{
    public static class App
    {
        public static Java.IO.File _file;
        public static Java.IO.File _dir;
        public static Android.Graphics.Bitmap bitmap;
    }

    public enum CropDemoPreset
    {
        Rect,
        Circular,
        CustomizedOverlay,
        MinMaxOverride,
        ScaleCenterInside,
        Custom
    }
}
