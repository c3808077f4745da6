/*
 * Builds ESC/POS command byte sequences for a receipt printer: font size, alignment, bold, line
 * feeds, paper cuts and raster images. Every method is static and returns a new array, and
 * byte2Chars turns such bytes into a string with one char per byte.
 */
using System.Linq;
using Android.Graphics;

namespace Torvevan
{
    //ESC/POS 打印机指令
    public class PrinterCmdUtils
    {
        public const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;

        //字体放大：GS ! n（高4位宽度倍数，低4位高度倍数）
        public static byte[] fontSizeSetBig(int num)
        {
            // num is cast to a byte, so values above 255 wrap. For example, 0x11 gives double
            // width and double height, and 0 restores normal size.
            return new byte[] { GS, 0x21, (byte)num };
        }

        //恢复正常字体大小
        public static byte[] fontSizeSetSmall()
        {
            return fontSizeSetBig(0);
        }

        public static byte[] alignLeft()
        {
            return new byte[] { ESC, 0x61, 0 };
        }

        public static byte[] alignCenter()
        {
            return new byte[] { ESC, 0x61, 1 };
        }

        public static byte[] alignRight()
        {
            return new byte[] { ESC, 0x61, 2 };
        }

        public static byte[] boldOn()
        {
            return new byte[] { ESC, 0x45, 1 };
        }

        public static byte[] boldOff()
        {
            return new byte[] { ESC, 0x45, 0 };
        }

        //走纸并全切
        public static byte[] feedPaperCutAll()
        {
            // With function 0x41 the printer feeds to the cutting position plus the last byte's
            // units, then cuts. A value of 0 adds no extra feed.
            return new byte[] { GS, 0x56, 0x41, 0 };
        }

        //走纸并半切
        public static byte[] feedPaperCutPartial()
        {
            return new byte[] { GS, 0x56, 0x42, 0 };
        }

        public static byte[] nextLine(int lineNum)
        {
            // A lineNum of 0 gives an empty array, and a negative value makes Enumerable.Repeat
            // throw ArgumentOutOfRangeException.
            return Enumerable.Repeat(LF, lineNum).ToArray();
        }

        //每个字节一个字符
        public static string byte2Chars(byte[] data)
        {
            // Each byte becomes the char with the same code from 0 to 255. The bytes survive only
            // if the string is later encoded one byte per char.
            return new string(data.Select(b => (char)b).ToArray());
        }

        //位图转光栅指令 GS v 0：每行 (宽+7)/8 字节，深色像素置1
        public static byte[] bmpToByte(Bitmap bmp)
        {
            // bw is the row width in bytes, rounded up. A 385-pixel-wide image gives (385+7)/8 =
            // 49 bytes per row after the 8-byte header.
            int w = bmp.Width, h = bmp.Height, bw = (w + 7) / 8;
            var data = new byte[8 + bw * h];
            // The header is GS v 0 in normal mode, then the width in bytes and the height in dots,
            // each as little-endian low and high bytes.
            new byte[] { GS, 0x76, 0x30, 0, (byte)bw, (byte)(bw >> 8), (byte)h, (byte)(h >> 8) }.CopyTo(data, 0);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int p = bmp.GetPixel(x, y);
                    // The weights are 0.299, 0.587 and 0.114 scaled by 1000, so pure red (255,0,0)
                    // gives 76 and prints as a dark dot.
                    int gray = (((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114) / 1000;
                    // Pixels with alpha below 128 stay blank, so a transparent background with
                    // zero RGB does not print black.
                    if (((p >> 24) & 0xFF) >= 128 && gray < 128)
                    {
                        // Bit 7 is the leftmost pixel. For x = 10 this sets 0x80>>2 = 0x20 in byte
                        // 1 of the row.
                        data[8 + y * bw + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            return data;
        }
    }
}
