using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    // Jobs 6, 7, 7a, 7b, 7h and 9: test programs edited in Configuration, loaded and run by START.
    public class ProgramTests
    {
        static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "selsatia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        // PTool_Params: adds the item at index of PTool_ItemList's list.
        static void AddItem(Form param, int index)
        {
            Gui.Click(param, "button_addItem");
            var list = Application.OpenForms.OfType<BriteFen.PTool_ItemList>().Last();
            Gui.Get<ListBox>(list, "listBox1").SelectedIndex = index;
            Gui.Click(list, "button_add");
            Application.DoEvents();
        }

        // PTool_Params: selects the item at position and types value into row of its grid, then Update.
        static void EditItem(Form param, int position, int row, string value)
        {
            var view = Gui.Get<ListView>(param, "listView1");
            foreach (ListViewItem li in view.Items) li.Selected = false;
            view.Items[position].Selected = true;
            var grid = Gui.Get<DataGridView[]>(param, "arrayDGV")[0];
            grid.CurrentCell = grid.Rows[row].Cells["Value"];
            grid.BeginEdit(true);
            grid.EditingControl.Text = value;
            grid.EndEdit();
            Gui.Click(param, "button_Update");
        }

        static void Password(Form f)
        {
            Gui.Type(f, "textBox_Password", "12345678");
            Gui.Click(f, "button_OK");
        }

        static testprogram.TestProgram Program(BriteFen.MainForm main)
        {
            return Gui.Get<testprogram.TestProgram>(main, "m_TestProgram");
        }

        [Fact]
        public void ConfigurationSavesAProgramThatOpensAgainUnchanged()
        {
            string file = TempFile("prog.clth.enc");
            Gui.Run(() =>
            {
                var main = Gui.Start(file);
                Gui.Answer(() => Gui.Click(main, "button_Config"), param =>
                {
                    Gui.Click(param, "button_new");
                    AddItem(param, 0);
                    AddItem(param, 3);
                    Gui.Get<TextBox>(param, "textBox_FileName").Text = "MyProgram";
                    EditItem(param, 0, 2, "ABCD1234");
                    Gui.Click(param, "button_save");
                    param.Close();
                }, Password);
                Application.DoEvents();
                Assert.True(File.Exists(file));
                var items = Program(main).getTestList().ToList();
                Assert.Equal("MyProgram", Program(main).getProgramName());
                // an item added with none selected goes first (PTool_ItemList's position is the count)
                Assert.Equal(new[] { "Check FWID", "Connect" }, items.Select(i => i.getTestName()).ToArray());
                Assert.StartsWith("ABCD1234", items[0].getStrValue());
            });
        }
    }
}
