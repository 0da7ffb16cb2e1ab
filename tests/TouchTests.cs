/*
 * Runs touch test items while the xdotool command moves and presses the X pointer, which the
 * opened device reports as touches. Open releases the pointer, parks it and opens the device. Add
 * appends an item to the window's own program through the addAfterTestItem overload for its exact
 * type, then sets its limits and string value. Run clicks START inside Gui.Answer so that dialogs
 * get the queued answers. Alongside it, a 50 ms timer calls a tick callback, and the callbacks
 * start pointer gestures once the FullScreen window is visible. WithDevice copies
 * stubs/win32/device.ini, edited as given, to a temp file named by SELSATIA_DEVICE_INI and
 * restores the previous value afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using testprogram.testitem;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Touch items (Draw Test, TouchPanel items, Panel Shift) with the X pointer as the stand-in's panel.
    public class TouchTests
    {
        const int W = 1280, H = 1024;   // the Xvfb screen of tests/run.sh

        static void Xdo(string args)
        {
            // Runs xdotool directly and waits, so each call finishes its pointer actions before
            // the test goes on.
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        static void Pump(int ms)
        {
            int end = Environment.TickCount + ms;
            // Pumps messages on the test thread so that pointer events reach the forms during the
            // wait.
            while (Environment.TickCount < end) { Application.DoEvents(); Thread.Sleep(5); }
        }

        static BriteFen.MainForm Open()
        {
            // Releases any button 1 still held from an earlier test and parks the pointer at (5,
            // 1000), near the bottom-left of the 1280 x 1024 screen.
            Xdo("mouseup 1 mousemove 5 1000");
            return Gui.Opened();
        }

        static T Add<T>(BriteFen.MainForm main, T item, double low, double high, string str) where T : TestItem
        {
            var program = Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
            // Picks the overload whose second parameter is exactly T, and -1 appends the item.
            program.GetType().GetMethod("addAfterTestItem", new[] { typeof(int), typeof(T) }).Invoke(program, new object[] { -1, item });
            // Limits and string are set after adding, on the same object the program holds.
            item.setLowLimit(low);
            item.setHighLimit(high);
            item.setStrValue(str);
            return item;
        }

        // START; answers the dialogs; calls tick every 50 ms while the program runs. Returns the console.
        static string Run(BriteFen.MainForm main, Action tick, params Action<Form>[] answers)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            if (tick != null) timer.Tick += (s, e) => tick();
            timer.Start();
            // Gui.Answer polls with its own timers. This timer ticks beside them on the same
            // thread while START blocks, and the pointer button is released even if the run
            // throws.
            try { Gui.Answer(() => Gui.Click(main, "button_Start"), answers); }
            finally { timer.Stop(); timer.Dispose(); Xdo("mouseup 1"); }
            return Gui.Get<RichTextBox>(main, "richTextBox_Console").Text;
        }

        static bool FullScreenShown()
        {
            return Application.OpenForms.OfType<BriteFen.FullScreen>().Any(f => f.Visible);
        }

        static double Value(string console, string name)
        {
            // Takes the number after the first name=, with an optional minus sign and decimal
            // point. If name is absent, the group is empty and double.Parse throws.
            return double.Parse(Regex.Match(console, Regex.Escape(name) + "=(-?[0-9.]+)").Groups[1].Value);
        }

        // Runs body on a device of its own (a fresh parameter memory): device.ini as edit changes it.
        static void WithDevice(Func<string, string> edit, Action body)
        {
            // GetTempFileName creates an empty file, which is overwritten below. The old variable
            // value is kept so it can be restored.
            string ini = Path.GetTempFileName(), old = Environment.GetEnvironmentVariable("SELSATIA_DEVICE_INI");
            // Walks up from the test binaries' directory to the first directory that holds
            // stubs/win32/device.ini.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/win32/device.ini"))) dir = Path.GetDirectoryName(dir);
            File.WriteAllText(ini, edit(File.ReadAllText(Path.Combine(dir, "stubs/win32/device.ini"))));
            // Set before Gui.Run so that the device opened in body reads this file.
            Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", ini);
            try
            {
                Gui.Run(body);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", old);
                File.Delete(ini);
            }
        }

        [Fact]
        public void DrawTestPassesWhenTheBarsAreStrokedAndFailsOnTimeout()
        {
            Gui.Run(() =>
            {
                var main = Open();
                // With a high limit of 1 and nothing drawn, the first run ends in a timeout.
                var draw = Add(main, new DrawBar(0, 0, "Draw Test"), 2, 1, "1;0;5");
                Assert.Contains(">>DrawBar, Draw Test, FAIL, 1007, Draw Test Timeout", Run(main, null));

                // touches nobody reads before the test are old: they do not delay the strokes
                Xdo("mousemove 5 1000 mousedown 1 sleep 1 mouseup 1");
                // Gives the stale press and release time to arrive before the next run.
                Pump(300);
                // two bars: rows 1 and 3 of five; a stroke along each
                draw.setHighLimit(20);
                // Strokes are started once per run, on the first tick that finds FullScreen
                // visible.
                bool started = false;
                string console = Run(main, () =>
                {
                    if (started || !FullScreenShown()) return;
                    started = true;
                    string stroke = "";
                    // y = 307 and 716, that is 3/10 and 7/10 of 1024: the middles of rows 1 and 3
                    // when the screen is split into five rows counted from 0.
                    foreach (int y in new[] { 3 * H / 10, 7 * H / 10 })
                    {
                        stroke += " mousemove 2 " + y + " mousedown 1";
                        // 40-pixel steps with a 30 ms pause each, from x = 2 to W - 2, so every
                        // stroke covers the full width.
                        for (int x = 40; x < W; x += 40) stroke += " mousemove " + x + " " + y + " sleep 0.03";
                        stroke += " mousemove " + (W - 2) + " " + y + " sleep 0.05 mouseup 1";
                    }
                    // Not waited for: the strokes play out after this tick returns, while START's
                    // loop takes in the touches.
                    Process.Start(new ProcessStartInfo("xdotool", stroke) { UseShellExecute = false });
                });
                Assert.Contains(">>DrawBar, Draw Test, PASS, 0000", console);
            });
        }

        [Fact]
        public void TouchPanelItemsShowTheDeviceDataAndWriteItToTheConsole()
        {
            WithDevice(ini => ini, () =>
            {
                var main = Open();
                // The five TouchPanel items run in order, and the dialogs they open take the three
                // answers below in order.
                Add(main, new TouchPanel(0, 0, "Calibration"), 1, 0, "0");
                Add(main, new TouchPanel(4, 0, "DX/DY Manual"), 100, 50, "0");
                Add(main, new TouchPanel(2, 0, "Get X/Y Value"), 2, 0, "0");
                Add(main, new TouchPanel(1, 0, "Show Touch Data"), 15, 0, "0");
                Add(main, new TouchPanel(3, 0, "Show Gaussian"), 1, 0, "0");
                string console = Run(main, null,
                    f => { Gui.Type(f, "textBox_Width", "12.5"); Gui.Type(f, "textBox_Height", "-5"); Gui.Click(f, "button_OK"); },
                    f =>
                    {
                        // The second answer presses and holds at (640, 256) for 0.3 s, then pumps
                        // before closing the dialog.
                        Xdo("mousemove 640 256 mousedown 1 sleep 0.3 mouseup 1");
                        Pump(600);
                        Gui.Click(f, "button_Close");
                    },
                    f => { Pump(300); Gui.Click(f, "button_Close"); });

                // Calibration with AUTOCAL_GEN_CONF: generated configuration, DX/DY 0
                Assert.Contains("AUTOCAL_GEN_CONF=1", console);
                Assert.Contains(">>TouchPanel, Calibration, PASS", console);
                // 12.5 of 100 mm, -5 of 50 mm, in 1/4096: 512 and -409; the edges move by 8 units each
                Assert.Contains("DX=512", console);
                Assert.Contains("DY=-409", console);
                // X0 = 8 x 512 = 4096 and Yn = 32767 - 8 x 409 = 29495. The same 4096 and 3272
                // shift the touch at (640, 256) from 16384 and 8192.
                Assert.Contains("X0=4096", console);
                Assert.Contains("Xn=32767", console);
                Assert.Contains("Y0=0", console);
                Assert.Contains("Yn=29495", console);
                // no calibration written to this device's parameter memory
                Assert.Contains("CALIBRATION_A[0]=0", console);
                // the touch at (640, 256) as the device reports it: moved by DX/DY
                Assert.Contains("X_coord[1]=" + (16384 + 4096) + ", Y_coord[1]=" + (8192 - 3272), console);
                Assert.True(Value(console, "Timestamp(32 bits)") > 0);
                // the frames of device.ini: adc_baseline 2000, adc_noise 8
                Assert.InRange(Value(console, "Processing_Max"), 1992, 2008);
                Assert.DoesNotContain("FAIL", console);

                // back to no DX/DY
                var program = Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
                // Clears the items so that the next run holds only the DX/DY step.
                program.clearTestList();
                Add(main, new TouchPanel(4, 0, "DX/DY Manual"), 100, 100, "0");
                Assert.Contains("DX=0", Run(main, null, f => Gui.Click(f, "button_OK")));
            });
        }

        [Fact]
        public void MeasureSpotsGivesTheShiftOfTheTouchesAndInverseEdgeGivesItBack()
        {
            Gui.Run(() =>
            {
                var main = Open();
                var spots = Add(main, new PanelShift(0, 0, "Measure Spots"), 0, 0, "0");
                // Ten touches per spot. The tick below presses once at each spot as the item moves
                // from one spot to the next.
                spots.m_NbOfTouchPerSpot = 10;
                Add(main, new PanelShift(2, 0, "Inverse Edge Corner"), 0, 0, "0");
                int done = -1;
                string console = Run(main, () =>
                {
                    // Acts once per spot, only while FullScreen is visible, and only for spots 0
                    // to 2.
                    if (!FullScreenShown() || spots.m_SpotIndex >= 3 || spots.m_SpotIndex == done) return;
                    done = spots.m_SpotIndex;
                    // Targets are in units of 0..32767. Scaling by W/32767 and H/32767 gives the
                    // pixel: a target X of 16384 maps to 640, and pressing at 652 adds the
                    // 12-pixel shift.
                    var t = spots.m_TargetedXY[done];
                    // each touch 12 pixels right of and 6 below its cross
                    Xdo("mouseup 1 mousemove " + (Math.Round(t.X * (double)W / 32767) + 12) + " " + (Math.Round(t.Y * (double)H / 32767) + 6) + " mousedown 1");
                });
                Assert.Contains(">>PanelShift, Measure Spots, PASS", console);
                // within a pixel: the crosses are not all on whole pixels
                Assert.InRange(Value(console, "OffsetX"), -12 * 32767.0 / W - 26, -12 * 32767.0 / W + 26);
                Assert.InRange(Value(console, "OffsetY"), -6 * 32767.0 / H - 32, -6 * 32767.0 / H + 32);
                Assert.InRange(Value(console, "AffineA00"), 0.99, 1.01);
                for (int i = 0; i < 4; i++)
                {
                    // The corner shifts DX0..DX3 and DY0..DY3 come out in pixels: 12 and 6, each
                    // within one pixel.
                    Assert.InRange(Value(console, "DX" + i), 11, 13);
                    Assert.InRange(Value(console, "DY" + i), 5, 7);
                }
                Assert.Contains(">>PanelShift, Inverse Edge Corner, PASS", console);

                // Measure Edge Corner from entered shifts, then back to the identity
                var program = Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
                program.clearTestList();
                Add(main, new PanelShift(1, 0, "Measure Edge Corner"), 0, 0, "0");
                Add(main, new PanelShift(2, 0, "Inverse Edge Corner"), 0, 0, "0");
                console = Run(main, null, f =>
                {
                    // Enters -8 and 4 for all four corners; DX3 and DY3 then read back within 0.2.
                    for (int i = 0; i < 4; i++) { Gui.Get<TextBox[]>(f, "textBox_DX")[i].Text = "-8"; Gui.Get<TextBox[]>(f, "textBox_DY")[i].Text = "4"; }
                    Gui.Click(f, "button_OK");
                });
                Assert.Contains(">>PanelShift, Measure Edge Corner, PASS", console);
                Assert.InRange(Value(console, "DX3"), -8.2, -7.8);
                Assert.InRange(Value(console, "DY3"), 3.8, 4.2);
                program.clearTestList();
                Add(main, new PanelShift(1, 0, "Measure Edge Corner"), 0, 0, "0");
                // Confirming the entry dialog without typing also passes.
                Assert.Contains(">>PanelShift, Measure Edge Corner, PASS", Run(main, null, f => Gui.Click(f, "button_OK")));
            });
        }

        [Fact]
        public void CancelAndOutOfRangeEntriesFail()
        {
            Gui.Run(() =>
            {
                var main = Open();
                Add(main, new TouchPanel(4, 0, "DX/DY Manual"), 100, 100, "0");
                var seen = new System.Collections.Generic.List<string>();
                // In the first answer, 150 exceeds the width limit of 100, so OK shows a warning
                // and blocks. The second answer records and closes that warning, after which the
                // first answer clicks Cancel.
                string console = Run(main, null,
                    f => { Gui.Type(f, "textBox_Width", "150"); Gui.Click(f, "button_OK"); Gui.Click(f, "button_Cancel"); },
                    f => { seen.Add(Gui.MessageText(f)); Gui.Close(f, DialogResult.OK); });
                Assert.Equal(new[] { "Warning: DX/DY out of range !!" }, seen);
                Assert.Contains(">>TouchPanel, DX/DY Manual, FAIL, 1006, User cancel entry data", console);

                var program = Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
                program.clearTestList();
                Add(main, new PanelShift(1, 0, "Measure Edge Corner"), 0, 0, "0");
                // Cancelling the edge entry gives code 1005, while cancelling the DX/DY entry gave
                // 1006.
                Assert.Contains(">>PanelShift, Measure Edge Corner, FAIL, 1005, User Cancel Action", Run(main, null, f => Gui.Click(f, "button_Cancel")));

                program.clearTestList();
                // The draw is given a long time allowance of 20, so the escape button ends it
                // rather than a timeout.
                Add(main, new DrawBar(0, 0, "Draw Test"), 1, 20, "0;0;3");
                bool pressed = false;
                console = Run(main, () =>
                {
                    if (pressed || !FullScreenShown()) return;
                    pressed = true;
                    // The escape button on FullScreen cancels the draw with 1005, the same code as
                    // the cancelled edge entry.
                    Gui.Click(Application.OpenForms.OfType<BriteFen.FullScreen>().First(), "button_escape");
                });
                Assert.Contains(">>DrawBar, Draw Test, FAIL, 1005, User Cancel Action", console);
            });
        }

        [Fact]
        public void PanelShiftRefusesFirmwareOlderThanT1330()
        {
            // Only the firmware_id line changes, to a value one below the default in
            // stubs/win32/device.ini.
            WithDevice(ini => ini.Replace("firmware_id=0x133010C2", "firmware_id=0x133010C1"), () =>
            {
                var main = Open();
                Add(main, new PanelShift(0, 0, "Measure Spots"), 0, 0, "0");
                string console = Run(main, null);
                Assert.Contains("Please upgrade your firmware to 1.3.30 r194 or greater.", console);
                Assert.Contains(">>PanelShift, Measure Spots, FAIL, 1002, Not support legacy model", console);
            });
        }
    }
}
