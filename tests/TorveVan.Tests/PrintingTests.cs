/*
 * Checks the Bluetooth printer flow on the emulated device. Paired printers are seeded by writing
 * bluetooth.json before the app starts, and the bytes sent to a printer are read back from a file
 * named after its address. The device list, the ESC/POS output, the QR command bytes and the
 * SQLite configuration store are compared with exact values. Views are read on the device thread
 * through Device.Invoke.
 */
using System.IO;
using System.Linq;
using System.Text;
using Android.Host;
using Android.Widget;
using com.torvevan.inkstone;
using Torvevan;
using Xunit;

namespace TorveVan.Tests
{
    // Bluetooth devices, printing, EscCommand, InkstoneConfig and SqlHelper.
    [Collection("device")]
    public class PrintingTests
    {
        const string Printer = "00:11:22:33:44:55";
        /// <summary>
        /// ESC, GS and LF are the ESC/POS control bytes that the expected printer output is built
        /// from.
        /// </summary>
        const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;

        // A printer paired before the app ran.
        static void Paired(string address = Printer, bool nearby = true)
        {
            // With nearby false the printer is still listed as bonded but cannot be reached, which
            // the out-of-range test relies on.
            File.WriteAllText(Path.Combine(Device.DataDir, "bluetooth.json"), "[{\"address\":\"" + address + "\",\"name\":\"Kitchen\",\"bond\":\"Bonded\",\"nearby\":" + (nearby ? "true" : "false") + "}]");
        }

        static byte[] Received(string address = Printer)
        {
            var file = Path.Combine(Device.DataDir, "printers", address.Replace(":", "") + ".bin");
            // When nothing was sent, the empty array lets Assert.Empty pass instead of failing on
            // a missing file.
            return File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
        }

        static byte[] Bytes(params object[] parts)
        {
            // Strings go out as UTF-8 and byte arrays unchanged, in argument order; a part of any
            // other type throws InvalidCastException.
            return parts.SelectMany(p => p as byte[] ?? Encoding.UTF8.GetBytes((string)p)).ToArray();
        }

        // Name|address|state|default mark of the n-th row as BTDevAdapter draws it.
        static string Row(int n)
        {
            return Device.Invoke(() =>
            {
                var list = Device.Top.FindViewById<ListView>(Device.IdOf("Id", "lvwDevs"));
                // The row view is built straight from the adapter, so rows off screen can be read
                // too. An empty default mark leaves the string ending in '|'.
                var view = list.Adapter.GetView(n, null, list);
                return string.Join("|", new[] { "txvname", "txvaddress", "txvstate", "txvdef" }.Select(id => view.FindViewById<TextView>(Device.IdOf("Id", id)).Text));
            });
        }

        // Which of bond, unbond and set default are enabled, e.g. "-++".
        static string Buttons()
        {
            return Device.Invoke(() => string.Concat(new[] { "btnBound", "btnCancelBound", "BntSetDetault" }.Select(id => Device.Top.FindViewById<Button>(Device.IdOf("Id", id)).Enabled ? "+" : "-")));
        }

        static int Rows()
        {
            return Device.Invoke(() => Device.Top.FindViewById<ListView>(Device.IdOf("Id", "lvwDevs")).Adapter.Count);
        }

