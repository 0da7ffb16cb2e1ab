/*
 * Runs Open/Short and Noise test items against a device described by a temporary device.ini. The
 * path to that file reaches the program through the SELSATIA_DEVICE_INI environment variable.
 * OnPanel writes the file, opens the device with continue-on-fail checked, runs the body and
 * closes the device; afterwards it clears the variable and deletes the file. Start replaces the
 * window's private test program with a new one built from the given items. The new program shares
 * the opened device and reports to the window's start and stop handlers. Start then clicks START
 * and returns the console text. The golden-file test depends on its order: the Golden button
 * writes the file first, and the advanced items then read it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriteFen;
using testprogram;
using testprogram.testitem;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Open/Short and Noise items and the golden file, on the stand-in's ADC frames
    // (device.ini: 32 x 18 channels, baseline 2000, noise 8; an open cell reads 500, a shorted one 3500).
    public class OpenShortNoiseTests
    {
        /// <summary>
        /// Lies next to the application assembly. Tests delete it before and after use so that one
        /// test's golden file does not feed another test.
        /// </summary>
        static readonly string Golden = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "ptool_golden_limit.ini");

        // A temp device.ini (as stubs/win32's) with these cells, for the device opened next.
        static string PanelIni(string open, string shorted, string cs)
        {
            // A unique temp name for each call. The variable set below points the next device
            // opened at this file.
            string ini = Path.Combine(Path.GetTempPath(), "selsatia_adc_" + Guid.NewGuid().ToString("N") + ".ini");
            // Identity and geometry are fixed with cd=18. Only cs and the open and short cell
            // lists vary. A cell such as 5:3 names CS channel 5 first, as the failing CS05 lines
            // below show.
            File.WriteAllText(ini, "[device]\nattached=1\nvid=0x0A45\npid=0x7660\npid_dbg=0x7661\nfirmware_id=0x133010C2\n" +
                "hardware_id=0x00008650\nserial=0x12345678\ntouches=10\ncs=" + cs + "\ncd=18\nadc_baseline=2000\nadc_noise=8\n" +
                "open_cells=" + open + "\nshort_cells=" + shorted + "\n");
            Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", ini);
            return ini;
        }

        // Runs body with the main window open on a device of these cells.
        static void OnPanel(string open, string shorted, Action<MainForm> body, string cs = "32")
        {
            // The file is created before Gui.Run so that the variable is already set when the
            // window opens the device.
            string ini = PanelIni(open, shorted, cs);
            try
            {
                Gui.Run(() =>
                {
                    var main = Gui.Start();
                    Gui.Click(main, "StartAlgo");
                    // START is enabled only once OPEN has succeeded, so this stops the test early
                    // when the file's device did not open.
                    Assert.True(Gui.Get<Button>(main, "button_Start").Enabled, "device not opened");
                    // Continue-on-fail lets every item run, so one console can show the lines of
                    // several failing items.
                    Gui.Get<CheckBox>(main, "checkBox_Continue").Checked = true;
                    body(main);
                    // Clicks StartAlgo a second time to close the device opened above before the
                    // thread's forms are disposed.
                    Gui.Click(main, "StartAlgo");
                });
            }
            finally
            {
                // Runs even when the body fails, so a later test cannot open this file's device.
                Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", null);
                File.Delete(ini);
            }
        }

        static OpenShort OS(uint subType, double low, double high, string str)
        {
            // subType picks the statistic: 0 Avg and 1 Std; 10 is Avg against the golden file; 20
            // and 21 are the per-cell Avg and Std. In str, the first field is the sample size and
            // the second the channel mode.
            return Gui.Item(new OpenShort(subType, 0, "Open Short"), low, high, str);
        }

        static NoiseTest Noise(uint subType, double low, double high, string mode = "0")
        {
            // Subtype 0 is Min, judged against the low limit, and 1 is Max, judged against the
            // high limit; 10 and 11 are their golden-file forms. mode "1" names lines Y.. instead
            // of CS...
            return Gui.Item(new NoiseTest(subType, 0, "Noise Test"), low, high, mode);
        }

        // START with these items as the only program; the console it leaves.
        static string Start(MainForm main, params TestItem[] items)
        {
            // The new program holds only these items. It takes over the device object the window's
            // own program has already opened instead of opening another.
            var program = new TestProgram();
            program.m_SelsatiaDevice = Gui.Get<TestProgram>(main, "m_TestProgram").m_SelsatiaDevice;
            // The window's handlers are attached so this run reports to the window the way its own
            // program does.
            program.EventStartRun += main.CatchStartPToolRun;
            program.EventStopRun += main.CatchStopPToolRun;
            foreach (TestItem item in items)
            {
                // Each item is passed as its concrete type so that the matching addAfterTestItem
                // overload is chosen. -1 appends, so items run in argument order.
                if (item is OpenShort)
                    program.addAfterTestItem(-1, (OpenShort)item);
                else
                    program.addAfterTestItem(-1, (NoiseTest)item);
            }
            // m_TestProgram is private, so it is replaced by reflection, and START then runs this
            // program.
            typeof(MainForm).GetField("m_TestProgram", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(main, program);
            Gui.Click(main, "button_Start");
            // The console already holds the results when the click returns, so the run completes
            // inside START's click.
            return Gui.Get<RichTextBox>(main, "richTextBox_Console").Text;
        }

        [Fact]
        public void OpenShortAvgAndStdPassOnAGoodPanelAndFailOnAnOpenOrShortedCell()
        {
            OnPanel("", "", main =>
            {
                // On a good panel, the Avg limits 1950..2050 surround the 2000 baseline, and Std
                // 0..20 covers a noise of 8.
                string console = Start(main, OS(0, 1950, 2050, "4;0;0"), OS(1, 0, 20, "4;0;0"));
                Assert.Contains(">>OpenShort, Open Short - Avg, PASS, 0000", console);
                Assert.Contains(">>OpenShort, Open Short - Std, PASS, 0000", console);
                // 50 channels: cs=32 plus cd=18.
                Assert.Contains("50 channels tested, 0 failed", console);
            });
            OnPanel("5:3", "20:10", main =>
            {
                string console = Start(main, OS(0, 1950, 2050, "4;0;0"), OS(1, 0, 20, "4;0;0"));
                Assert.Contains(">>OpenShort, Open Short - Avg, FAIL, 3000, Open/Short Out Of Limit", console);
                Assert.Contains(">>OpenShort, Open Short - Std, FAIL, 3001, Open/Short Out Of Limit", console);
                // One cell of a CS column's 18 is off by 1500. The open cell at 500 pulls CS05's
                // mean to about 2000 - 1500/18 = 1917. The shorted cell at 3500 pulls CS20 to
                // about 2083.
                Assert.Matches(@"CS05 = 19[01]\d \(1950 ~ 2050\) FAIL", console);
                Assert.Matches(@"CS20 = 20[89]\d \(1950 ~ 2050\) FAIL", console);
                Assert.Contains("50 channels tested, 4 failed", console);
                Assert.Contains(">> FAIL <<", console);
            });
        }

        [Fact]
        public void NoiseMinAndMaxPassAndFailOnTheirLimits()
        {
            OnPanel("", "", main =>
            {
                // Readings stay within 2000 ± 8. Min with low 1992 and Max with high 2008
                // therefore pass, while the limits 2001 and 1999 fall inside the noise band and
                // fail.
                string console = Start(main, Noise(0, 1992, 0), Noise(1, 0, 2008), Noise(0, 2001, 0), Noise(1, 0, 1999));
                Assert.Contains(">>NoiseTest, ADC Level - Min, PASS, 0000", console);
                Assert.Contains(">>NoiseTest, ADC Level - Max, PASS, 0000", console);
                Assert.Contains(">>NoiseTest, ADC Level - Min, FAIL, 4000, ADC Level Out Of Limit", console);
                Assert.Contains(">>NoiseTest, ADC Level - Max, FAIL, 4001, ADC Level Out Of Limit", console);
                Assert.Matches(@"CS31 Min = 199\d \(< 2001\) FAIL", console);
                Assert.Matches(@"CS00 Max = 200\d \(> 1999\) FAIL", console);
            });
        }

        [Fact]
        public void GoldenButtonWritesTheFileThatLaterRunsReadBack()
        {
            // Starts with no golden file, so the file's contents can only come from the Golden
            // button below.
            File.Delete(Golden);
            OnPanel("", "", main =>
            {
                Gui.Click(main, "button_Golden");
                Assert.Contains(">> PASS <<", Gui.Get<RichTextBox>(main, "richTextBox_Console").Text);
                string[] lines = File.ReadAllLines(Golden);
                // The section headers, in file order.
                Assert.Equal(new[] { "[OPEN_SHORT]", "[NOISE]", "[RAW_AVG]", "[RAW_STD]" }, lines.Where(l => l.StartsWith("[")).ToArray());
                int[] csAvg = lines.First(l => l.StartsWith("CS_AVG=")).Substring(7).Split(',').Select(int.Parse).ToArray();
                // CS_AVG has 96 entries although cs is 32. The first 32 hold the channel averages
                // and the rest are zero.
                Assert.Equal(96, csAvg.Length);
                Assert.All(csAvg.Take(32), v => Assert.InRange(v, 1995, 2005));
                Assert.All(csAvg.Skip(32), v => Assert.Equal(0, v));
                int[] csMin = lines.First(l => l.StartsWith("CS_MIN=")).Substring(7).Split(',').Select(int.Parse).ToArray();
                // Per-channel minimums fall in the noise band at or below the baseline, from 2000
                // - 8 up to 2000.
                Assert.All(csMin.Take(32), v => Assert.InRange(v, 1992, 2000));

                // Golden-file and per-cell items use a tolerance of 10 around the golden values,
                // and Noise uses 2. The same panel that wrote the file passes them all.
                string console = Start(main, OS(10, 10, 10, "8;0;0"), OS(20, 10, 10, "8;0;0"), Noise(10, 2, 0), Noise(11, 0, 2));
                Assert.Contains(">>OpenShort_Adv, Open Short - Avg, PASS", console);
                Assert.Contains(">>OpenShort_Cell, Open Short - Avg, PASS", console);
                // 576 cells = 32 x 18.
                Assert.Contains("576 cells tested, 0 failed", console);
                Assert.Contains(">>NoiseTest_Adv, ADC Level - Min, PASS", console);
                Assert.Contains(">>NoiseTest_Adv, ADC Level - Max, PASS", console);

                // the run reads the file: a changed golden CS_AVG fails the same panel
                File.WriteAllLines(Golden, lines.Select(l => l.StartsWith("CS_AVG=") ? "CS_AVG=" + string.Join(",", Enumerable.Repeat("3000", 96)) : l));
                // A golden CS value of 3000 with tolerance 10 gives the range 2990 ~ 3010, so
                // every CS channel near 2000 fails.
                console = Start(main, OS(10, 10, 10, "8;0;0"));
                Assert.Contains(">>OpenShort_Adv, Open Short - Avg, FAIL, 3100, Open/Short Out Of Limit", console);
                Assert.Matches(@"CS00 = (19|20)\d\d \(2990 ~ 3010\) FAIL", console);
                // 32 failed: all CS channels, whose golden value changed. The 18 CD channels keep
                // their golden values and pass.
                Assert.Contains("50 channels tested, 32 failed", console);
            });
            // Removed so that the second panel starts without a golden file and later tests find
            // none.
            File.Delete(Golden);

            // a panel of no channels gives no frames: no file, no PASS
            OnPanel("", "", main =>
            {
                // This panel is opened with cs=0, the last OnPanel argument. The button then
                // neither writes the file nor reports PASS.
                Gui.Click(main, "button_Golden");
                Assert.DoesNotContain(">> PASS <<", Gui.Get<RichTextBox>(main, "richTextBox_Console").Text);
                Assert.False(File.Exists(Golden));
                // nor do the items judge a frame that did not come
                string console = Start(main, OS(0, 1950, 2050, "4;0;0"), Noise(0, 1992, 0));
                // With no frame to judge, each item fails with Read Image Error.
                Assert.Contains(">>OpenShort, Open Short - Avg, FAIL, 3000, Read Image Error", console);
                Assert.Contains(">>NoiseTest, ADC Level - Min, FAIL, 4000, Read Image Error", console);
            }, "0");
        }

        [Fact]
        public void AdvancedAndCellItemsFailWithoutAGoldenFile()
        {
            // With no golden file, every advanced and per-cell item has to fail.
            File.Delete(Golden);
            OnPanel("", "", main =>
            {
                string console = Start(main, OS(10, 100, 100, "2;0;0"), OS(21, 100, 100, "2;0;0"), Noise(11, 0, 100));
                // The codes are 3100 for golden Avg, 3201 for per-cell Std and 4101 for golden
                // Max.
                Assert.Contains(">>OpenShort_Adv, Open Short - Avg, FAIL, 3100, Golden File Not Found", console);
                Assert.Contains(">>OpenShort_Cell, Open Short - Std, FAIL, 3201, Golden File Not Found", console);
                Assert.Contains(">>NoiseTest_Adv, ADC Level - Max, FAIL, 4101, Golden File Not Found", console);
            });
        }

        [Fact]
        public void TpChannelModeNamesThePanelLinesAndTurnsTheResultMatrix()
        {
            OnPanel("5:3", "", main =>
            {
                int gridW = 0, gridH = 0;
                string cell = null;
                // Like Answer's timers, this timer ticks on the test thread while START runs, and
                // it reads the FullScreen result window whenever one is visible.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Ticks before the window appears do nothing.
                    FullScreen full = Application.OpenForms.OfType<FullScreen>().FirstOrDefault(f => f.Visible);
                    if (full == null)
                        return;
                    gridW = full.touchPanelWidth;
                    gridH = full.touchPanelHeight;
                    // The open cell's coordinates 5 and 3 index m_MsgXY.
                    cell = full.m_MsgXY[5, 3];
                    // The window is closed once its data has been read.
                    full.Close();
                };
                timer.Start();
                // The second field 1 in "2;1;1" and the Noise mode "1" name the lines Y..; Noise
                // mode "0" keeps the CS.. names.
                string console = Start(main, OS(0, 1950, 2050, "2;1;1"), Noise(0, 1900, 0, "1"), Noise(0, 1900, 0, "0"));
                timer.Dispose();
                Assert.Matches(@"Y05 = 19[01]\d \(1950 ~ 2050\) FAIL", console);
                Assert.DoesNotContain("CS05 =", console);
                // The Min of a line holding the open cell is that cell's reading, about 500 ± 8.
                Assert.Matches(@"Y05 Min = 49\d|Y05 Min = 50\d", console);
                Assert.Matches(@"CS05 Min = 49\d|CS05 Min = 50\d", console);
                // Turned matrix: width 18 and height 32, the reverse of cs=32 by cd=18.
                Assert.Equal(18, gridW);
                Assert.Equal(32, gridH);
                Assert.InRange(int.Parse(cell), 490, 510);
            });
        }

        [Fact]
        public void SampleSizeIsBoundedToOneAndThirtyTwo()
        {
            OnPanel("", "", main =>
            {
                // The sample sizes 0, 99 and an empty string become 1, 32 and 1.
                string console = Start(main, OS(0, 1950, 2050, "0;0;0"), OS(1, 0, 20, "99;0;0"), OS(1, 0, 20, ""));
                Assert.Contains("OpenShort / Open Short - Avg : Sample Size 1, Channel Mode IC", console);
                Assert.Contains("OpenShort / Open Short - Std : Sample Size 32, Channel Mode IC", console);
                Assert.Contains("OpenShort / Open Short - Std : Sample Size 1, Channel Mode IC", console);
                Assert.DoesNotContain("FAIL", console);
            });
        }
    }
}
