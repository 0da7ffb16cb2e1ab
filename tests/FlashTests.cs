/*
 * Checks the firmware and parameter items end to end. Firmware and Parameters build the items, and
 * Run replaces the test list with them, presses START and returns the console text. Each test then
 * looks for the item's result line, which gives the item class, its name, PASS or FAIL and a code,
 * and sometimes a detail line showing the device value and the file value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using testprogram.testitem;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Program / Compare Firmware and Program / Compare Flash (XMLS): items run by START
    // against the stand-in's flash, PFlash and parameter memory.
    public class FlashTests
    {
        /// <summary>
        /// Walks up from the test binary's directory until one of its ancestors holds tests/data,
        /// so the data is found wherever the build puts its output.
        /// </summary>
        internal static string Data(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "tests", "data")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "tests", "data", name);
        }

        // The items as Configuration makes them (PTool_ItemList's constructors, UpdateItemDetail's values).
        static ProgFlash Firmware(uint subType, string file)
        {
            // Sub type 0 programs and any other value compares; the name given here is the one
            // printed in the result line.
            var item = new ProgFlash(subType, 0, subType == 0 ? "Program Firmware" : "Compare Firmware");
            item.setStrValue(file);
            return item;
        }

        static SetupConfig Parameters(uint subType, string file)
        {
            var item = new SetupConfig(subType, 0, subType == 0 ? "Program Flash (XMLS)" : "Compare Flash (XMLS)");
            item.setStrValue(file);
            return item;
        }

        // START with these items; returns the console.
        static string Run(BriteFen.MainForm main, params TestItem[] items)
        {
            var program = Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
            // Clears the list so that items from an earlier Run in the same window do not run
            // again.
            program.clearTestList();
            foreach (var item in items)
                program.addAfterTestItem(-1, item);
            Gui.Click(main, "button_Start");
            return Gui.Get<RichTextBox>(main, "richTextBox_Console").Text;
        }

        [Fact]
        public void FirmwareProgrammedComparesWithItsFileAndNotWithAnother()
        {
            Gui.Run(() =>
            {
                var main = Gui.Opened();
                // Programs fw_a.bin and then compares the flash with the same file; the checksum
                // line must show 4B82 twice.
                string console = Run(main, Firmware(0, Data("fw_a.bin")), Firmware(1, Data("fw_a.bin")));
                Assert.Contains(">>ProgFlash, Program Firmware, PASS, 0000", console);
                Assert.Contains(">>ProgFlash, Compare Firmware, PASS, 0000", console);
                Assert.Contains("Checksum(H)=4B82 (4B82)", console);
                Assert.Contains(">> PASS <<", console);

                // The flash still holds fw_a.bin, so comparing it with fw_b.bin fails with code
                // 0993.
                console = Run(main, Firmware(1, Data("fw_b.bin")));
                Assert.Contains(">>ProgFlash, Compare Firmware, FAIL, 0993, Checksum Mismatch", console);
                Assert.Contains(">> FAIL <<", console);
            });
        }

        [Fact]
        public void ParametersProgrammedToPFlashCompareAndAChangedValueFails()
        {
            // a device of its own (a copy of device.ini): the others keep their parameters
            string dir = Gui.TempDir();
            string ini = Path.Combine(dir, "device.ini");
            // Data("") is tests/data, so going up two levels reaches the folder that holds
            // stubs/win32.
            File.Copy(Path.Combine(Data(""), "..", "..", "stubs", "win32", "device.ini"), ini);
            Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", ini);
            try
            {
                ProgramAndCompareParameters(dir);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELSATIA_DEVICE_INI", null);
            }
        }

        static void ProgramAndCompareParameters(string dir)
        {
            Gui.Run(() =>
            {
                var main = Gui.Opened();
                string console = Run(main, Parameters(0, Data("params.xmls")), Parameters(1, Data("params.xmls")));
                Assert.Contains(">>SetupConfig, Program Flash (XMLS), PASS, 0000", console);
                Assert.Contains(">>SetupConfig, Compare Flash (XMLS), PASS, 0000", console);
                // After programming, the window shows the XMLS ids from the file.
                Assert.Equal("20261210", Gui.Get<TextBox>(main, "textBox_XmlID1").Text);
                Assert.Equal("00000105", Gui.Get<TextBox>(main, "textBox_XmlID2").Text);

                // the same parameters as plain XML, one value changed
                string plain = new SetupConfig(0u).decrypt_XMLSFile_Crypto(Data("params.xmls"));
                // decrypt_XMLSFile_Crypto returned the path of a decrypted file; its text is
                // copied here with 350 changed to 351, and then the decrypted file is deleted.
                string changed = Path.Combine(dir, "changed.xml");
                File.WriteAllText(changed, File.ReadAllText(plain).Replace("Value=\"350\"", "Value=\"351\""));
                File.Delete(plain);
                console = Run(main, Parameters(1, changed));
                // The mismatch line shows the device value first and the file value in brackets:
                // the flash keeps 350 while the file says 351.
                Assert.Contains("Touch threshold=350 (351)", console);
                Assert.Contains(">>SetupConfig, Compare Flash (XMLS), FAIL, 0993, Compare Parameter Error", console);

                // a string longer than its parameter: cut to what fits between its prefix and terminator
                string text = Path.Combine(dir, "text.xml");
                // Type 4 with Size 16 for a 15-character text; both programming and comparing must
                // pass after the cut.
                File.WriteAllText(text, "<Parameters><Parameter Name=\"Vendor\" Group=\"Identity\" Address=\"0x0300\" Type=\"4\" Size=\"16\" Value=\"Touch Panel Ltd\" /></Parameters>");
                console = Run(main, Parameters(0, text), Parameters(1, text));
                Assert.Contains(">>SetupConfig, Program Flash (XMLS), PASS, 0000", console);
                Assert.Contains(">>SetupConfig, Compare Flash (XMLS), PASS, 0000", console);
            });
        }

        [Fact]
        public void CompareWithBypassCalibDataLeavesOutTheCalibrationAPanelShiftStored()
        {
            string file = Path.Combine(Gui.TempDir(), "calib.xml");
            File.WriteAllText(file, "<Parameters><Parameter Name=\"Touch threshold\" Group=\"Touch\" Address=\"0x0440\" Type=\"2\" Size=\"2\" Value=\"350\" />" +
                "<Parameter Name=\"CALIBRATION_A[2]\" Group=\"Touch\" Address=\"0x0214\" Type=\"1\" Size=\"2\" Value=\"0x0000\" /></Parameters>");
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Opened();
                Gui.Get<CheckBox>(main, "checkBox_Continue").Checked = true;
                var bypass = Parameters(1, file);
                // A low limit of 1 sets this compare to bypass the calibration data.
                bypass.setLowLimit(1);
                string console = null;
                // Runs in order: program, Panel Shift (its dialog answered with -8 in all four DX
                // boxes), the bypassing compare, then a plain compare.
                Gui.Answer(() => console = Run(main, Parameters(0, file), new PanelShift(3, 0, "Panel Shift"), bypass, Parameters(1, file)), f =>
                {
                    for (int i = 0; i < 4; i++) Gui.Get<TextBox[]>(f, "textBox_DX")[i].Text = "-8";
                    Gui.Click(f, "button_OK");
                });
                Assert.Contains(">>PanelShift, Panel Shift, PASS", console);
                Assert.Contains(">>SetupConfig, Compare Flash (XMLS), PASS, 0000", console);
                // 8 pixels of 1280: an offset of 205
                Assert.Contains("CALIBRATION_A[2]=0x00CD (0x0000)", console);
                // The plain compare includes the changed calibration value and fails.
                Assert.Contains(">>SetupConfig, Compare Flash (XMLS), FAIL, 0993, Compare Parameter Error", console);
            });
        }

        [Fact]
        public void UnreadableFilesFailBeforeTheDeviceIsTouched()
        {
            string dir = Gui.TempDir();
            string broken = Path.Combine(dir, "broken.xmls");
            // Sixteen arbitrary bytes that do not decrypt as an XMLS file.
            File.WriteAllBytes(broken, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // a typed image whose signature at its end is not the MISR of the image
            byte[] image = File.ReadAllBytes(Data("fw_a.bin"));
            // Changes one image byte, so the signature that LoadFirmware computes no longer
            // matches the one stored at the end and it returns 1.
            image[100] ^= 0x55;
            string corrupt = Path.Combine(dir, "corrupt.bin");
            File.WriteAllBytes(corrupt, image);
            Gui.Run(() =>
            {
                var main = Gui.Opened();
                // A missing file and a corrupt one must report the same failure, code 0990.
                string console = Run(main, Firmware(0, Path.Combine(dir, "missing.bin")));
                Assert.Contains(">>ProgFlash, Program Firmware, FAIL, 0990, Firmware file unreadable", console);
                console = Run(main, Firmware(0, corrupt));
                Assert.Contains(">>ProgFlash, Program Firmware, FAIL, 0990, Firmware file unreadable", console);
                console = Run(main, Parameters(0, broken));
                Assert.Contains(">>SetupConfig, Program Flash (XMLS), FAIL, 0990, XMLS file unreadable", console);
                // No decrypted .dec file may be left beside the broken input, and decrypting that
                // input must return null.
                Assert.Empty(Directory.GetFiles(dir, "*.dec"));
                Assert.Null(new SetupConfig(0u).decrypt_XMLSFile_Crypto(broken));
            });
        }
    }
}