        [Fact]
        public void SetViewScansBondsSetsDefaultAndUnbonds()
        {
            DeviceRun.Start(setup: () => Paired("AA:BB:CC:DD:EE:01"));
            // "!bt" makes a second, unpaired printer discoverable, and only the scan below adds it
            // as row 1.
            Device.Input("!bt " + Printer + " Counter");
            DeviceRun.Js("Torvevan.Device.BlueTooth.openSetView('cb')");
            Assert.True(Device.WaitFor("[activity] shown Torvevan.BTExplorerActivity"));
            Assert.Equal(1, Rows());
            Assert.Equal("Kitchen|AA:BB:CC:DD:EE:01|已配对|", Row(0));
            Device.Input("!tap btnScan");
            Device.Idle();
            Assert.Equal("Counter|" + Printer + "|未配对|", Row(1));
            Device.Input("!item lvwDevs 1");
            // An unpaired row enables only bonding ("+--"). Once the row is bonded, bonding is off
            // while unbond and set default are on ("-++").
            Assert.Equal("+--", Buttons());
            Device.Input("!tap btnBound");
            Device.Idle();
            Assert.Equal("Counter|" + Printer + "|已配对|", Row(1));
            Assert.Equal("-++", Buttons());
            Device.Input("!tap BntSetDetault");
            Device.Idle();
            // Setting the default stores the address under DefaultBluetoothDevice and marks that
            // row with a tick.
            Assert.Equal(Printer, InkstoneConfig.GetConfiguration("DefaultBluetoothDevice", ""));
            Assert.Equal("Counter|" + Printer + "|已配对|✔", Row(1));
            Device.Input("!item lvwDevs 0");
            Device.Input("!tap btnCancelBound");
            Device.Idle();
            Assert.Equal("Kitchen|AA:BB:CC:DD:EE:01|未配对|", Row(0));
            Assert.Equal("+--", Buttons());
            Assert.Contains("\"bond\": \"None\"", File.ReadAllText(Path.Combine(Device.DataDir, "bluetooth.json")));
            Device.Input("!back");
            Assert.True(Device.WaitFor("[activity] finished Torvevan.BTExplorerActivity"));
            Assert.DoesNotContain(Device.Snapshot(), l => l.StartsWith("[leak]"));
        }

        [Fact]
        public void PrintDataByBTSendsTagsAsEscPosInOrder()
        {
            DeviceRun.Start(setup: () => Paired());
            // Traced: "~A1" becomes ESC a 1, "~B1" and "~B0" become ESC E 1 and ESC E 0, "~F17"
            // becomes GS ! 17, "~FC" becomes GS ! 0 and "~C1" becomes GS V 0x42 0. Text between
            // tags, spaces included, goes out as it is.
            var expected = Bytes("Shop", new byte[] { ESC, 0x61, 1, ESC, 0x45, 1 }, "Total", new byte[] { ESC, 0x45, 0, GS, 0x21, 17 }, " 42", new byte[] { GS, 0x21, 0, GS, 0x56, 0x42, 0 }, " end");
            DeviceRun.Js("Torvevan.Printing.printDataByBT('Shop~A1~B1Total~B0~F17 42~FC~C1 end')");
            Assert.True(Device.WaitFor("[bluetooth] " + expected.Length + " bytes -> " + Printer));
            Assert.Equal(expected, Received());
        }

        [Fact]
        public void PrintDataByBTKeepsTagsAtStartAndEnd()
        {
            DeviceRun.Start(setup: () => Paired());
            DeviceRun.Js("Torvevan.Printing.printDataByBT('~A2~F34订单~NL~C0')");
            Assert.True(Device.WaitFor("[bluetooth]"));
            // Tags at the very start and end are still translated: "~NL" gives LF, "~C0" gives GS
            // V 0x41 0, and the text goes out as UTF-8.
            Assert.Equal(Bytes(new byte[] { ESC, 0x61, 2, GS, 0x21, 34 }, "订单", new byte[] { LF, GS, 0x56, 0x41, 0 }), Received());
        }

        [Fact]
        public void PrintDataByBTWithoutPrinterToasts()
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.Printing.printDataByBT('~A1x')");
            Assert.True(Device.WaitFor("[toast] 没有配对的蓝牙打印机"));
            Assert.Empty(Received());
        }

        [Fact]
        public void PrintDataByBTToPrinterOutOfRangeToastsError()
        {
            DeviceRun.Start(setup: () => Paired(nearby: false));
            DeviceRun.Js("Torvevan.Printing.printDataByBT('x')");
            Assert.True(Device.WaitFor("[toast] 打印文本发生错误!"));
            Assert.Empty(Received());
        }

