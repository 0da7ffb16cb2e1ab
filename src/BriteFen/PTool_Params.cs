/*
 * A Windows Forms editor for a test program. It loads a program through Module1.Decrypt_file and
 * Dec_fileName, lists the program's test items, and lets the user insert, delete and reorder them.
 * It also edits the parameters of the selected item in a grid. Selecting a list row calls
 * getItemDetail, which maps the item's type and name to a numeric code with getTestIndex and lays
 * out rows in a fixed order through setItemDetail. The Min and Max cells of each row also act as
 * tags that CellEndEdit and CellDoubleClick use to clamp values or open file pickers. The enabled
 * state of the Update button marks unapplied edits, and UpdateItemDetail reads the rows back into
 * the item by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class PTool_Params : Form
    {
        #region 自动属性
        /// <summary>
        /// Plain accessors for the two file-name fields. Preset also sets m_FileName and resets
        /// m_NewFileName to an empty string, so a value set here before Preset is overwritten.
        /// </summary>
        public void setFileName(String filename) { m_FileName = filename; }
        public String getFileName() { return m_FileName; }
        public void setNewFileName(String filename) { m_NewFileName = filename; }
        public String getNewFileName() { return m_NewFileName; }
        #endregion

        /// <summary>
        /// Stores the device object and the two output controls from the caller, builds the
        /// designer controls, and adds the three list columns. The initialized flag turns the
        /// finally block into a cleanup path: if anything in the try throws, the partly built form
        /// is disposed before the exception leaves the constructor. On success the flag is true and
        /// nothing is disposed.
        /// </summary>
        public PTool_Params(ct_device.SelsatiaDevice p_SelsatiaDevice, RichTextBox p_richTextBox_params, ProgressBar p_progressBar_params)
        {
            richTextBox_params = p_richTextBox_params;
            progressBar_params = p_progressBar_params;
            m_SelsatiaDevice = p_SelsatiaDevice;
            bool initialized = false;
            try
            {
                InitializeComponent();
                // Ten grid slots, one per tab index. getItemDetail replaces this array each time
                // an item is shown, and setItemDetail fills a slot lazily the first time a row is
                // added to that tab.
                arrayDGV = new DataGridView[10];
                // Starts with no pending revert and row 0 as the previously shown row.
                // listView1_SelectedIndexChanged reads both when the user leaves an item that has
                // unapplied edits.
                b_ListMessage = false;
                i_OldListIndex = 0;
                // The password is asked for on the first Insert Item click only. Once it matches,
                // this stays true for the life of the form.
                b_BypassPassword = false;
                // Set the view to show details.
                listView1.View = View.Details;
                // Disallow the user from editing item text.
                listView1.LabelEdit = false;
                // Select the item and subitems when selection is made.
                listView1.FullRowSelect = true;
                // Keep the items in the order they were added.
                listView1.Sorting = SortOrder.None;
                // Create columns for the items and subitems.
                listView1.Columns.Add("Position", 50, HorizontalAlignment.Left);
                listView1.Columns.Add("Type", 120, HorizontalAlignment.Left);
                listView1.Columns.Add("Name", 250, HorizontalAlignment.Left);
                // Reached only when every step above succeeded, which stops the finally block from
                // disposing the form.
                initialized = true;
            }
            finally
            {
                if (!initialized) base.Dispose(true);
            }
        }

        #region Other functions
        /// <summary>
        /// Enables Delete, Move Up and Move Down when a program exists and holds at least one item.
        /// Otherwise it falls back to ClearButton, which also empties the edit tabs and disables
        /// Update. Example: after button_new_Click creates an empty program, getItemCount() is 0,
        /// so all edit controls end up cleared.
        /// </summary>
        public void UpdateButton()
        {
            if ((m_TestProgram != null) && (m_TestProgram.getItemCount() > 0))
            {
                button_delItem.Enabled = true;
                button_moveUp.Enabled = true;
                button_moveDown.Enabled = true;
            }
            else
            {
                ClearButton();
            }
        }
        /// <summary>
        /// Resets the edit area to its empty state: the item buttons and Update are disabled and
        /// every tab page is disposed. The pages are copied into an ArrayList first because
        /// disposing a control removes it from its parent's collection, which would shift the live
        /// collection while it is walked. The using block also disposes the font that getItemDetail
        /// assigns to each page. Disabling Update drops any pending edit, so
        /// listView1_SelectedIndexChanged no longer prompts.
        /// </summary>
        public void ClearButton()
        {
            button_delItem.Enabled = false;
            button_moveDown.Enabled = false;
            button_moveUp.Enabled = false;
            foreach (Control page in new ArrayList(tabControl1.Controls))
                using (page.Font) page.Dispose();
            tabControl1.Controls.Clear();
            button_Update.Enabled = false;
        }
        /// <summary>
        /// Replaces the current program with one read from filename. The previous program is
        /// disposed, and a fresh one is linked to the device with its update flag cleared. If
        /// Module1.Decrypt_file reports success, the file named by Module1.Dec_fileName is opened
        /// and passed to loadProgram. When Decrypt_file returns false, nothing is loaded and the
        /// window shows the empty program. The list is rebuilt and the edit tabs are cleared in
        /// both cases.
        /// </summary>
        public void Preset(String filename)
        {
            FileStream fileStrm = null;
            String s_FileName = null;
            m_FileName = filename;
            // A newly opened program has no pending save-as target.
            m_NewFileName = "";
            if (m_TestProgram != null) m_TestProgram.Dispose();
            m_TestProgram = new testprogram.TestProgram();
            m_TestProgram.m_SelsatiaDevice = m_SelsatiaDevice;
            // Cleared so PTool_Params_Activated does not redraw the list until the program sets
            // this flag again.
            m_TestProgram.m_UpdateStatus = false;
            if (Module1.Decrypt_file(m_FileName) == true)
            {
                s_FileName = Module1.Dec_fileName(m_FileName);
                fileStrm = new FileStream(s_FileName, System.IO.FileMode.Open);
                try
                {
                    m_TestProgram.loadProgram(fileStrm);
                }
                finally
                {
                    // The stream is closed before the delete because an open FileStream keeps the
                    // file in use. The finally block removes the file named by Dec_fileName even
                    // when loadProgram throws, and that exception still propagates after these
                    // steps.
                    fileStrm.Close();
                    Module1.Sleep(100);
                    File.Delete(s_FileName);
                }
            }
            // The name box shows the program's stored name, not the file path passed in.
            textBox_FileName.Text = m_TestProgram.getProgramName();
            refreshWindow();
            ClearButton();
        }
        /// <summary>
        /// Counts the selected rows; with MultiSelect off, the count is 0 or 1. Returns false only
        /// when nothing is selected and the list has rows, and selects the first row in that case
        /// when setFocus is true. An empty list returns true. The delete and move handlers pass
        /// false and stop on a false result, so they act only on an explicit selection.
        /// </summary>
        private bool CheckItemIndex(bool setFocus)
        {
            int i = 0;
            for (int index = 0; index < listView1.Items.Count; ++index) if (listView1.Items[index].Selected == true) i++;
            if ((i == 0) && (listView1.Items.Count > 0)) 
            { 
                if(setFocus == true) listView1.Items[0].Selected = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds listView1 from the program's linked list in its stored order, one row per item,
        /// showing its Position, XML type and XML name. The first column shows the item's own
        /// Position value, not the row index, so the two agree only after updatePositions has run.
        /// An empty program leaves the list cleared.
        /// </summary>
        private void refreshWindow()
        {
            ListViewItem li = null;
            testprogram.testitem.TestItem ti = null;
            LinkedList<testprogram.testitem.TestItem> testList = null;
            listView1.Items.Clear();
            listView1.Refresh();
            if (m_TestProgram.getItemCount() == 0)
                return;
            testList = m_TestProgram.getTestList();
            Int32 pos;
            foreach (testprogram.testitem.TestItem item in testList)
            {
                ti = item;
                pos = ti.Position;
                li = new ListViewItem(pos.ToString());
                li.SubItems.Add(ti.getXmlTestType());
                li.SubItems.Add(ti.getXmlTestName());
                listView1.Items.Add(li);
            }
            listView1.Refresh();
        }
        /// <summary>
        /// Opens the item-list window that works on m_TestProgram, after a one-time password check.
        /// The typed text is compared with the first eight entries of the device's m_DefinedPSW,
        /// each converted to a char. A mismatch or a cancelled dialog returns without opening
        /// anything. The window is created once and reused until it is disposed; it is then given a
        /// position and shown non-modally.
        /// </summary>
        private void button_addItem_Click(object sender, EventArgs e)
        {
            int i;
            String password = null;
            PasswordForm passwordForm = null;
            IEnumerator en = null;
           
            #region Password
            if(b_BypassPassword == false)
            {
                sbyte passwordByte;
                DialogResult result;
                passwordForm = new PasswordForm();
                passwordForm.setTitle("Enter PASSWORD ...", 8);
                result = passwordForm.ShowDialog();
                // The dialog can leave this form behind another window. Bringing the form forward
                // and pumping pending messages restores it before the comparison and any message
                // box.
                this.BringToFront(); Application.DoEvents();
                if (result == DialogResult.OK)
                {
                    password = "";
                    // Exactly eight characters are built, so only an eight-character entry can
                    // match. The comparison below is exact and case-sensitive.
                    for (i = 0; i < 8; ++i)
                    {
                        passwordByte = (sbyte)m_SelsatiaDevice.m_DefinedPSW[i];
                        password += Convert.ToChar((int)passwordByte);
                    }
                    if (password != passwordForm.getPasswordText())
                    {
                        MessageBox.Show("Warning: Wrong password !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    // Set only after a match, so a wrong attempt asks again on the next click.
                    b_BypassPassword = true;
                }
                else
                {
                    return;
                }
            }
            #endregion

            if (m_TestProgram == null)
            {
                MessageBox.Show("Warning: TestProgram content is NULL !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // A non-modal form that has been closed is disposed, so IsDisposed leads to a new
            // instance. The FormClosed handler is attached only when the window is created, so it
            // is never added twice to the same window.
            if ((PTool_ItemList_wnd == null) || (PTool_ItemList_wnd.IsDisposed))
            {
                PTool_ItemList_wnd = new PTool_ItemList(m_TestProgram);
                // where no window manager activates this window again (X without one), the list's closing does
                PTool_ItemList_wnd.FormClosed += new FormClosedEventHandler(this.PTool_Params_Activated);
            }
            // With a selected row, the list window receives that row's index. With no selection,
            // it receives the item count, one past the last index. Example: with three items and
            // row 1 selected it gets setPosition(1); with no selection it gets setPosition(3).
            en = listView1.SelectedIndices.GetEnumerator();
            if (en.MoveNext()) { PTool_ItemList_wnd.setPosition((int)en.Current); }
            else
            {
                PTool_ItemList_wnd.setPosition(m_TestProgram.getItemCount());
            }
            PTool_ItemList_wnd.Left = this.Width;
            PTool_ItemList_wnd.Top = this.Top + (PTool_ItemList_wnd.Height / 2);
            PTool_ItemList_wnd.Show();
        }
        /// <summary>
        /// Starts an empty program with the same device link and cleared update flag as Preset, but
        /// without reading a file; m_FileName keeps its value. UpdateButton then sees zero items
        /// and clears the edit area.
        /// </summary>
        private void button_new_Click(object sender, EventArgs e)
        {
            if (m_TestProgram != null) m_TestProgram.Dispose();
            m_TestProgram = new testprogram.TestProgram();
            m_TestProgram.m_SelsatiaDevice = m_SelsatiaDevice;
            m_TestProgram.m_UpdateStatus = false;
            listView1.Items.Clear();
            textBox_FileName.Text = "defaultProgram";
            UpdateButton();
        }
        /// <summary>
        /// Removes the selected item from the list view and from the program at the same index. It
        /// then renumbers the program with updatePositions and rebuilds the list, so the Position
        /// column runs without gaps again. The indices agree because refreshWindow lays out rows in
        /// the program's list order. Example: deleting row 2 of five leaves four items, renumbered
        /// and redrawn.
        /// </summary>
        private void button_delItem_Click(object sender, EventArgs e)
        {
            int i;
            IEnumerator en = null;
            if (CheckItemIndex(false) == false) return;
            en = listView1.SelectedIndices.GetEnumerator();
            en.MoveNext();
            i = (int)en.Current;
            listView1.Items.RemoveAt(i);
            m_TestProgram.removeTestItem(i);
            if (listView1.Items.Count == 0) button_delItem.Enabled = false;
            m_TestProgram.updatePositions();
            refreshWindow();
            UpdateButton();
        }
        /// <summary>
        /// Moves the selected item one place earlier through moveUpTestItem, renumbers the items
        /// and redraws the list. It then selects index − 1, or keeps index 0 when the first row was
        /// chosen. Example: moving row 3 selects row 2. The new selection raises
        /// listView1_SelectedIndexChanged, which loads that item into the grid.
        /// </summary>
        private void button_moveUp_Click(object sender, EventArgs e)
        {
            int index;
            IEnumerator en = null;
            testprogram.testitem.TestItem ti = null;
            if (CheckItemIndex(false) == false) return;
            en = listView1.SelectedIndices.GetEnumerator();
            en.MoveNext();
            index = (int)en.Current;
            // The row removed here is recreated by refreshWindow, which rebuilds the whole list
            // from the program.
            listView1.Items.RemoveAt(index);
            ti = m_TestProgram.getTestItem(index);
            m_TestProgram.moveUpTestItem(ti);
            m_TestProgram.updatePositions();
            refreshWindow();
            if (index > 0) { listView1.Items[index - 1].Selected = true; }
            else { listView1.Items[index].Selected = true; }
        }
        /// <summary>
        /// Mirror of the Move Up handler. After moveDownTestItem and a redraw, it selects index +
        /// 1, or keeps index when the item was already last. Example: with five rows, moving row 1
        /// selects row 2, and moving row 4 keeps row 4. The count check uses the redrawn list,
        /// which has as many rows as before.
        /// </summary>
        private void button_moveDown_Click(object sender, EventArgs e)
        {
            int index;
            IEnumerator en = null;
            testprogram.testitem.TestItem ti = null;
            if (CheckItemIndex(false) == false) return;
            en = listView1.SelectedIndices.GetEnumerator();
            en.MoveNext();
            index = (int)en.Current;
            listView1.Items.RemoveAt(index);
            ti = m_TestProgram.getTestItem(index);
            m_TestProgram.moveDownTestItem(ti);
            m_TestProgram.updatePositions();
            refreshWindow();
            if (index < listView1.Items.Count - 1) { listView1.Items[index + 1].Selected = true; }
            else { listView1.Items[index].Selected = true; }
        }
        /// <summary>
        /// Also runs when the item-list window closes, because button_addItem_Click wires it to
        /// that FormClosed event. When the program's m_UpdateStatus flag is set, the list is
        /// rebuilt and the edit area cleared. The flag is then reset, so later activations do
        /// nothing until it is set again.
        /// </summary>
        private void PTool_Params_Activated(object sender, EventArgs e)
        {
            if (m_TestProgram.m_UpdateStatus == true)
            {
                refreshWindow();
                ClearButton();
                m_TestProgram.m_UpdateStatus = false;
            }
        }
        /// <summary>
        /// Drives the edit area from the list selection. A change to a different row while Update
        /// is enabled means the grid holds unapplied edits, so the user is asked. Yes reselects the
        /// previous row so the edits can still be applied; No drops them by disabling Update. With
        /// no pending edits, the handler enables the item buttons, loads the new item through
        /// getItemDetail and records the row in i_OldListIndex.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i;
            IEnumerator en = null;
            en = listView1.SelectedIndices.GetEnumerator();
            // An empty selection arrives when no row is selected, including during a change from
            // one row to another. Pending edits are kept in that case; otherwise the edit area is
            // cleared.
            if (!en.MoveNext())
            {
                if(button_Update.Enabled == true) return;
                ClearButton();
                return;
            }
            i = (int)en.Current;
            // m_FocusItem is the item that getItemDetail shows and UpdateItemDetail writes. The
            // list index matches the program's order because refreshWindow lists items in that
            // order.
            m_FocusItem = m_TestProgram.getTestItem(i);
            if ((i != i_OldListIndex) && (button_Update.Enabled == true))
            {
                // b_ListMessage is set after a Yes answer. The next change away from the old row
                // then reselects it without asking again, and the flag is cleared.
                if (b_ListMessage == true)
                {
                    listView1.Items[i_OldListIndex].Selected = true;
                    b_ListMessage = false;
                    return;
                }
                DialogResult result = MessageBox.Show("Warning: Parameters have changed, do you want to update it ? (Yes=PASS / No=FAIL)", "SelsaTia GUI - Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    listView1.Items[i_OldListIndex].Selected = true;
                    b_ListMessage = true;
                    return;
                }
                // No discards the pending edits; the grid is rebuilt below from the unchanged
                // item.
                button_Update.Enabled = false;
                b_ListMessage = false;
            }
            // Update can still be enabled here only when the same row is reported again, so the
            // grid is left as it is.
            if (button_Update.Enabled == true) return;
            button_delItem.Enabled = true;
            // Moving needs at least two rows; with one row, only Delete is enabled.
            if (listView1.Items.Count > 1)
            {
                button_moveDown.Enabled = true;
                button_moveUp.Enabled = true;
            }
            getItemDetail();
            i_OldListIndex = i;
        }
        /// <summary>
        /// Appends one row to the grid of the selected tab, creating that grid on first use. Name,
        /// Min and Max are read-only and Value is editable. The Min and Max strings also act as
        /// type tags: CellEndEdit picks its parsing from them, and CellDoubleClick opens a file
        /// dialog for the tags xml, bin and txt. Rows are numbered in call order, and
        /// UpdateItemDetail relies on that: the first call makes row 0, the second row 1, and so
        /// on.
        /// </summary>
        private void setItemDetail(String p_Name, String p_Value, String p_Min, String p_Max)
        {
            DataGridViewTextBoxColumn dgvItemName = null;
            DataGridViewTextBoxColumn dgvItemValue = null;
            DataGridViewTextBoxColumn dgvItemMin = null;
            DataGridViewTextBoxColumn dgvItemMax = null;
            DataGridViewColumn[] dgvColumns = null;
            int i;
            // getItemDetail replaces arrayDGV before laying out an item. The first row of each
            // item therefore builds a new grid with its columns and handlers, and later rows reuse
            // it.
            if (arrayDGV[tabControl1.SelectedIndex] == null)
            {
                DataGridView dataGridView = new DataGridView();
                arrayDGV.SetValue(dataGridView, tabControl1.SelectedIndex);
                arrayDGV[tabControl1.SelectedIndex].AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
                arrayDGV[tabControl1.SelectedIndex].AllowUserToAddRows = false;
                arrayDGV[tabControl1.SelectedIndex].AllowUserToDeleteRows = false;
                arrayDGV[tabControl1.SelectedIndex].ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                Color RowColor = Color.LightGray;
                arrayDGV[tabControl1.SelectedIndex].RowsDefaultCellStyle.BackColor = RowColor;
                Color AltColor = Color.DarkGray;
                arrayDGV[tabControl1.SelectedIndex].AlternatingRowsDefaultCellStyle.BackColor = AltColor;
                dgvItemName = new DataGridViewTextBoxColumn();
                dgvItemName.Name = "Name";
                dgvItemName.HeaderText = "Name";
                dgvItemName.ReadOnly = true;
                dgvItemName.Visible = true;
                dgvItemName.Width = 180;
                dgvItemValue = new DataGridViewTextBoxColumn();
                dgvItemValue.Name = "Value";
                dgvItemValue.HeaderText = "Value";
                dgvItemValue.ReadOnly = false;
                dgvItemValue.Visible = true;
                dgvItemValue.Width = 180;
                dgvItemMin = new DataGridViewTextBoxColumn();
                dgvItemMin.Name = "Min";
                dgvItemMin.HeaderText = "Min.";
                dgvItemMin.ReadOnly = true;
                dgvItemMin.Visible = true;
                dgvItemMin.Width = 60;
                dgvItemMax = new DataGridViewTextBoxColumn();
                dgvItemMax.Name = "Max";
                dgvItemMax.HeaderText = "Max.";
                dgvItemMax.ReadOnly = true;
                dgvItemMax.Visible = true;
                dgvItemMax.Width = 60;
                dgvColumns = new DataGridViewColumn[]
                    {
                        dgvItemName,
                        dgvItemValue,
                        dgvItemMin,
                        dgvItemMax
                    };
                // the rows stay in their order: Update reads them by index
                foreach (DataGridViewColumn column in dgvColumns) column.SortMode = DataGridViewColumnSortMode.NotSortable;
                arrayDGV[tabControl1.SelectedIndex].Columns.AddRange(dgvColumns);
                arrayDGV[tabControl1.SelectedIndex].Location = new Point(2, 2);
                arrayDGV[tabControl1.SelectedIndex].Name = "DGV" + tabControl1.SelectedIndex;
                arrayDGV[tabControl1.SelectedIndex].Size = new Size(580, 375);
                // The handlers are attached once per grid, and a new grid is built for each item
                // shown, so no grid gets a handler twice.
                arrayDGV[tabControl1.SelectedIndex].CellDoubleClick += new DataGridViewCellEventHandler(dataGridView_CellDoubleClick);
                arrayDGV[tabControl1.SelectedIndex].CellEndEdit += new DataGridViewCellEventHandler(dataGridView_CellEndEdit);
                arrayDGV[tabControl1.SelectedIndex].CellValidating += new DataGridViewCellValidatingEventHandler(dataGridView_CellValidating);
                tabControl1.SelectedTab.Controls.Add(arrayDGV[tabControl1.SelectedIndex]);
            }
            // The new row is the last one, so RowCount − 1 is its index. With user row adding
            // turned off, there is no trailing placeholder row to skip.
            arrayDGV[tabControl1.SelectedIndex].Rows.Add();
            i = arrayDGV[tabControl1.SelectedIndex].RowCount - 1;
            arrayDGV[tabControl1.SelectedIndex].Rows[i].Cells["Name"].Value = p_Name;
            arrayDGV[tabControl1.SelectedIndex].Rows[i].Cells["Value"].Value = p_Value;
            arrayDGV[tabControl1.SelectedIndex].Rows[i].Cells["Min"].Value = p_Min;
            arrayDGV[tabControl1.SelectedIndex].Rows[i].Cells["Max"].Value = p_Max;
            arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
        }
        /// <summary>
        /// Double-clicking a row whose Min tag is xml, bin or txt opens a file dialog with the
        /// matching filter, starting in Module1.GetCurrentPath(). On OK, the full chosen path goes
        /// into Value. Update is enabled as soon as the dialog opens, even if it is then cancelled.
        /// Header cells report RowIndex −1 and are ignored, and rows with other tags do nothing.
        /// </summary>
        private void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            OpenFileDialog openFD = null;
            String minStr = null;
            if (e.RowIndex < 0) return;
            minStr = arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Min"].Value.ToString();
            if (minStr == "xml")
            {
                button_Update.Enabled = true;
                openFD = new OpenFileDialog();
                openFD.InitialDirectory = Module1.GetCurrentPath();
                openFD.Title = "Load Configuration file";
                openFD.Filter = "XMLS files (*.xmls)|*.xmls|XML files (*.xml)|*.xml";
                DialogResult result = openFD.ShowDialog();
                this.BringToFront(); Application.DoEvents();
                if (result == DialogResult.OK)
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFD.FileName;
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                if (openFD != null) openFD.Dispose();
            }
            if (minStr == "bin")
            {
                button_Update.Enabled = true;
                openFD = new OpenFileDialog();
                openFD.InitialDirectory = Module1.GetCurrentPath();
                openFD.Title = "Load Firmware file";
                openFD.Filter = "BIN files (*.bin)|*.bin";
                DialogResult result = openFD.ShowDialog();
                this.BringToFront(); Application.DoEvents();
                if (result == DialogResult.OK)
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFD.FileName;
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                if (openFD != null) openFD.Dispose();
            }
            if (minStr == "txt")
            {
                button_Update.Enabled = true;
                openFD = new OpenFileDialog();
                openFD.InitialDirectory = Module1.GetCurrentPath();
                openFD.Title = "Load PanelShift input file";
                openFD.Filter = "TXT files (*.txt)|*.txt";
                DialogResult result = openFD.ShowDialog();
                this.BringToFront(); Application.DoEvents();
                if (result == DialogResult.OK)
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFD.FileName;
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                if (openFD != null) openFD.Dispose();
            }
        }
        /// <summary>
        /// Normalises the Value just edited according to the row's Min and Max tags, and enables
        /// Update for each recognised row. The branches are tried in order and each returns:
        /// boolean rows first, then hex rows, then two-decimal rows, then plain integer rows.
        /// File-path rows only enable Update. Values outside a row's range are clamped to the
        /// nearer bound rather than rejected.
        /// </summary>
        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            String valueStr = null; String minStr = null; String maxStr = null;
            String strTmp = null;
            valueStr = arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value.ToString();
            minStr = arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Min"].Value.ToString();
            maxStr = arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Max"].Value.ToString();
            // Boolean rows carry Min False and Max True. Accepted spellings are false, f and 0,
            // and true, t and 1, with the words case-insensitive; anything else becomes False.
            // Example: typing T stores True, and typing yes stores False.
            if ((minStr == "False") || (maxStr == "True"))
            {
                button_Update.Enabled = true;
                if ((valueStr.ToLower() == "false") || (valueStr.ToLower() == "f") || (valueStr == "0"))
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "False";
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                else if ((valueStr.ToLower() == "true") || (valueStr.ToLower() == "t") || (valueStr == "1"))
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "True";
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                else
                {
                    arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "False";
                    arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                }
                return;
            }
            // Hex rows are those whose Max is FFFF or FFFFFFFF. Min, Max and Value are each
            // converted with Module1.HexStr0x2Int, and the value is clamped into [Min, Max]. The
            // result is written back as four or eight uppercase hex digits to match the width of
            // Max, so a value of 255 prints as 00FF in a FFFF row.
            if ((maxStr == "FFFF") || (maxStr == "FFFFFFFF"))
            {
                UInt32 sOffset, eOffset, cOffset;
                button_Update.Enabled = true;
                sOffset = Module1.HexStr0x2Int(minStr);
                eOffset = Module1.HexStr0x2Int(maxStr);
                cOffset = Module1.HexStr0x2Int(valueStr);
                if (cOffset > eOffset) cOffset = eOffset;
                else if (cOffset < sOffset) cOffset = sOffset;
                if (maxStr == "FFFF") { strTmp = cOffset.ToString("X4").ToUpper(); }
                else { strTmp = cOffset.ToString("X8").ToUpper(); }
                arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = strTmp;
                arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                return;
            }
            // Rows whose Min or Max contains .00 are decimal rows. Text that Module1.IsDouble
            // rejects counts as 0 and is then clamped. Example in a 1.00–16383.00 row: 20000
            // becomes 16383.00, abc becomes 0 and then 1.00, and 2.5 becomes 2.50.
            if ((minStr.LastIndexOf(".00") >= 0) || (maxStr.LastIndexOf(".00") >= 0))
            {
                double cVal, sVal, eVal;
                button_Update.Enabled = true;
                if (Module1.IsDouble(valueStr) == true) cVal = Convert.ToDouble(valueStr);
                else cVal = 0;
                sVal = Convert.ToDouble(minStr);
                eVal = Convert.ToDouble(maxStr);
                if (cVal < sVal) cVal = sVal;
                else if (cVal > eVal) cVal = eVal;
                strTmp = cVal.ToString("F2");
                arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = strTmp;
                arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                return;
            }
            // Any remaining row whose Max is not one of the non-numeric tags is an integer row.
            // Example in the Sample Size row, range 1 to 32: 50 becomes 32, and text that
            // Module1.IsDigital rejects becomes 0 and then 1. Min and Max in these rows are plain
            // decimal strings such as 0, 1 or 65535, which Convert.ToInt32 reads.
            if ((maxStr != "xmls") && (maxStr != "ZZZZZZZZ") && (maxStr != "-") && (maxStr != "FFFF") && (maxStr != "FFFFFFFF") && (maxStr.LastIndexOf(".00") < 0))
            {
                int cVal, sVal, eVal;
                button_Update.Enabled = true;
                if (Module1.IsDigital(valueStr) == true) cVal = Convert.ToInt32(valueStr);
                else cVal = 0;
                sVal = Convert.ToInt32(minStr);
                eVal = Convert.ToInt32(maxStr);
                if (cVal < sVal) cVal = sVal;
                else if (cVal > eVal) cVal = eVal;
                strTmp = cVal.ToString();
                arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = strTmp;
                arrayDGV[tabControl1.SelectedIndex].RefreshEdit();
                return;
            }
            // File-path rows keep the typed text unchanged and only mark the grid as edited.
            if ((minStr == "xml") || (minStr == "bin") || (minStr == "txt") || (minStr == "00000000"))
            {
                button_Update.Enabled = true;
                return;
            }
        }
        /// <summary>
        /// Refuses to finish an edit that leaves a cell empty. The row shows an error text, and
        /// cancelling keeps the cell in edit mode until some text is entered.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (String.IsNullOrEmpty(e.FormattedValue.ToString()))
            {
                arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].ErrorText = "Value must not be empty";
                e.Cancel = true;
            }
            else
            {
                arrayDGV[tabControl1.SelectedIndex].Rows[e.RowIndex].ErrorText = "";
                e.Cancel = false;
            }
        }
        /// <summary>
        /// Lays out the focused item's parameters in a new tab named "type / name". Rows 0 and 1
        /// are Enable Console and Enable Log for every item. The rows after them depend on the code
        /// from getTestIndex, and each block adds its rows in a fixed order that UpdateItemDetail
        /// reads back by index. Values are clamped into their display range before they are shown.
        /// Where the item's string value is empty, a default is written back into the item, so just
        /// showing an item can change it.
        /// </summary>
        private void getItemDetail()
        {
            String testType = null; String testName = null;
            Int32 i;
            String valStr = null;
            String tabName = null;
            String[] vStr;
            testType = m_FocusItem.getXmlTestType();
            testName = m_FocusItem.getXmlTestName();
            tabName = testType; tabName+=" / "; tabName+=testName;
            // A new array drops the previous item's grids, so setItemDetail builds a new grid for
            // this item. The old grids go away with the tab pages disposed just below.
            arrayDGV = new DataGridView[10];
            foreach (Control page in new ArrayList(tabControl1.Controls))
                using (page.Font) page.Dispose();
            tabControl1.Controls.Clear();
            System.Windows.Forms.TabPage my_TabPage = null;
            try
            {
                // The pages were just cleared, so the lookup by name finds no page and the catch
                // block creates it.
                tabControl1.SelectTab(tabName);
            }
            catch (ArgumentNullException)
            {
                my_TabPage = new System.Windows.Forms.TabPage(tabName);
                my_TabPage.Name = tabName;
                // This font is disposed along with its page, either by ClearButton or by the
                // disposal loop above when the next item is shown.
                my_TabPage.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (Byte)0);
                tabControl1.Controls.Add(my_TabPage);
                tabControl1.SelectTab(my_TabPage);
            }
            //Global
            //Rows[0] -> Console
            //Rows[1] -> Log file
            if (m_FocusItem.getEnConsole() == true) valStr = "True";
            else valStr = "False";
            setItemDetail("Enable Console", valStr, "False", "True");
            if (m_FocusItem.getEnLog() == true) valStr = "True";
            else valStr = "False";
            setItemDetail("Enable Log", valStr, "False", "True");
            char[] separators;
            // Code 1000 keeps both IDs as numbers in the limits, vendor in the high limit and
            // product in the low limit. Both are shown as four uppercase hex digits. Example: a
            // high limit of 1155 shows as 0483.
            if (getTestIndex(testType, testName) == 1000)
            {
                //Rows[2] -> Vendor ID (HEX)
                i = (Int32)m_FocusItem.getHighLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Vendor ID (HEX)", valStr, "0001", "FFFF");
                //Rows[3] -> Product ID (HEX)
                i = (Int32)m_FocusItem.getLowLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Product ID (HEX)", valStr, "0000", "FFFF");
            }
            // Code 1001 adds two values kept in the string as "PID;boot", both in decimal. The
            // first is shown in hex and the second as it is, in a 0–10 row. Example: "1234;3"
            // shows 04D2 and 3. An empty string shows 0000 and 0 and is stored back as 0000;0.
            if (getTestIndex(testType, testName) == 1001)
            {
                //Rows[2] -> Vendor ID (HEX)
                i = (Int32)m_FocusItem.getHighLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Vendor ID (HEX)", valStr, "0001", "FFFF");
                //Rows[3] -> Product ID (HEX)
                i = (Int32)m_FocusItem.getLowLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Product ID (HEX)", valStr, "0000", "FFFF");
                //Rows[4] -> Product ID Debug(HEX)
                valStr = m_FocusItem.getStrValue();
                Int32 len;
                Int32 PIDValue, BRTValue;
                len = valStr.Length;
                separators = new char[] { ';' };
                vStr = valStr.Split(separators);
                if ((vStr.Length > 0) && (vStr[0].Length > 0)) PIDValue = (Int32)Convert.ToUInt32(vStr[0]);
                else PIDValue = 0;
                if ((vStr.Length > 1) && (vStr[1].Length > 0)) BRTValue = (Int32)Convert.ToUInt32(vStr[1]);
                else BRTValue = 0;
                if (len <= 0)
                {
                    PIDValue = 0; BRTValue = 0;
                    m_FocusItem.setStrValue("0000;0");
                }
                i = PIDValue;
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Product ID (DBG)(HEX)", valStr, "0000", "FFFF");
                //Rows[5] -> Boot Repeat Time
                i = BRTValue;
                valStr = i.ToString();
                setItemDetail("Boot Repeat Time", valStr, "0", "10");
            }
            // Code 2000 keeps everything in one string of four 8-character hex fields: hardware
            // ID, firmware ID, weight and height. A shorter string is padded with 0 on the right
            // and stored back first, so each Substring stays inside it. Weight is clamped to 1–96
            // and height to 1–54 before display. Example: an empty string becomes 32 zeros,
            // showing 00000000 for both IDs.
            if (getTestIndex(testType, testName) == 2000)
            {
                //Rows[2] -> Hardware ID (HEX)
                //Rows[3] -> Firmware ID (HEX)
                String fwid; Int32 len;
                fwid = m_FocusItem.getStrValue();
                len = fwid.Length;
                if (len < 32)
                {
                    fwid = fwid.PadRight(32, '0');
                    m_FocusItem.setStrValue(fwid);
                }
                valStr = fwid.Substring(0, 8).ToUpper();
                setItemDetail("Hardware ID (HEX)", valStr, "00000000", "FFFFFFFF");
                valStr = fwid.Substring(8, 8).ToUpper();
                setItemDetail("Firmware ID (HEX)", valStr, "00000000", "FFFFFFFF");
                //Rows[4] -> TP Weight
                valStr = fwid.Substring(16, 8);
                i = (Int32)Module1.HexStr0x2Int(valStr);
                if (i > 96) i = 96;
                else if (i < 1) i = 1;
                valStr = i.ToString();
                setItemDetail("TP Weight", valStr, "1", "96");
                //Rows[5] -> TP Height
                valStr = fwid.Substring(24, 8);
                i = (Int32)Module1.HexStr0x2Int(valStr);
                if (i > 54) i = 54;
                else if (i < 1) i = 1;
                valStr = i.ToString();
                setItemDetail("TP Height", valStr, "1", "54");
            }
            // The six open-short codes share one layout. Low and high limits are clamped to
            // 0–65535, followed by sample size, channel mode and a result-matrix flag parsed from
            // "sample;channel;show". The 31xx codes label the limits CD Limit and CS Limit, and
            // the others label them Low Limit and High Limit, but all store them in the same
            // fields. Example: "40;3;0" shows 32, 1 and False. An empty string is stored back as
            // 0;0;0 and shows 1, 0 and False.
            if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3001) ||
                (getTestIndex(testType, testName) == 3100) || (getTestIndex(testType, testName) == 3101) ||
                (getTestIndex(testType, testName) == 3200) || (getTestIndex(testType, testName) == 3201)
                )
            {
                Int32 lowLimit, highLimit, smpSize, channelMode, showResult;
                //Rows[2] -> Low Limit
                lowLimit = (Int32)m_FocusItem.getLowLimit();
                if (lowLimit > 65535) lowLimit = 65535;
                else if (lowLimit < 0) lowLimit = 0;
                valStr = lowLimit.ToString();
                if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3001) ||
                    (getTestIndex(testType, testName) == 3200) || (getTestIndex(testType, testName) == 3201)
                    )
                    setItemDetail("Low Limit", valStr, "0", "65535");
                else
                    setItemDetail("CD Limit", valStr, "0", "65535");
                //Rows[3] -> High Limit
                highLimit = (Int32)m_FocusItem.getHighLimit();
                if (highLimit > 65535) highLimit = 65535;
                else if (highLimit < 0) highLimit = 0;
                valStr = highLimit.ToString();
                if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3001) ||
                    (getTestIndex(testType, testName) == 3200) || (getTestIndex(testType, testName) == 3201)
                    )
                    setItemDetail("High Limit", valStr, "0", "65535");
                else
                    setItemDetail("CS Limit", valStr, "0", "65535");
                //Rows[4] -> Sample Size
                //Rows[5] -> Channel Mode (0:IC, 1:TP)
                //Rows[6] -> Show Result Matrix
                Int32 strLen;
                valStr = m_FocusItem.getStrValue();
                strLen = valStr.Length;
                separators = new char[] { ';' };
                vStr = valStr.Split(separators);
                if (vStr.Length > 0)
                {
                    // TryParse turns a missing or non-numeric field into 0. Splitting an empty
                    // string yields one empty field, which ends up here as well.
                    if (!Int32.TryParse(vStr[0], out smpSize)) smpSize = 0;
                }
                else { smpSize = 0; }
                if (vStr.Length > 1)
                {
                    if (!Int32.TryParse(vStr[1], out channelMode)) channelMode = 0;
                }
                else { channelMode = 0; }
                if (vStr.Length > 2)
                {
                    if (!Int32.TryParse(vStr[2], out showResult)) showResult = 0;
                }
                else { showResult = 0; }
                if (strLen <= 0) 
                {
                    smpSize = 0; channelMode = 0; showResult = 0;
                    m_FocusItem.setStrValue("0;0;0");
                }
                if (smpSize < 1) smpSize = 1;
                else if (smpSize > 32) smpSize = 32;
                valStr = smpSize.ToString();
                setItemDetail("Sample Size", valStr, "1", "32");
                if (channelMode > 0) valStr = "1";
                else valStr = "0";
                setItemDetail("Channel Mode (0:IC, 1:TP)", valStr, "0", "1");
                if (showResult > 0) valStr = "True";
                else valStr = "False";
                setItemDetail("Show Result Matrix", valStr, "False", "True");
            }
            // Codes 4000 and 4100 use only the low limit, clamped to 0–65535. The channel mode is
            // read from the whole string and shown as 0 or 1, with any positive value showing 1.
            // Codes 4001 and 4101 below treat the high limit the same way.
            if ((getTestIndex(testType, testName) == 4000) || (getTestIndex(testType, testName) == 4100))
            {
                Int32 lowLimit, channelMode;
                //Rows[2] -> Low Limit
                lowLimit = (Int32)m_FocusItem.getLowLimit();
                if (lowLimit > 65535) lowLimit = 65535;
                else if (lowLimit < 0) lowLimit = 0;
                valStr = lowLimit.ToString();
                setItemDetail("Low Limit", valStr, "0", "65535");
                //Rows[3] -> Channel Mode (0:IC, 1:TP)
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length > 0) channelMode = Convert.ToInt32(valStr);
                else channelMode = 0;
                if (channelMode > 0) valStr = "1";
                else valStr = "0";
                setItemDetail("Channel Mode (0:IC, 1:TP)", valStr, "0", "1");
            }
            if ((getTestIndex(testType, testName) == 4001) || (getTestIndex(testType, testName) == 4101))
            {
                Int32 highLimit, channelMode;
                //Rows[2] -> High Limit
                highLimit = (Int32)m_FocusItem.getHighLimit();
                if (highLimit > 65535) highLimit = 65535;
                else if (highLimit < 0) highLimit = 0;
                valStr = highLimit.ToString();
                setItemDetail("High Limit", valStr, "0", "65535");
                //Rows[3] -> Channel Mode (0:IC, 1:TP)
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length > 0) channelMode = Convert.ToInt32(valStr);
                else channelMode = 0;
                if (channelMode > 0) valStr = "1";
                else valStr = "0";
                setItemDetail("Channel Mode (0:IC, 1:TP)", valStr, "0", "1");
            }
            // For code 5000, the low limit selects one of the three numbered actions in the row
            // label and is clamped to 0–2; the string holds the XML(S) path. The xml and xmls tags
            // send double-clicks to the configuration-file dialog and keep CellEndEdit from
            // treating the path as a number. An empty path is stored back and shown as 0.
            if (getTestIndex(testType, testName) == 5000) 
            {
                Int32 reNum;
                //Rows[2] -> 0:N/A, 1:Reboot DUT, 2:Restore PFlash
                reNum = (Int32)m_FocusItem.getLowLimit();
                if (reNum > 2) reNum = 2;
                else if (reNum < 0) reNum = 0;
                valStr = reNum.ToString();
                setItemDetail("0:N/A, 1:Reboot DUT, 2:Restore PFlash", valStr, "0", "2");
                //Rows[3] -> XML(S) File
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length <= 0) 
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("XML(S) File", valStr, "xml", "xmls");
            }
            // Uses the same path row as 5000, preceded by a flag that shows True for any positive
            // low limit.
            if (getTestIndex(testType, testName) == 5001)
            {
                Int32 reNum;
                //Rows[2] -> Calib Data
                reNum = (Int32)m_FocusItem.getLowLimit();
                if (reNum > 0) valStr = "True";
                else valStr = "False";
                setItemDetail("Bypass Calib Data", valStr, "False", "True");
                //Rows[3] -> XML(S) File
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length <= 0)
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("XML(S) File", valStr, "xml", "xmls");
            }
            // Code 6000 shows a reboot flag from the low limit, a 0–2 value from the high limit,
            // and a firmware path tagged bin and -. The - in Max keeps the path out of the integer
            // branch of CellEndEdit.
            if (getTestIndex(testType, testName) == 6000)
            {
                Int32 reNum;
                //Rows[2] -> Reboot DUT
                reNum = (Int32)m_FocusItem.getLowLimit();
                if (reNum > 0) valStr = "True";
                else valStr = "False";
                setItemDetail("Reboot DUT", valStr, "False", "True");
                //Rows[3] -> Restore PFlash (2:Reboot DUT)
                reNum = (Int32)m_FocusItem.getHighLimit();
                if (reNum > 2) reNum = 2;
                else if (reNum < 0) reNum = 0;
                valStr = reNum.ToString();
                setItemDetail("Restore PFlash (2:Reboot DUT)", valStr, "0", "2");
                //Rows[4] -> Bin File
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length <= 0)
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("BIN File", valStr, "bin", "-");
            }
            // Code 6001 shows only the firmware path row after the two global rows.
            if (getTestIndex(testType, testName) == 6001)
            {
                //Rows[2] -> Bin File
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length <= 0)
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("BIN File", valStr, "bin", "-");
            }
            // Code 7000 shows a finger count of 1–10 from the low limit and a time of 1–300 from
            // the high limit, then "draw;free;thickness" from the string. The fingers variable is
            // reused for the draw-type field once its limit row has been added. Example: "1;0;250"
            // shows 1, False and 100. An empty string is stored back as 0;0;3 and shows 0, False
            // and 3. A thickness of 0 or less shows 1.
            if (getTestIndex(testType, testName) == 7000)
            {
                Int32 fingers, testTime, freeTest, thickness;
                //Rows[2] -> Test Finger
                fingers = (Int32)m_FocusItem.getLowLimit();
                if (fingers > 10) fingers = 10;
                else if (fingers < 1) fingers = 1;
                valStr = fingers.ToString();
                setItemDetail("Test Finger", valStr, "1", "10");
                //Rows[3] -> Test Time(sec)
                testTime = (Int32)m_FocusItem.getHighLimit();
                if (testTime > 300) testTime = 300;
                else if (testTime < 1) testTime = 1;
                valStr = testTime.ToString();
                setItemDetail("Test Time(sec)", valStr, "1", "300");
                //Rows[4] -> Draw Type (0:Dot, 1:Paint)
                //Rows[5] -> Free Test
                //Rows[6] -> Thickness
                Int32 strLen;
                valStr = m_FocusItem.getStrValue();
                strLen = valStr.Length;
                separators = new char[] { ';' };
                vStr = valStr.Split(separators);
                if (vStr.Length > 0)
                {
                    if (!Int32.TryParse(vStr[0], out fingers)) fingers = 0;
                }
                else { fingers = 0; }
                if (vStr.Length > 1)
                {
                    if (!Int32.TryParse(vStr[1], out freeTest)) freeTest = 0;
                }
                else { freeTest = 0; }
                if (vStr.Length > 2)
                {
                    if (!Int32.TryParse(vStr[2], out thickness)) thickness = 0;
                }
                else { thickness = 0; }
                if (strLen <= 0)
                {
                    fingers = 0; freeTest = 0; thickness = 3;
                    m_FocusItem.setStrValue("0;0;3");
                }
                if(fingers > 0) valStr = "1";
                else valStr = "0";
                setItemDetail("Draw Type (0:Dot, 1:Paint)", valStr, "0", "1");
                if (freeTest > 0) valStr = "True";
                else valStr = "False";
                setItemDetail("Free Test", valStr, "False", "True");
                if (thickness <= 0) thickness = 1;
                else if (thickness > 100) thickness = 100;
                valStr = thickness.ToString();
                setItemDetail("Thickness", valStr, "1", "100");
            }
            // Code 8000 shows vendor and product IDs as code 1000 does, but with a product minimum
            // of 0001. It adds a reboot flag that is True for any positive integer in the string.
            if (getTestIndex(testType, testName) == 8000)
            {
                Int32 reboot;
                //Rows[2] -> Vendor ID (HEX)
                i = (Int32)m_FocusItem.getHighLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Vendor ID (HEX)", valStr, "0001", "FFFF");
                //Rows[3] -> Product ID (HEX)
                i = (Int32)m_FocusItem.getLowLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Product ID (HEX)", valStr, "0001", "FFFF");
                //Rows[4] -> Reboot DUT
                valStr = m_FocusItem.getStrValue();
                if (!Int32.TryParse(valStr, out reboot)) reboot = 0;
                if (reboot > 0) valStr = "True";
                else valStr = "False";
                setItemDetail("Reboot DUT", valStr, "False", "True");
            }
            // Code 8001 is the 8000 layout without the reboot row.
            if (getTestIndex(testType, testName) == 8001)                       // Added 20160119 for PID/VID
            {
                //Rows[2] -> Vendor ID (HEX)
                i = (Int32)m_FocusItem.getHighLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Vendor ID (HEX)", valStr, "0001", "FFFF");
                //Rows[3] -> Product ID (HEX)
                i = (Int32)m_FocusItem.getLowLimit();
                valStr = i.ToString("X4").ToUpper();
                setItemDetail("Product ID (HEX)", valStr, "0001", "FFFF");
            }
            // Code 9000 shows one flag, True for any positive low limit.
            if (getTestIndex(testType, testName) == 9000)
            {
                //Rows[2] -> Ctrl AUTOCAL_GEN_CONF, Added 20160720
                if (m_FocusItem.getLowLimit() > 0.0) valStr = "True";
                else valStr = "False";
                setItemDetail("Ctrl AUTOCAL_GEN_CONF", valStr, "False", "True");
            }
            // Code 9002 shows the low limit as an integer without clamping. A value outside 0–2 is
            // clamped only if the user edits the row.
            if (getTestIndex(testType, testName) == 9002)
            {
                //Rows[2] -> SwitchSample
                i = (Int32)m_FocusItem.getLowLimit();
                valStr = i.ToString();
                setItemDetail("Show Type(0:X/Y, 1:Calib, 2:X/Y/Calib)", valStr, "0", "2");
            }
            // Codes 9001 and 9003 read the low limit as a bit set: bit 0 is Max, bit 1 Min, bit 2
            // Avg and bit 3 StdDev. Example: a low limit of 5 shows True, False, True, False. The
            // high limit is shown as the text of the double in a 0–2 row. Code 9001 adds row 7 for
            // the display mode, stored back as 0 when the string is empty.
            if ((getTestIndex(testType, testName) == 9001) || (getTestIndex(testType, testName) == 9003))
            {
                //Rows[2] -> Show Maximum
                if (((Int32)m_FocusItem.getLowLimit() & 0x00000001) == 0x00000001) valStr = "True";
                else valStr = "False";
                setItemDetail("Show Max. Value", valStr, "False", "True");
                //Rows[3] -> Show Minimum
                if (((Int32)m_FocusItem.getLowLimit() & 0x00000002) == 0x00000002) valStr = "True";
                else valStr = "False";
                setItemDetail("Show Min. Value", valStr, "False", "True");
                //Rows[4] -> Show Average
                if (((Int32)m_FocusItem.getLowLimit() & 0x00000004) == 0x00000004) valStr = "True";
                else valStr = "False";
                setItemDetail("Show Avg. Value", valStr, "False", "True");
                //Rows[5] -> Show Std. Dev.
                if (((Int32)m_FocusItem.getLowLimit() & 0x00000008) == 0x00000008) valStr = "True";
                else valStr = "False";
                setItemDetail("Show StdDev. Value", valStr, "False", "True");
                //Rows[6] -> Sampling (0:None, 1:Avg, 2:SdtDev)
                valStr = m_FocusItem.getHighLimit().ToString();
                setItemDetail("Sampling (0:None, 1:Avg, 2:SdtDev)", valStr, "0", "2");
                if (getTestIndex(testType, testName) == 9001)
                {
                    valStr = m_FocusItem.getStrValue();
                    if (valStr.Length <= 0)
                    {
                        valStr = "0";
                        m_FocusItem.setStrValue("0");
                    }
                    setItemDetail("Display (0:Absolute, 1:Relative)", valStr, "0", "1");
                }
            }
            // Code 9004 shows width and height as two-decimal values in 1.00–16383.00, so edits go
            // through the decimal branch of CellEndEdit.
            if (getTestIndex(testType, testName) == 9004)
            {
                Double lowLimit, highLimit;
                //Rows[2] -> TP Size (Width)
                lowLimit = m_FocusItem.getLowLimit();
                valStr = lowLimit.ToString("F2");
                setItemDetail("TP Size - Width(mm)", valStr, "1.00", "16383.00");
                //Rows[3] -> TP Size (Height)
                highLimit = m_FocusItem.getHighLimit();
                valStr = highLimit.ToString("F2");
                setItemDetail("TP Size - Height(mm)", valStr, "1.00", "16383.00");
            }
            // Code 1101 shows signed two-decimal limits and a spot choice that must be exactly 0,
            // 1 or 2. Any other string, including an empty one, is replaced by 0 in the item.
            if (getTestIndex(testType, testName) == 1101)
            {
                Double lowLimit, highLimit;
                //Rows[2] -> Low Limit
                lowLimit = m_FocusItem.getLowLimit();
                valStr = lowLimit.ToString("F2");
                setItemDetail("Low Limit(mm)", valStr, "-32767.00", "32767.00");
                //Rows[3] -> High Limit
                highLimit = m_FocusItem.getHighLimit();
                valStr = highLimit.ToString("F2");
                setItemDetail("Hight Limit(mm)", valStr, "-32767.00", "32767.00");
                //Rows[4] -> Measure Spots
                valStr = m_FocusItem.getStrValue();
                if ((valStr != "0") && (valStr != "1") && (valStr != "2"))
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("Measure Spots(0:3, 1:5, 2:9)", valStr, "0", "2");
            }
            // Code 1102 pairs the same limits with a text-file path tagged txt, which is reset to
            // 0 in the item when empty.
            if (getTestIndex(testType, testName) == 1102)
            {
                Double lowLimit, highLimit;
                //Rows[2] -> Low Limit
                lowLimit = m_FocusItem.getLowLimit();
                valStr = lowLimit.ToString("F2");
                setItemDetail("Low Limit(mm)", valStr, "-32767.00", "32767.00");
                //Rows[3] -> High Limit
                highLimit = m_FocusItem.getHighLimit();
                valStr = highLimit.ToString("F2");
                setItemDetail("Hight Limit(mm)", valStr, "-32767.00", "32767.00");
                //Rows[4] -> TXT File
                valStr = m_FocusItem.getStrValue();
                if (valStr.Length <= 0)
                {
                    valStr = "0";
                    m_FocusItem.setStrValue("0");
                }
                setItemDetail("Auto Load TXT File", valStr, "txt", "-");
            }
            // Code 1103 adds no rows. It zeroes both limits and sets the string to 0 directly in
            // the item, so showing the item applies those values at once.
            if (getTestIndex(testType, testName) == 1103)
            {
                //Rows[2] -> Low Limit
                m_FocusItem.setLowLimit(0.0);
                //Rows[3] -> High Limit
                m_FocusItem.setHighLimit(0.0);
                //Rows[4] -> TXT File
                m_FocusItem.setStrValue("0");
            }
        }
        /// <summary>
        /// Maps an exact, case-sensitive pair of XML type and name to the numeric code that
        /// getItemDetail and UpdateItemDetail branch on. An unknown pair returns 0, which neither
        /// method matches, so such an item gets only the two global rows and only those are written
        /// back. The same name under different types gives different codes; for example, Open Short
        /// - Avg maps to 3000, 3100 or 3200.
        /// </summary>
        private Int32 getTestIndex(String TestType, String TestName)
        {
            if ((TestType == "ConnectDevice") && (TestName == "Connect")) return 1000;
            if ((TestType == "ConnectDevice") && (TestName == "Customer PID/VID")) return 1001;
            if ((TestType == "ConnectDevice") && (TestName == "Reset Device")) return 1002;
            if ((TestType == "DeviceInfo") && (TestName == "Check FWID")) return 2000;
            if ((TestType == "DeviceInfo") && (TestName == "Get HW/SN/FW")) return 2001;            // Added 20160125 for Get SN from Device.
            if ((TestType == "OpenShort") && (TestName == "Open Short - Avg")) return 3000;
            if ((TestType == "OpenShort") && (TestName == "Open Short - Std")) return 3001;
            if ((TestType == "OpenShort_Adv") && (TestName == "Open Short - Avg")) return 3100;
            if ((TestType == "OpenShort_Adv") && (TestName == "Open Short - Std")) return 3101;
            if ((TestType == "OpenShort_Cell") && (TestName == "Open Short - Avg")) return 3200;
            if ((TestType == "OpenShort_Cell") && (TestName == "Open Short - Std")) return 3201;
            if ((TestType == "NoiseTest") && (TestName == "ADC Level - Min")) return 4000;
            if ((TestType == "NoiseTest") && (TestName == "ADC Level - Max")) return 4001;
            if ((TestType == "NoiseTest_Adv") && (TestName == "ADC Level - Min")) return 4100;
            if ((TestType == "NoiseTest_Adv") && (TestName == "ADC Level - Max")) return 4101;
            if ((TestType == "SetupConfig") && (TestName == "Program Flash (XMLS)")) return 5000;
            if ((TestType == "SetupConfig") && (TestName == "Compare Flash (XMLS)")) return 5001;
            if ((TestType == "ProgFlash") && (TestName == "Program Firmware")) return 6000;
            if ((TestType == "ProgFlash") && (TestName == "Compare Firmware")) return 6001;
            if ((TestType == "DrawBar") && (TestName == "Draw Test")) return 7000;
            if ((TestType == "SetupPIDVID") && (TestName == "Program PID/VID")) return 8000;
            if ((TestType == "SetupPIDVID") && (TestName == "Compare PID/VID")) return 8001;  // Added 20160119 for PID/VID
            if ((TestType == "TouchPanel") && (TestName == "Calibration")) return 9000;
            if ((TestType == "TouchPanel") && (TestName == "Show Touch Data")) return 9001;
            if ((TestType == "TouchPanel") && (TestName == "Get X/Y Value")) return 9002;
            if ((TestType == "TouchPanel") && (TestName == "Show Gaussian")) return 9003;
            if ((TestType == "TouchPanel") && (TestName == "DX/DY Manual")) return 9004;       // Added for X/Y resolution
            if ((TestType == "PanelShift") && (TestName == "Measure Spots")) return 1101;
            if ((TestType == "PanelShift") && (TestName == "Measure Edge Corner")) return 1102;
            if ((TestType == "PanelShift") && (TestName == "Inverse Edge Corner")) return 1103;
            return 0;
        }
        /// <summary>
        /// Writes the grid back into m_FocusItem by row index, mirroring the layout that
        /// getItemDetail built for the same code. The two methods must change together, because a
        /// row added or moved in one shifts every later index in the other. Each block also sets
        /// the type and name strings from the code and zeroes the fields its layout does not use.
        /// It reads arrayDGV[tabControl1.SelectedIndex], so it needs the grid that getItemDetail
        /// created.
        /// </summary>
        private void UpdateItemDetail()
        {
            String valStr;
            Int32 iVal;
            String testType = null; String testName = null;
            String strTmp = null;
            String strVal = null;
            Double dVal, dVal2;
            String fwid = null;
            testType = m_FocusItem.getXmlTestType();
            testName = m_FocusItem.getXmlTestName();

            //Global
            //Rows[0] -> Console
            valStr = arrayDGV[tabControl1.SelectedIndex].Rows[0].Cells["Value"].Value.ToString();
            if (valStr == "True") m_FocusItem.setEnConsole(true);
            else m_FocusItem.setEnConsole(false);
            //Rows[1] -> Log file
            valStr = arrayDGV[tabControl1.SelectedIndex].Rows[1].Cells["Value"].Value.ToString();
            if (valStr == "True") m_FocusItem.setEnLog(true);
            else m_FocusItem.setEnLog(false);
            // Inverse of the code 1000 display. Each hex row is converted with
            // Module1.HexStr0x2Int, vendor into the high limit and product into the low limit, and
            // the unused string is set to 0.
            if (getTestIndex(testType, testName) == 1000)
            {
                m_FocusItem.setTestType("ConnectDevice");
                m_FocusItem.setTestName("Connect");
                //Rows[2] -> Vendor ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setHighLimit(iVal);
                //Rows[3] -> Product ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setStrValue("0");
            }
            // Rebuilds the "PID;boot" string in decimal. The hex PID row is converted to a number
            // and printed in decimal, followed by a semicolon and the boot count. Example: if row
            // 4 converts to 1234 and row 5 holds 3, the string becomes 1234;3, which getItemDetail
            // shows again as 04D2 and 3.
            if (getTestIndex(testType, testName) == 1001)
            {
                m_FocusItem.setTestType("ConnectDevice");
                m_FocusItem.setTestName("Customer PID/VID");
                //Rows[2] -> Vendor ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setHighLimit(iVal);
                //Rows[3] -> Product ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setLowLimit(iVal);
                //Rows[4] -> Product ID Debug(HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                strTmp = iVal.ToString();
                //Rows[5] -> Boot Repeat Time
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                strVal = iVal.ToString();
                strTmp += ";";
                strTmp += strVal;
                m_FocusItem.setStrValue(strTmp);
            }
            // Codes 1002 and 2001 have no extra rows in getItemDetail. Here they only get fixed
            // limits, a fixed string and, for 2001, a fixed sub-type.
            if (getTestIndex(testType, testName) == 1002)
            {
                m_FocusItem.setTestType("ConnectDevice");
                m_FocusItem.setTestName("Reset Device");
                m_FocusItem.setLowLimit(0.0);
                m_FocusItem.setHighLimit(0.0);
                m_FocusItem.setStrValue("0");
            }
            // Reassembles the string that getItemDetail splits. The two hex ID rows are appended
            // as they stand, then weight and height as eight hex digits each. Example: IDs
            // 0000ABCD and 12345678, with weight 96 and height 54, give 0000ABCD12345678 followed
            // by 00000060 and 00000036. The FFFFFFFF branch of CellEndEdit keeps the edited ID
            // rows at eight digits.
            if (getTestIndex(testType, testName) == 2000)
            {
                m_FocusItem.setTestType("DeviceInfo");
                m_FocusItem.setTestName("Check FWID");
                m_FocusItem.setSubType(0x0000000F);
                m_FocusItem.setLowLimit(0.0);
                m_FocusItem.setHighLimit(0.0);
                //Rows[2] -> Hardware ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                fwid = valStr;
                //Rows[3] -> Firmware ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                fwid += valStr;
                //Rows[4] -> TP Weight
                Int32 umVal;
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) umVal = Convert.ToInt32(valStr);
                else umVal = 0;
                strVal = umVal.ToString("X8"); fwid += strVal;
                //Rows[5] -> TP Height
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) umVal = Convert.ToInt32(valStr);
                else umVal = 0;
                strVal = umVal.ToString("X8"); fwid += strVal;             
                m_FocusItem.setStrValue(fwid);
            }
            if (getTestIndex(testType, testName) == 2001)
            {
                m_FocusItem.setTestType("DeviceInfo");
                m_FocusItem.setTestName("Get HW/SN/FW");
                m_FocusItem.setSubType(0x0000006B);
                m_FocusItem.setLowLimit(0.0);
                m_FocusItem.setHighLimit(0.0);
                m_FocusItem.setStrValue("0");
            }
            // Type and name are chosen from the code: 300x is OpenShort, 310x OpenShort_Adv and
            // 320x OpenShort_Cell; an even last digit means Avg and an odd one Std. The string is
            // rebuilt as "sample;channel;show", with show written as 1 or 0. Example: 16, 1 and
            // True give 16;1;1.
            if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3001) ||
                (getTestIndex(testType, testName) == 3100) || (getTestIndex(testType, testName) == 3101) ||
                (getTestIndex(testType, testName) == 3200) || (getTestIndex(testType, testName) == 3201)
                )
            {
                if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3001))
                    m_FocusItem.setTestType("OpenShort");
                else if ((getTestIndex(testType, testName) == 3100) || (getTestIndex(testType, testName) == 3101))
                    m_FocusItem.setTestType("OpenShort_Adv");
                else m_FocusItem.setTestType("OpenShort_Cell");
                if ((getTestIndex(testType, testName) == 3000) || (getTestIndex(testType, testName) == 3100) || (getTestIndex(testType, testName) == 3200))
                    m_FocusItem.setTestName("Open Short - Avg");
                else if ((getTestIndex(testType, testName) == 3001) || (getTestIndex(testType, testName) == 3101) || (getTestIndex(testType, testName) == 3201))
                    m_FocusItem.setTestName("Open Short - Std");
                //Rows[2] -> Low Limit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                //Rows[3] -> High Limit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setHighLimit(iVal);
                //Rows[4] -> Sample Size
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                strTmp = valStr;
                //Rows[5] -> Channel Mode (0:IC, 1:TP)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                strTmp+=";";
                strTmp+=valStr;
                //Rows[6] -> Show Result Matrix
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                if (valStr == "True") strTmp+=";1";
                else strTmp+=";0";
                m_FocusItem.setStrValue(strTmp);
            }
            // The Min variants keep the low limit and zero the high limit. The channel row text is
            // stored as it stands.
            if ((getTestIndex(testType, testName) == 4000) || (getTestIndex(testType, testName) == 4100))
            {
                if (getTestIndex(testType, testName) == 4000)
                    m_FocusItem.setTestType("NoiseTest");
                else
                    m_FocusItem.setTestType("NoiseTest_Adv");
                m_FocusItem.setTestName("ADC Level - Min");
                //Rows[2] -> Low Limit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setHighLimit(0.0);
                //Rows[3] -> Channel Mode (0:IC, 1:TP)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            // The Max variants mirror 4000: the low limit is zeroed and the high limit is taken
            // from row 2.
            if ((getTestIndex(testType, testName) == 4001) || (getTestIndex(testType, testName) == 4101))
            {
                if (getTestIndex(testType, testName) == 4001)
                    m_FocusItem.setTestType("NoiseTest");
                else
                    m_FocusItem.setTestType("NoiseTest_Adv");
                m_FocusItem.setTestName("ADC Level - Max");
                m_FocusItem.setLowLimit(0.0);
                //Rows[2] -> High Limit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setHighLimit(iVal);
                //Rows[3] -> Channel Mode (0:IC, 1:TP)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            // The path row is stored as shown, so an untouched empty path goes back as the 0 that
            // getItemDetail put there.
            if (getTestIndex(testType, testName) == 5000)
            {
                m_FocusItem.setTestType("SetupConfig");
                m_FocusItem.setTestName("Program Flash (XMLS)");
                //Rows[2] -> 0:N/A, 1:Reboot DUT, 2:Restore PFlash
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setHighLimit(0.0);
                //Rows[3] -> XML(S) File
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            if (getTestIndex(testType, testName) == 5001)
            {
                m_FocusItem.setTestType("SetupConfig");
                m_FocusItem.setTestName("Compare Flash (XMLS)");
                //Rows[2] -> Bypass Calib Data
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr == "True") iVal = 1;
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setHighLimit(0.0);
                //Rows[3] -> XML(S) File
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            // The reboot flag becomes 1 or 0 in the low limit, the 0–2 value goes to the high
            // limit, and the path row goes to the string.
            if (getTestIndex(testType, testName) == 6000)
            {
                m_FocusItem.setTestType("ProgFlash");
                m_FocusItem.setTestName("Program Firmware");
                //Rows[2] -> Reboot DUT
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr == "True") iVal = 1;
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                //Rows[3] -> Restore PFlash (2:Reboot DUT)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setHighLimit(iVal);
                //Rows[4] -> Bin File
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            if (getTestIndex(testType, testName) == 6001)
            {
                m_FocusItem.setTestType("ProgFlash");
                m_FocusItem.setTestName("Compare Firmware");
                //Rows[2] -> Bin File
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            // The string is rebuilt as "draw;free;thickness", with the free-test flag written as 1
            // or 0. Example: 1, True and 5 give 1;1;5.
            if (getTestIndex(testType, testName) == 7000)
            {
                m_FocusItem.setTestType("DrawBar");
                m_FocusItem.setTestName("Draw Test");
                //Rows[2] -> Test Finger
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                //Rows[3] -> Test Time(sec)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setHighLimit(iVal);
                //Rows[4] -> Draw Type (0:Dot, 1:Paint)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                strTmp = valStr;
                //Rows[5] -> Free Test
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (valStr == "True") strTmp += ";1";
                else strTmp+=";0";
                //Rows[6] -> Thickness
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                strTmp += ";"+valStr;
                m_FocusItem.setStrValue(strTmp);
            }
            // Handles the IDs as code 1000 does and stores the reboot flag as the string 1 or 0.
            if (getTestIndex(testType, testName) == 8000)
            {
                m_FocusItem.setTestType("SetupPIDVID");
                m_FocusItem.setTestName("Program PID/VID");
                //Rows[2] -> Vendor ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setHighLimit(iVal);
                //Rows[3] -> Product ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setLowLimit(iVal);
                //Rows[4] -> Reboot DUT
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                if (valStr == "True") m_FocusItem.setStrValue("1");
                else m_FocusItem.setStrValue("0");
            }
            if (getTestIndex(testType, testName) == 8001)                       // Added 20160119 for PID/VID
            {
                m_FocusItem.setTestType("SetupPIDVID");
                m_FocusItem.setTestName("Compare PID/VID");
                //Rows[2] -> Vendor ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setHighLimit(iVal);
                //Rows[3] -> Product ID (HEX)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                iVal = (Int32)Module1.HexStr0x2Int(valStr);
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setStrValue("0");
            }
            // The flag goes into the low limit as 1.0 or 0.0, and the high limit and string are
            // reset.
            if (getTestIndex(testType, testName) == 9000)
            {
                m_FocusItem.setTestType("TouchPanel");
                m_FocusItem.setTestName("Calibration");
                //Rows[2] -> Send AUTOCAL_GEN_CONF, Modified 20160720
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr == "True") dVal2 = 1.0;
                else dVal2 = 0.0;
                m_FocusItem.setLowLimit(dVal2);
                m_FocusItem.setHighLimit(0.0);
                m_FocusItem.setStrValue("0");
            }
            // Each flag row sets or clears one bit of the low limit in turn, reading the value the
            // previous step wrote. Clearing masks with the other three low bits, so it also drops
            // any bits above bit 3. Example: starting from 5, Max True keeps 5, Min True gives 7,
            // Avg False gives 7 & 0xB = 3, and StdDev False gives 3 & 0x7 = 3.
            if ((getTestIndex(testType, testName) == 9001) || (getTestIndex(testType, testName) == 9003))
            {
                m_FocusItem.setTestType("TouchPanel");
                if (getTestIndex(testType, testName) == 9001) m_FocusItem.setTestName("Show Touch Data");
                else m_FocusItem.setTestName("Show Gaussian");
                //Rows[2] -> Show Maximum (1)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                iVal = (Int32)m_FocusItem.getLowLimit();
                if (valStr == "True") m_FocusItem.setLowLimit(iVal | 0x00000001);
                else m_FocusItem.setLowLimit(iVal & 0x0000000E);
                //Rows[3] -> Show Minimum (2)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                iVal = (Int32)m_FocusItem.getLowLimit();
                if (valStr == "True") m_FocusItem.setLowLimit(iVal | 0x00000002);
                else m_FocusItem.setLowLimit(iVal & 0x0000000D);
                //Rows[4] -> Show Average (4)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                iVal = (Int32)m_FocusItem.getLowLimit();
                if (valStr == "True") m_FocusItem.setLowLimit(iVal | 0x00000004);
                else m_FocusItem.setLowLimit(iVal & 0x0000000B);
                //Rows[5] -> Show Std. Dev. (8)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                iVal = (Int32)m_FocusItem.getLowLimit();
                if (valStr == "True") m_FocusItem.setLowLimit(iVal | 0x00000008);
                else m_FocusItem.setLowLimit(iVal & 0x00000007);
                //Rows[6] -> Sampling (0:None, 1:Avg, 2:SdtDev)
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setHighLimit(iVal);
                if (getTestIndex(testType, testName) == 9001)
                {
                    // Row 7 exists only for 9001, matching the extra row that getItemDetail adds
                    // for that code.
                    valStr = arrayDGV[tabControl1.SelectedIndex].Rows[7].Cells["Value"].Value.ToString();
                    m_FocusItem.setStrValue(valStr);
                }
                else m_FocusItem.setStrValue("0");
            }
            if (getTestIndex(testType, testName) == 9002)
            {
                m_FocusItem.setTestType("TouchPanel");
                m_FocusItem.setTestName("Get X/Y Value");
                //Rows[2] -> SwitchSample
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) iVal = Convert.ToInt32(valStr);
                else iVal = 0;
                m_FocusItem.setLowLimit(iVal);
                m_FocusItem.setHighLimit(0.0);
                m_FocusItem.setStrValue("0");
            }
            if (getTestIndex(testType, testName) == 9004)
            {
                m_FocusItem.setTestType("TouchPanel");
                m_FocusItem.setTestName("DX/DY Manual");
                //Rows[2] -> LowLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal = Convert.ToDouble(valStr);
                else dVal = 1.0;
                m_FocusItem.setLowLimit(dVal);
                //Rows[3] -> HighLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal2 = Convert.ToDouble(valStr);
                else dVal2 = 1.0;
                m_FocusItem.setHighLimit(dVal2);
                m_FocusItem.setStrValue("0");
            }
            // Handles the limits as 9004 does and stores the spot choice as its row text.
            if (getTestIndex(testType, testName) == 1101)
            {
                m_FocusItem.setTestType("PanelShift");
                m_FocusItem.setTestName("Measure Spots");
                //Rows[2] -> Set LowLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal = Convert.ToDouble(valStr);
                else dVal = 1.0;
                m_FocusItem.setLowLimit(dVal);
                //Rows[3] -> HighLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal2 = Convert.ToDouble(valStr);
                else dVal2 = 1.0;
                m_FocusItem.setHighLimit(dVal2);
                //Rows[4] -> Measure Spots
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            if (getTestIndex(testType, testName) == 1102)
            {
                m_FocusItem.setTestType("PanelShift");
                m_FocusItem.setTestName("Measure Edge Corner");
                //Rows[2] -> Set LowLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal = Convert.ToDouble(valStr);
                else dVal = 1.0;
                m_FocusItem.setLowLimit(dVal);
                //Rows[3] -> HighLimit
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (valStr.Length > 0) dVal2 = Convert.ToDouble(valStr);
                else dVal2 = 1.0;
                m_FocusItem.setHighLimit(dVal2);
                //Rows[4] -> Set StrValue
                valStr = arrayDGV[tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                m_FocusItem.setStrValue(valStr);
            }
            // Mirrors the display of code 1103: no rows are read and the same fixed values are
            // written.
            if (getTestIndex(testType, testName) == 1103)
            {
                m_FocusItem.setTestType("PanelShift");
                m_FocusItem.setTestName("Inverse Edge Corner");
                //Rows[2] -> Low Limit
                m_FocusItem.setLowLimit(0.0);
                //Rows[3] -> High Limit
                m_FocusItem.setHighLimit(0.0);
                //Rows[4] -> TXT File
                m_FocusItem.setStrValue("0");
            }
        }
        /// <summary>
        /// Applies the grid to the item and clears the pending-edit state.
        /// listView1_SelectedIndexChanged then stops prompting, and the next selection reloads the
        /// grid.
        /// </summary>
        private void button_Update_Click(object sender, EventArgs e)
        {
            UpdateItemDetail();
            button_Update.Enabled = false;
        }
        /// <summary>
        /// Sets the shared Module1.g_UpdateConfig flag whenever this form closes.
        /// </summary>
        private void PTool_Params_FormClosed(object sender, FormClosedEventArgs e)
        {
            Module1.g_UpdateConfig = true;
        }
        /// <summary>
        /// Keeps the form open while any of the New, Open, Save or Save As buttons is disabled, so
        /// closing succeeds only when all four are enabled.
        /// </summary>
        private void PTool_Params_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((button_save.Enabled == false) || (button_saveas.Enabled == false) || (button_new.Enabled == false) || (button_open.Enabled == false)) e.Cancel = true;
        }
        #endregion

        #region Screen automatics generate
        #region Private variables        
        private GroupBox groupBox1;
        private Button button_moveDown;
        private ListView listView1;
        private Button button_moveUp;
        private Button button_addItem;
        private Button button_delItem;
        private TextBox textBox_FileName;
        private Label label_prog_name;
        private GroupBox groupBox2;
        private Button button_new;
        private Button button_open;
        private Button button_save;
        private Button button_saveas;
        /// <summary>
        /// This and progressBar_params come from the constructor's caller, not from
        /// InitializeComponent.
        /// </summary>
        private RichTextBox richTextBox_params;
        private ProgressBar progressBar_params;
        /// <summary>
        /// The item-list window, reused across Insert Item clicks until it is closed and disposed.
        /// </summary>
        private PTool_ItemList PTool_ItemList_wnd;
        private ct_device.SelsatiaDevice m_SelsatiaDevice;
        /// <summary>
        /// The program being edited. Preset and button_new_Click replace it and dispose the old
        /// one.
        /// </summary>
        private testprogram.TestProgram m_TestProgram;
        private String m_FileName;
        private String m_NewFileName;
        /// <summary>
        /// The item shown in the grid, set from the list selection; getItemDetail reads it and
        /// UpdateItemDetail writes to it.
        /// </summary>
        private testprogram.testitem.TestItem m_FocusItem;
        /// <summary>
        /// Its Enabled state records whether the grid holds unapplied edits, and the selection
        /// handler and ClearButton act on it.
        /// </summary>
        private Button button_Update;
        private TabControl tabControl1;
        /// <summary>
        /// Grids indexed by tab index; replaced on every getItemDetail call and filled lazily by
        /// setItemDetail.
        /// </summary>
        private DataGridView[] arrayDGV;
        /// <summary>
        /// The row last loaded into the grid, which is reselected when the user answers Yes to the
        /// update prompt.
        /// </summary>
        private Int32 i_OldListIndex;
        /// <summary>
        /// Set after a Yes answer, so the next change away from i_OldListIndex reverts without a
        /// second prompt.
        /// </summary>
        private Boolean b_ListMessage;
        private Boolean b_BypassPassword;
        #endregion
        #region "Dispose"
        /// <summary>
        /// With disposing true, releases the component container first, then the base form inside a
        /// finally block so the base runs even if the container throws. The finalizer path passes
        /// false straight to the base.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion
        private System.ComponentModel.Container components;
        /// <summary>
        /// Disposes the component container only when one exists.
        /// </summary>
        private void DisposeComponents()
        {
            if (!(components == null))
            {
                components.Dispose();
            }
        }
        /// <summary>
        /// Builds and lays out the designer controls and wires their events, including Activated,
        /// FormClosed and FormClosing on the form. Move Up, Move Down and Delete Item start
        /// disabled. listView1 allows a single selection and keeps it visible without focus, which
        /// the handlers that read the first selected index rely on. The constructor adds the list
        /// columns after this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PTool_Params));
            this.groupBox1 = new GroupBox();
            this.button_moveDown = new Button();
            this.listView1 = new ListView();
            this.button_moveUp = new Button();
            this.button_addItem = new Button();
            this.button_delItem = new Button();
            this.textBox_FileName = new TextBox();
            this.label_prog_name = new Label();
            this.groupBox2 = new GroupBox();
            this.tabControl1 = new TabControl();
            this.button_Update = new Button();
            this.button_new = new Button();
            this.button_open = new Button();
            this.button_save = new Button();
            this.button_saveas = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button_moveDown);
            this.groupBox1.Controls.Add(this.listView1);
            this.groupBox1.Controls.Add(this.button_moveUp);
            this.groupBox1.Controls.Add(this.button_addItem);
            this.groupBox1.Controls.Add(this.button_delItem);
            this.groupBox1.Location = new Point(12, 41);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(548, 189);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "1. Define";
            // 
            // button_moveDown
            // 
            this.button_moveDown.Enabled = false;
            this.button_moveDown.Location = new Point(459, 152);
            this.button_moveDown.Name = "button_moveDown";
            this.button_moveDown.Size = new Size(75, 23);
            this.button_moveDown.TabIndex = 4;
            this.button_moveDown.Text = "Move Down";
            this.button_moveDown.UseVisualStyleBackColor = true;
            this.button_moveDown.Click += new EventHandler(this.button_moveDown_Click);
            // 
            // listView1
            // 
            this.listView1.HideSelection = false;
            this.listView1.Location = new Point(15, 22);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(429, 153);
            this.listView1.TabIndex = 2;
            this.listView1.TabStop = false;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.SelectedIndexChanged += new EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // button_moveUp
            // 
            this.button_moveUp.Enabled = false;
            this.button_moveUp.Location = new Point(459, 114);
            this.button_moveUp.Name = "button_moveUp";
            this.button_moveUp.Size = new Size(75, 23);
            this.button_moveUp.TabIndex = 4;
            this.button_moveUp.Text = "Move Up";
            this.button_moveUp.UseVisualStyleBackColor = true;
            this.button_moveUp.Click += new EventHandler(this.button_moveUp_Click);
            // 
            // button_addItem
            // 
            this.button_addItem.Location = new Point(459, 22);
            this.button_addItem.Name = "button_addItem";
            this.button_addItem.Size = new Size(75, 23);
            this.button_addItem.TabIndex = 4;
            this.button_addItem.Text = "Insert Item";
            this.button_addItem.UseVisualStyleBackColor = true;
            this.button_addItem.Click += new EventHandler(this.button_addItem_Click);
            // 
            // button_delItem
            // 
            this.button_delItem.Enabled = false;
            this.button_delItem.Location = new Point(459, 60);
            this.button_delItem.Name = "button_delItem";
            this.button_delItem.Size = new Size(75, 23);
            this.button_delItem.TabIndex = 4;
            this.button_delItem.Text = "Delete Item";
            this.button_delItem.UseVisualStyleBackColor = true;
            this.button_delItem.Click += new EventHandler(this.button_delItem_Click);
            // 
            // textBox_FileName
            // 
            this.textBox_FileName.Location = new Point(106, 12);
            this.textBox_FileName.Name = "textBox_FileName";
            this.textBox_FileName.Size = new Size(256, 20);
            this.textBox_FileName.TabIndex = 5;
            // 
            // label_prog_name
            // 
            this.label_prog_name.AutoSize = true;
            this.label_prog_name.Location = new Point(32, 15);
            this.label_prog_name.Name = "label_prog_name";
            this.label_prog_name.Size = new Size(68, 13);
            this.label_prog_name.TabIndex = 3;
            this.label_prog_name.Text = "Program File:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tabControl1);
            this.groupBox2.Controls.Add(this.button_Update);
            this.groupBox2.Location = new Point(12, 240);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(547, 297);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "2. Edit";
            // 
            // tabControl1
            // 
            this.tabControl1.Location = new Point(8, 18);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(533, 234);
            this.tabControl1.TabIndex = 14;
            // 
            // button_Update
            // 
            this.button_Update.Location = new Point(229, 258);
            this.button_Update.Name = "button_Update";
            this.button_Update.Size = new Size(89, 30);
            this.button_Update.TabIndex = 13;
            this.button_Update.Text = "UPDATE";
            this.button_Update.UseVisualStyleBackColor = true;
            this.button_Update.Click += new EventHandler(this.button_Update_Click);
            // 
            // button_new
            // 
            this.button_new.Location = new Point(13, 551);
            this.button_new.Name = "button_new";
            this.button_new.Size = new Size(93, 32);
            this.button_new.TabIndex = 8;
            this.button_new.Text = "NEW";
            this.button_new.UseVisualStyleBackColor = true;
            this.button_new.Click += new EventHandler(this.button_new_Click);
            // 
            // button_open
            // 
            this.button_open.Location = new Point(162, 551);
            this.button_open.Name = "button_open";
            this.button_open.Size = new Size(93, 32);
            this.button_open.TabIndex = 9;
            this.button_open.Text = "OPEN";
            this.button_open.UseVisualStyleBackColor = true;
            this.button_open.Click += new EventHandler(this.button_open_Click);
            // 
            // button_save
            // 
            this.button_save.Location = new Point(314, 551);
            this.button_save.Name = "button_save";
            this.button_save.Size = new Size(93, 32);
            this.button_save.TabIndex = 10;
            this.button_save.Text = "SAVE";
            this.button_save.UseVisualStyleBackColor = true;
            this.button_save.Click += new EventHandler(this.button_save_Click);
            // 
            // button_saveas
            // 
            this.button_saveas.Location = new Point(466, 551);
            this.button_saveas.Name = "button_saveas";
            this.button_saveas.Size = new Size(93, 32);
            this.button_saveas.TabIndex = 11;
            this.button_saveas.Text = "SAVE AS";
            this.button_saveas.UseVisualStyleBackColor = true;
            this.button_saveas.Click += new EventHandler(this.button_saveas_Click);
            // 
            // PTool_Params
            // 
            this.AutoScaleDimensions = new SizeF(6.0F, 13.0F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(574, 606);
            this.Controls.Add(this.button_saveas);
            this.Controls.Add(this.button_save);
            this.Controls.Add(this.button_open);
            this.Controls.Add(this.button_new);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.textBox_FileName);
            this.Controls.Add(this.label_prog_name);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PTool_Params";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PTool_Params";
            this.Activated += new EventHandler(this.PTool_Params_Activated);
            this.FormClosed += new FormClosedEventHandler(this.PTool_Params_FormClosed);
            this.FormClosing += new FormClosingEventHandler(this.PTool_Params_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
