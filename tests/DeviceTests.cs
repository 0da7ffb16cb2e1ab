/*
 * Drives the main window against a device described by a device.ini file: each test writes its own
 * file, points SELSATIA_DEVICE_INI at it and runs on the GUI thread. It then checks the status
 * text, the id boxes and the buttons after opening, closing, unplugging and plugging. The plug
 * callback rewrites the same file, and Until pumps window messages while the program notices the
 * change. The later tests reach the device object through the form, write and read its parameters,
 * and queue input reports to check frame capture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ct_device;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Open / close and plug / unplug through MainForm and the stand-in device of
    // stubs/win32, then the program's access to the device's parameters and frames.
    public class DeviceTests
    {
        // What the device's parts hand to the core: an input report of the custom interface.
        [DllImport("libwin32stub.so")] static extern void dev_queue_input(byte[] report, int len);

        /// <summary>
        /// Builds the device.ini text; its fixed ids are what the tests expect in the window, for
        /// example serial 0x0BADCAFE shows as 0BADCAFE and firmware_id as F/W ID : T1.3.30 (r194).
        /// cs times cd gives the 576-sample frame that the image test checks.
        /// </summary>
        internal static string Ini(int attached, string vid, string pid)
        {
            return "[device]\nattached=" + attached + "\nvid=" + vid + "\npid=" + pid + "\npid_dbg=0x7661\n" +
                   "firmware_id=0x133010C2\nhardware_id=0x00008651\nserial=0x0BADCAFE\n" +
                   "xmls_id1=0x11223344\nxmls_id2=0x55667788\ntouches=10\ncs=32\ncd=18\n";
        }

        // Runs body (on the GUI thread) with a device of its own device.ini; plug(0/1) rewrites its attachment.
        internal static void WithDevice(int attached, Action<Action<int>> body, string vid = "0x0A45", string pid = "0x7660")
        {
            // A fresh file name for each call, so no two runs share a device file.
            string path = Path.Combine(Path.GetTempPath(), "selsatia_" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, Ini(attached, vid, pid));
            Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", path);
            try
            {
                // plug writes the file again with only the attached value changed, keeping this
                // run's vid and pid.
                Gui.Run(() => body(a => File.WriteAllText(path, Ini(a, vid, pid))));
            }
            finally
            {
                // Cleared and deleted even when an assertion throws, so no later test reads this
                // device.
                Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", null);
                File.Delete(path);
            }
        }

        // Lets the window take its messages until cond holds; false after ms.
        internal static bool Until(Func<bool> cond, int ms)
        {
            var watch = Stopwatch.StartNew();
            // Checks cond before the first wait, so it returns true at once if cond already holds;
            // between checks DoEvents lets the window handle its pending messages.
            while (!cond())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        internal static string Text(Form f, string box) { return Gui.Get<TextBox>(f, box).Text; }
        static SelsatiaDevice Device(Form main) { return Gui.Get<SelsatiaDevice>(main, "m_SelsatiaDevice"); }
        static bool Connected(Form main) { return Text(main, "textBox_Status") == "DUT (VID=0x0A45, PID=0x7660) is connected !"; }
        /// <summary>
        /// The window counts as closed only when the status shows the unload text and the button
        /// offers OPEN again.
        /// </summary>
        static bool Unloaded(Form main) { return Text(main, "textBox_Status") == "Unload device !" && Gui.Get<Button>(main, "StartAlgo").Text == "OPEN"; }

        [Fact]
        public void OpenShowsTheIdsOfDeviceIniAndCloseClearsThem()
        {
            WithDevice(1, plug =>
            {
                var main = Gui.Opened();
                Assert.Equal("F/W ID : T1.3.30 (r194)", Text(main, "textBox_Model"));
                Assert.Equal("0BADCAFE", Text(main, "textBox_SN"));
                Assert.Equal("00008651", Text(main, "textBox_HWID"));
                Assert.Equal("11223344", Text(main, "textBox_XmlID1"));
                Assert.Equal("55667788", Text(main, "textBox_XmlID2"));
                Assert.Equal("CLOSE", Gui.Get<Button>(main, "StartAlgo").Text);
                Assert.True(Gui.Get<Button>(main, "button_Start").Enabled && Gui.Get<Button>(main, "button_Golden").Enabled);

                // With the device open the button reads CLOSE, so this click closes it.
                Gui.Click(main, "StartAlgo");
                Assert.True(Unloaded(main));
                foreach (string box in new[] { "textBox_Model", "textBox_SN", "textBox_HWID", "textBox_XmlID1", "textBox_XmlID2" })
                    Assert.Equal("", Text(main, box));
                Assert.False(Gui.Get<Button>(main, "button_Start").Enabled || Gui.Get<Button>(main, "button_Golden").Enabled);
            });
            WithDevice(0, plug =>
            {
                var main = Gui.Start();
                // With nothing attached the click raises exactly one error box, which is answered
                // with OK, and the window stays closed.
                var seen = Gui.Answer(() => Gui.Click(main, "StartAlgo"), f => Gui.Close(f, DialogResult.OK));
                Assert.Equal(new[] { "Error Message: No SelsaTia device connected (VID=0x0A45, PID=0x7660) !" }, seen);
                Assert.True(Unloaded(main));
                Assert.False(Gui.Get<Button>(main, "button_Start").Enabled);
            });
        }

        [Fact]
        public void UnplugAndPlugMoveTheWindowThroughClosingAndOpening()
        {
            WithDevice(1, plug =>
            {
                var main = Gui.Opened();
                var device = Device(main);
                // Detaching the device in device.ini alone must make the program close within 3 s
                // and let go of both HID interfaces.
                plug(0);
                Assert.True(Until(() => Unloaded(main), 3000));
                Assert.Equal("", Text(main, "textBox_Model"));
                Assert.False(device.m_HidTouch.isDeviceAttached() || device.m_HidCustom.isDeviceAttached());

                plug(1);
                // Reattaching must reopen the device within 6 s and read its ids again.
                Assert.True(Until(() => Connected(main), 6000));
                Assert.Equal("F/W ID : T1.3.30 (r194)", Text(main, "textBox_Model"));
                Assert.Equal("11223344", Text(main, "textBox_XmlID1"));
                Assert.Equal("CLOSE", Gui.Get<Button>(main, "StartAlgo").Text);
                Assert.True(device.DeviceBootReady && Gui.Get<Button>(main, "button_Start").Enabled);
            });
        }

        [Fact]
        public void OpenTakesTheVidPidOfTheProgramsCustomerItem()
        {
            WithDevice(1, plug =>
            {
                var main = Gui.Start();
                // This device has VID 0x1234 and PID 0x5678, so opening with the default
                // 0x0A45/0x7660 finds nothing.
                var seen = Gui.Answer(() => Gui.Click(main, "StartAlgo"), f => Gui.Close(f, DialogResult.OK));
                Assert.Equal(new[] { "Error Message: No SelsaTia device connected (VID=0x0A45, PID=0x7660) !" }, seen);

                var customer = new testprogram.testitem.ConnectDevice(1u, 0, "Customer PID/VID");
                // As the status text below shows, the item's high limit is taken as the VID and
                // its low limit as the PID.
                customer.setHighLimit(0x1234);
                customer.setLowLimit(0x5678);
                Gui.Get<testprogram.TestProgram>(main, "m_TestProgram").addAfterTestItem(-1, customer);
                Gui.Click(main, "StartAlgo");
                Assert.Equal("DUT (VID=0x1234, PID=0x5678) is connected !", Text(main, "textBox_Status"));
                Assert.Equal("0BADCAFE", Text(main, "textBox_SN"));
            }, "0x1234", "0x5678");
        }

        [Fact]
        public void RandomAccessReadsBackWhatIsWritten()
        {
            WithDevice(1, plug =>
            {
                var main = Gui.Opened();
                var device = Device(main);
                device.openRandomAccessParameters();
                // Writes the 4 bytes of XMLS_ID1 at address 0x20; function_GetXMLID reads them
                // back further down.
                Assert.True(device.writeRandomAccessParameter(new RandomAccessParameter("XMLS_ID1", "", "", "", 0x20, 1, 4, "0xCAFE0001")));

                // a long value goes packet after packet; the program swaps the bytes of each word
                byte[] value = new byte[80];
                for (int i = 0; i < value.Length; i++)
                    value[i] = (byte)(3 * i + 1);
                // 80 bytes at address 0x100, passed as Base64; the two reads below take them back
                // as 56 and then 24 bytes.
                Assert.True(device.writeRandomAccessParameter(new RandomAccessParameter("Long", "", "", "", 0x100, 6, 80, Convert.ToBase64String(value))));
                byte[] first = new byte[56], rest = new byte[24];
                Assert.True(device.readRandomAccessParameter(0x100, first));
                Assert.True(device.readRandomAccessParameter(0x100 + 56, rest));
                // Each word comes back byte-swapped: for i = 0, first[0] must equal value[1] = 4,
                // and for i = 1, first[1] must equal value[0] = 1.
                for (int i = 0; i < value.Length; i++)
                    Assert.Equal(value[i ^ 1], i < 56 ? first[i] : rest[i - 56]);
                device.closeRandomAccessParameters();

                // function_GetXMLID is private, so reflection calls it; it must show the written
                // 0xCAFE0001 as CAFE0001.
                typeof(BriteFen.MainForm).GetMethod("function_GetXMLID", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
                Assert.Equal("CAFE0001", Text(main, "textBox_XmlID1"));
            });
        }

        /// <summary>
        /// Builds one 65-byte input report with byte 0 left at 0, then 0xAD, the frame number, the
        /// first sample index in little-endian, the count, and n two-byte little-endian samples
        /// from byte 6. 29 samples fill the report up to byte 63, so a 576-sample frame takes 20
        /// reports, the last one (first index 551) carrying 25.
        /// </summary>
        static byte[] ImageReport(int frame, int firstIndex, int n, Func<int, int> sample)
        {
            byte[] report = new byte[65];
            report[1] = 0xAD;
            report[2] = (byte)frame;
            report[3] = (byte)firstIndex;
            report[4] = (byte)(firstIndex >> 8);
            report[5] = (byte)n;
            for (int i = 0; i < n; i++)
            {
                report[6 + 2 * i] = (byte)sample(firstIndex + i);
                report[7 + 2 * i] = (byte)(sample(firstIndex + i) >> 8);
            }
            return report;
        }

        [Fact]
        public unsafe void ControllerGetImgTakesTheFirstWholeFrameAndLeavesTheImageWhenNoneComes()
        {
            WithDevice(1, plug =>
            {
                var main = Gui.Opened();
                var device = Device(main);
                byte* report = stackalloc byte[65];
                // Drains any reports already pending, so that ControllerGetImg sees only the ones
                // queued below.
                while (device.m_HidCustom.read_bytes(report, 65))
                    ;
                Assert.Equal(32 * 18, device.FrameWidth * device.FrameHeight);
                var image = new ushort[32 * 18];
                // A marker value: with no report queued, ControllerGetImg must leave every sample
                // unchanged.
                for (int i = 0; i < image.Length; i++)
                    image[i] = 0xEEEE;
                device.ControllerGetImg(image);
                Assert.All(image, v => Assert.Equal(0xEEEE, v));

                // frame 7 loses its second report, frame 8 comes whole
                for (int first = 0; first < image.Length; first += 29)
                    if (first != 29)
                        dev_queue_input(ImageReport(7, first, Math.Min(29, image.Length - first), i => 7), 65);
                // Each sample of frame 8 is 1000 plus its index, unlike the constant 7 of frame 7,
                // so the check below proves the incomplete frame 7 was passed over.
                for (int first = 0; first < image.Length; first += 29)
                    dev_queue_input(ImageReport(8, first, Math.Min(29, image.Length - first), i => 1000 + i), 65);
                device.ControllerGetImg(image);
                for (int i = 0; i < image.Length; i++)
                    Assert.Equal(1000 + i, image[i]);
            });
        }
    }
}