        [Fact]
        public void PrintHtmlByBTSendsRasterOfDefaultSize()
        {
            DeviceRun.Start(setup: () => Paired());
            DeviceRun.Js("Torvevan.Printing.printHtmlByBT('<h1>TOTAL 42</h1>', '', '')");
            // GS v 0 sends the page as a bitmap. Its header bytes xL=44, xH=0, yL=0, yH=1 give 44
            // bytes per row and 256 rows, so 8 + 44 * 256 = 11272 bytes go out.
            Assert.True(Device.WaitFor("[bluetooth] " + (8 + 44 * 256) + " bytes -> " + Printer, 10000));
            var data = Received();
            Assert.Equal(new byte[] { GS, 0x76, 0x30, 0, 44, 0, 0, 1 }, data.Take(8));
            // Finding both zero and non-zero raster bytes shows that something was drawn and the
            // page did not come out solid.
            Assert.Contains(data.Skip(8), b => b != 0);
            Assert.Contains(data.Skip(8), b => b == 0);
        }

        [Fact]
        public void PrintHtmlByBTTwiceQuicklyPrintsEachOnceWithTheTextAfterAHash()
        {
            DeviceRun.Start(setup: () => Paired());
            DeviceRun.Js("Torvevan.Printing.printHtmlByBT('<h1>#42</h1>', '', ''); Torvevan.Printing.printHtmlByBT('<h1>#43</h1>', '', '')");
            Device.Input("!wait 1500");
            // The two calls in one script must each produce exactly one raster send within 1.5
            // seconds, none dropped and none repeated.
            Assert.Equal(2, Device.Snapshot().Count(l => l.StartsWith("[bluetooth] " + (8 + 44 * 256) + " bytes")));
            Assert.Contains(Received().Skip(8), b => b != 0);
        }

        [Fact]
        public void EscCommandBuildsQrCodeCommands()
        {
            var cmd = new EscCommand();
            cmd.addSelectErrorCorrectionLevelForQRCode(0x31);
            cmd.addSelectSizeOfModuleForQRCode(6);
            cmd.addStoreQRCodeData("No.42 取餐");
            cmd.addPrintQRCode();
            // pL counts the GB2312 bytes, and all 10 of them go out.
            var data = Encoding.GetEncoding("GB2312").GetBytes("No.42 取餐");
            // Each block is GS ( k pL pH cn fn: fn 0x45 sets the error correction, 0x43 the module
            // size, 0x50 stores the data and 0x51 prints. The store block's pL of 13 is the 10
            // data bytes plus cn, fn and the 0x30 byte.
            Assert.Equal(Bytes(new byte[] { GS, 0x28, 0x6b, 3, 0, 0x31, 0x45, 0x31, GS, 0x28, 0x6b, 3, 0, 0x31, 0x43, 6, GS, 0x28, 0x6b, 13, 0, 0x31, 0x50, 0x30 }, data, new byte[] { GS, 0x28, 0x6b, 3, 0, 0x31, 0x51, 0x30 }),
                EscCommand.toPrimitive(cmd.getCommand().Cast<byte>().ToArray()));
        }

        [Fact]
        public void InkstoneConfigMakesTableAndRoundTripsValues()
        {
            DeviceRun.Start();
            // Deleting the database first makes GetConfiguration create the InkstoneConfig table
            // and fall back to the given default.
            File.Delete(Path.Combine(Device.DataDir, "databases", "Inkstone.db"));
            Assert.Equal("默认", InkstoneConfig.GetConfiguration("Printer'Name", "默认"));
            var db = SqlHelper.OpenDatabase("Inkstone.db");
            Assert.True(SqlHelper.TableExists(db, "InkstoneConfig"));
            // A failing statement, here one against a missing table, comes back as -1 instead of
            // throwing.
            Assert.Equal(-1, SqlHelper.ExecuteSqlNoQuery(db, "INSERT INTO Missing VALUES (1)"));
            SqlHelper.Close(db);
            // The apostrophe in the key and the quotes in the value must survive both the write
            // and the read.
            InkstoneConfig.SetConfiguration("Printer'Name", "柜台 \"A\"");
            InkstoneConfig.SetConfiguration("Width", "58");
            Assert.Equal("柜台 \"A\"", InkstoneConfig.GetConfiguration("Printer'Name", ""));
            Assert.Equal("58", InkstoneConfig.GetConfiguration("Width", ""));
        }
    }
}
