/*
 * Builds test programs in code or through the Configuration dialog, stores them as encrypted
 * program files, and checks how the main window loads and runs them with START. WriteProgram
 * serializes items with saveProgram, encrypts the result with Module1.Encrypt_file and returns the
 * .enc path handed to Gui.Start. Tests that need a device go through DeviceTests.WithDevice. Run
 * clicks OPEN only while the device is closed, then presses START with the chosen continue-on-fail
 * setting. The Configuration test drives PTool_Params and PTool_ItemList through Gui.Answer. It
 * then checks the saved file through what the main window loaded afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Test programs edited in Configuration, loaded and run by START.
    public class ProgramTests
    {
        // PTool_Params: adds the item at index of PTool_ItemList's list.
        static void AddItem(Form param, int index)
        {
            Gui.Click(param, "button_addItem");
            // The most recently opened item list is used.
            var list = Application.OpenForms.OfType<BriteFen.PTool_ItemList>().Last();
            // index chooses the item kind by its place in the list box.
            Gui.Get<ListBox>(list, "listBox1").SelectedIndex = index;
            Gui.Click(list, "button_add");
            // Processes the pending messages from the add before the next step.
            Application.DoEvents();
        }

        // PTool_Params: selects the item at position and types value into row of its grid, then Update.
        static void EditItem(Form param, int position, int row, string value)
        {
            var view = Gui.Get<ListView>(param, "listView1");
            // Clears the selection first so that only the item at position is selected and edited.
            foreach (ListViewItem li in view.Items) li.Selected = false;
            view.Items[position].Selected = true;
            // The first grid in arrayDGV is edited. row picks a parameter row, and its Value
            // column receives the text.
            var grid = Gui.Get<DataGridView[]>(param, "arrayDGV")[0];
            grid.CurrentCell = grid.Rows[row].Cells["Value"];
            // The value goes through the grid's edit cycle, so the grid's end-edit handling sees
            // the new text.
            grid.BeginEdit(true);
            grid.EditingControl.Text = value;
            grid.EndEdit();
            Gui.Click(param, "button_Update");
        }

        static void Password(Form f)
        {
            // The password that uncovers the advanced functions in MainFormTests.
            Gui.Type(f, "textBox_Password", "12345678");
            Gui.Click(f, "button_OK");
        }

        static testprogram.TestProgram Program(BriteFen.MainForm main)
        {
            return Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
        }

        // A program file as Configuration saves it: saveProgram's XML, encrypted.
        static string WriteProgram(params testprogram.testitem.TestItem[] items)
        {
            var program = new testprogram.TestProgram();
            foreach (var item in items)
                program.addAfterTestItem(-1, item);
            // The plain file gets the .clth name and its encrypted copy sits beside it as
            // .clth.enc. The plain file is then deleted, leaving only the encrypted copy.
            string plain = Path.Combine(Gui.TempDir(), "prog.clth");
            using (var fs = new FileStream(plain, FileMode.Create))
                program.saveProgram(fs);
            Module1.Encrypt_file(plain);
            File.Delete(plain);
            return plain + ".enc";
        }

        /// <summary>
        /// The low limit carries pid and the high limit 0x0A45. The string value stays empty.
        /// </summary>
        static testprogram.testitem.TestItem Connect(int pid) { return Gui.Item(new testprogram.testitem.ConnectDevice(0, 0, "Connect"), pid, 0x0A45, ""); }
        /// <summary>
        /// The FWID under check is inserted between two fixed hex parts of the string value.
        /// </summary>
        static testprogram.testitem.TestItem CheckFwid(string fwid) { return Gui.Item(new testprogram.testitem.DeviceInfo(15, 0, "Check FWID"), 0, 0, "00008651" + fwid + "0000002000000012"); }

        // Opens the device and runs the program with START; the console's text.
        static string Run(BriteFen.MainForm main, bool continueOnFail)
        {
            // StartAlgo reads OPEN while the device is closed. Clicking it only then stops a
            // second Run from closing the device again.
            if (Gui.Get<Button>(main, "StartAlgo").Text == "OPEN")
                Gui.Click(main, "StartAlgo");
            Gui.Get<CheckBox>(main, "checkBox_Continue").Checked = continueOnFail;
            Gui.Click(main, "button_Start");
            return Gui.Get<RichTextBox>(main, "richTextBox_Console").Text;
        }

        static bool Shows(BriteFen.MainForm main, string picture) { return Gui.Get<PictureBox>(main, picture).Visible; }

        [Fact]
        public void StartRunsTheItemsWithConsoleLinesPassPictureAndLog()
        {
            // The log's size before the run. Only the text appended after that point is read back,
            // so earlier runs' lines are ignored.
            long logSize = File.Exists("ptool_testlog.txt") ? new FileInfo("ptool_testlog.txt").Length : 0;
            string file = WriteProgram(Connect(0x7660), new testprogram.testitem.ConnectDevice(2, 0, "Reset Device"), CheckFwid("133010C2"),
                new testprogram.testitem.DeviceInfo(107, 0, "Get HW/SN/FW"));
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Start(file);
                string console = Run(main, false);
                Assert.Contains(">>ConnectDevice, Connect, PASS, 0000, (null), ", console);
                Assert.Contains(">>ConnectDevice, Reset Device, PASS, 0000, (null), ", console);
                Assert.Contains(">>DeviceInfo, Check FWID, PASS, 0000, (null), ", console);
                Assert.Contains("HW_ID=00008651, SN=0BADCAFE, FW_ID=T1.3.30 (r194)", console);
                Assert.Contains(">> PASS <<", console);
                Assert.True(Shows(main, "pictureBox_pass"));
                // Relative path: the log is read from the working directory.
                string log = File.ReadAllText("ptool_testlog.txt").Substring((int)logSize);
                Assert.Contains(">>DeviceInfo, Get HW/SN/FW, PASS, 0000, (null), ", log);
            });
        }

        [Fact]
        public void AFailingItemStopsTheRunUnlessTestFailWillContinue()
        {
            // 0x1234 is not the device's pid, so Connect fails. The FWID checked here differs from
            // the device's 133010C2.
            string file = WriteProgram(Connect(0x1234), CheckFwid("13301000"));
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Start(file);
                string console = Run(main, false);
                Assert.Contains(">>ConnectDevice, Connect, FAIL, 1002, Unknown Device, ", console);
                // Without continue-on-fail, the run stops at the first FAIL and never reaches
                // Check FWID.
                Assert.DoesNotContain("Check FWID", console);
                Assert.True(Shows(main, "pictureBox_fail"));
                console = Run(main, true);
                // Shows the value read from the device, followed in brackets by the expected one.
                Assert.Contains("FW_ID(H)=133010C2 (13301000)", console);
                Assert.Contains(">>DeviceInfo, Check FWID, FAIL, 1002, FWID Mismatch, ", console);
                Assert.Contains(">> FAIL <<", console);
            });
        }

        [Fact]
        public void ProgramPidVidLandsInTheDeviceAndCompareFollowsIt()
        {
            // The program step writes PID 0x2222 and VID 0x1111 with string "0", against "1" in
            // the reboot test. The first compare expects the new pair and passes; the second
            // expects the device.ini pair and must fail.
            string file = WriteProgram(Gui.Item(new testprogram.testitem.SetupPIDVID(0, 0, "Program PID/VID"), 0x2222, 0x1111, "0"),
                Gui.Item(new testprogram.testitem.SetupPIDVID(1, 0, "Compare PID/VID"), 0x2222, 0x1111, ""),
                Gui.Item(new testprogram.testitem.SetupPIDVID(1, 0, "Compare PID/VID"), 0x7660, 0x0A45, ""));
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Start(file);
                // Continue-on-fail is on so that the failing third item still runs and is
                // reported.
                string console = Run(main, true);
                Assert.Contains(">>SetupPIDVID, Program PID/VID, PASS, ", console);
                Assert.Contains(">>SetupPIDVID, Compare PID/VID, PASS, ", console);
                Assert.Contains("PID(H)=2222 (7660)", console);
                Assert.Contains(">>SetupPIDVID, Compare PID/VID, FAIL, 1002, PID/VID Mismatch, ", console);
            });
        }

        [Fact]
        public void ProgramPidVidWithRebootRunsTheNextItemsOnTheDeviceUnderItsNewPidVid()
        {
            // String "1" on the program step makes the later items run on the device under its new
            // pair, as the status line below shows.
            string file = WriteProgram(Gui.Item(new testprogram.testitem.SetupPIDVID(0, 0, "Program PID/VID"), 0x2222, 0x1111, "1"),
                Gui.Item(new testprogram.testitem.SetupPIDVID(1, 0, "Compare PID/VID"), 0x2222, 0x1111, ""),
                new testprogram.testitem.DeviceInfo(107, 0, "Get HW/SN/FW"));
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Start(file);
                string console = Run(main, false);
                Assert.Contains(">>SetupPIDVID, Program PID/VID, PASS, ", console);
                Assert.Contains(">>SetupPIDVID, Compare PID/VID, PASS, ", console);
                Assert.Contains(">>DeviceInfo, Get HW/SN/FW, PASS, ", console);
                Assert.Equal("DUT (VID=0x1111, PID=0x2222) is connected !", Gui.Get<TextBox>(main, "textBox_Status").Text);
            });
        }

        [Fact]
        public void AUtoolItemRunsAsAOneItemProgram()
        {
            DeviceTests.WithDevice(1, plug =>
            {
                var main = Gui.Start();
                // The second argument chooses the item kind; 10 gives a Compare Firmware item, as
                // checked below.
                Program(main).addUtoolItem(0, 0, FlashTests.Data("fw_a.bin"));
                Assert.Contains(">> PASS <<", Run(main, false));
                Program(main).addUtoolItem(0, 10, FlashTests.Data("fw_b.bin"));
                Assert.Equal("Compare Firmware", Program(main).getTestItem(0).getTestName());
                Assert.Contains(">> FAIL <<", Run(main, false));
                Assert.True(Shows(main, "pictureBox_fail"));
            });
        }

        [Fact]
        public void AMissingOrCorruptProgramFileLoadsNoItems()
        {
            // Sixteen bytes with an .enc name that do not form an encrypted program.
            string corrupt = Path.Combine(Gui.TempDir(), "bad.clth.enc");
            File.WriteAllBytes(corrupt, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // A correctly encrypted file whose plain text is not a program. Of the three cases,
            // only this one shows a dialog.
            string text = Path.Combine(Gui.TempDir(), "text.clth");
            File.WriteAllText(text, "not a program");
            Module1.Encrypt_file(text);
            Gui.Run(() =>
            {
                // A path that does not exist, inside a new empty directory.
                Assert.Equal(0, Program(Gui.Start(Path.Combine(Gui.TempDir(), "none.clth.enc"))).getItemCount());
                Assert.Equal(0, Program(Gui.Start(corrupt)).getItemCount());
                BriteFen.MainForm main = null;
                // The window is created inside the trigger because loading this file shows a modal
                // message box. main is assigned there and used after Answer returns.
                var seen = Gui.Answer(() => main = Gui.Start(text + ".enc"), f => Gui.Close(f, DialogResult.OK));
                // Single also checks that exactly one dialog appeared.
                Assert.StartsWith("Corrupted file", seen.Single());
                Assert.Equal(0, Program(main).getItemCount());
            });
        }

        [Fact]
        public void ItemsAreFoundByTheirPositionAfterARemoveAndAMove()
        {
            var program = new testprogram.TestProgram();
            foreach (string name in new[] { "A", "B", "C" })
                program.addAfterTestItem(-1, new testprogram.testitem.DeviceInfo(107, 0, name));
            // Removing index 1 drops B and leaves A, C. Adding before index 1 then puts X between
            // them.
            program.removeTestItem(1);
            program.addBeforeTestItem(1, new testprogram.testitem.DeviceInfo(107, 0, "X"));
            Assert.Equal(new[] { "A", "X", "C" }, program.getTestList().Select(i => i.getTestName()).ToArray());
            // Moving the third item, C, up swaps it with X, so C lands at index 1.
            program.moveUpTestItem(program.getTestItem(2));
            Assert.Equal("C", program.getTestItem(1).getTestName());
        }

        [Fact]
        public void ConfigurationSavesAProgramThatOpensAgainUnchanged()
        {
            // The file does not exist yet. The window starts with no items, and Save creates the
            // file.
            string file = Path.Combine(Gui.TempDir(), "prog.clth.enc");
            Gui.Run(() =>
            {
                var main = Gui.Start(file);
                // The Configuration dialog is answered first. A password dialog raised while that
                // answer runs is handled by the second answer through Answer's fresh timer.
                Gui.Answer(() => Gui.Click(main, "button_Config"), param =>
                {
                    Gui.Click(param, "button_new");
                    AddItem(param, 0);
                    // List entries 0 and 3 give Connect and Check FWID. Each goes first when
                    // added, so the order is reversed.
                    AddItem(param, 3);
                    // A name containing & and quotes has to survive saving and loading unchanged.
                    Gui.Get<TextBox>(param, "textBox_FileName").Text = "My & \"Program\"";
                    // Position 0 is Check FWID, added last, and row 2 of its grid holds the string
                    // value checked after loading.
                    EditItem(param, 0, 2, "ABCD1234");
                    // a click and a double click on a column header: no sort, no row -1
                    var grid = Gui.Get<DataGridView[]>(param, "arrayDGV")[0];
                    // Row -1 is the header row. This is a left click on column 1 at (5, 5).
                    var header = new DataGridViewCellMouseEventArgs(1, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    // OnColumnHeaderMouseClick is protected, so it is invoked by reflection to
                    // raise a header click.
                    typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { header });
                    param.GetType().GetMethod("dataGridView_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(param, new object[] { grid, new DataGridViewCellEventArgs(1, -1) });
                    // Row 0 still holds Enable Console, so the header click did not reorder the
                    // rows.
                    Assert.Equal("Enable Console", grid.Rows[0].Cells["Name"].Value);
                    Gui.Click(param, "button_save");
                    // Closing ends the Configuration dialog so that the button click and Answer
                    // return.
                    param.Close();
                }, Password);
                // Handles pending messages before the file and the window's loaded program are
                // checked.
                Application.DoEvents();
                Assert.True(File.Exists(file));
                var items = Program(main).getTestList().ToList();
                Assert.Equal("My & \"Program\"", Program(main).getProgramName());
                // an item added with none selected goes first (PTool_ItemList's position is the count)
                Assert.Equal(new[] { "Check FWID", "Connect" }, items.Select(i => i.getTestName()).ToArray());
                Assert.StartsWith("ABCD1234", items[0].getStrValue());
            });
        }
    }
}
