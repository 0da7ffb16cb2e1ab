/*
 * Shows a fixed-size dialog that lists thirty kinds of test item, lets the user pick one, and
 * inserts a new item of that kind into a testprogram.TestProgram at a preset position. The
 * constructor binds an ArrayList of sample items to the list box. Selecting an entry shows its
 * Description in the read-only details box and enables Insert. Before the user acts, the caller
 * stores the insertion point through setPosition in a hidden numeric control. Insert or a
 * double-click then reads that position, builds a fresh item from the selected list index, and
 * passes it to addBeforeTestItem. Both Insert and Cancel set m_UpdateStatus on the test program
 * before closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BriteFen
{
	/// <summary>
	/// A modal picker form whose list index drives which test item gets created. The order of
	/// entries in the constructors and the case numbers in button_add_Click must stay in step. If
	/// an entry is added anywhere but the end, every later case shifts, and the wrong kind of item
	/// would be inserted with no error.
	/// </summary>
	public class PTool_ItemList : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts disabled, so nothing can be inserted until listBox1_SelectedIndexChanged sees a
		/// real selection and enables it.
		/// </summary>
		private System.Windows.Forms.Button button_add;
		/// <summary>
		/// Its DialogResult is Cancel and it is the form's CancelButton, so Escape also runs
		/// button_cancel_Click.
		/// </summary>
		private System.Windows.Forms.Button button_cancel;
		/// <summary>
		/// Bound to the sample item list. SelectedIndex, not the bound object itself, is what
		/// button_add_Click switches on.
		/// </summary>
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Read-only and borderless. It holds only the Description of the current selection, or
		/// nothing when no entry is selected.
		/// </summary>
		private System.Windows.Forms.RichTextBox richTextBox_details;
		/// <summary>
		/// Hidden, disabled and read-only, so its Value comes only from setPosition. It is used
		/// purely to carry the insertion index into button_add_Click. Minimum keeps its default of
		/// 0 and Maximum is int.MaxValue, so any non-negative int fits.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown_position;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// The test program that receives new items and whose m_UpdateStatus flag is raised on
		/// close. Only the constructor that takes a TestProgram sets it.
		/// </summary>
		testprogram.TestProgram m_TestProgram;

		/// <summary>
		/// Builds the list for a dialog that edits p_TestProgram. Everything runs inside
		/// try/finally with a success flag. If InitializeComponent or any item constructor throws,
		/// base.Dispose(true) releases the window resources already created, and the exception
		/// still propagates to the caller.
		/// </summary>
		public PTool_ItemList(testprogram.TestProgram p_TestProgram)
		{
			//
			// Required for Windows Form Designer support
			//

			bool l_Success = false;
			// l_Success becomes true only as the last step, so any earlier exception leaves it
			// false and triggers the cleanup below.
			try
			{
				InitializeComponent();
				// The entries here are display samples built with only a type code. The item
				// actually inserted is a new instance made in button_add_Click. The position of
				// each Add in this sequence is its list index, running 0 to 29.
				ArrayList l_TestItemList = new ArrayList();
				
				//1. COMMUNICATION RELATED                                               
				l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)0));       //TEST_Connect  
				l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)1));       //TEST_CustomerPID/VID 22653/8051
				l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)2));       //TEST_ResetDevice
				l_TestItemList.Add(new testprogram.testitem.DeviceInfo((uint)15));         //TEST_CHECK_FWID,
				l_TestItemList.Add(new testprogram.testitem.DeviceInfo((uint)107));        //TEST_GET_HW_SN_FW 

				//2. OPEN/SHORT RELATED                                                  
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)0));           //TEST_Openshort_Primary
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)1));            //TEST_Openshort_Primary_Std
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)10));          //TEST_Openshort_Advanced
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)11));           //TEST_Openshort_Advanced_Std
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)20));          //TEST_OPENSHORT_CELL
				l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)21));           //TEST_OPENSHORT_CELL_Std

				//3. NOISE TEST RELATED                                                  
				l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)0));          //TEST_NoiseTest_Primary_Min
				l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)1));           //TEST_NoiseTest_Primary_Max
				l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)10));         //TEST_NoiseTest_Advanced_Min
				l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)11));          //TEST_NoiseTest_Advanced_Max

				//4. PROGRAM AND VERIFY                                                  
				l_TestItemList.Add(new testprogram.testitem.ProgFlash((uint)0));           //TEST_Program_TC
				l_TestItemList.Add(new testprogram.testitem.ProgFlash((uint)1));           //TEST_Verify_TC
				l_TestItemList.Add(new testprogram.testitem.SetupConfig((uint)0));         //PTest_ProgramFlashXMLS
				l_TestItemList.Add(new testprogram.testitem.SetupConfig((uint)1));         //PTest_CompareFlashXMLS

				//5. DRAW TEST
				l_TestItemList.Add(new testprogram.testitem.DrawBar((uint)0));             //TEST_Draw

				//6. PID/VID                                                             
				l_TestItemList.Add(new testprogram.testitem.SetupPIDVID((uint)0));         //TEST_ProgramPIDVID    
				l_TestItemList.Add(new testprogram.testitem.SetupPIDVID((uint)1));         //TEST_ComparePIDVID 

				//7. P/TOOL TOUCH PANEL                                                  
				l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)0));        //TEST_Calibrate_TP     120 
				l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)1));        //Draw Touch Data (Device)                 120
				l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)2));        //Get X/Y Value                 140
				l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)3));        //TEST_Draw Touch Data (gaussian curve) and gather publics  130
				l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)4));        //TEST_Output DX DY to RAM address 100  					

				//8. Panel Shift (PSGI)                                                 
				l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)0));          //Measure Spots
				l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)1));          //Measure Edge Corner
				l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)2));          //Inverse Edge Corner
  
				// Binding shows each item's Type property as its text. SelectedValue becomes its
				// Description property, which the selection handler copies into the details box.
				// Both names must match public properties on every item class in the list, or
				// binding fails.
				listBox1.DataSource = l_TestItemList; 
				listBox1.DisplayMember = "Type";
				listBox1.ValueMember   = "Description";
				richTextBox_details.Text = "";
				// Redraws the list so the freshly bound entries show at once.
				listBox1.Refresh();
				// Clears any selection left by the data binding, so the dialog opens with no entry
				// picked.
				listBox1.SelectedIndex = -1;
				// Assigned only after the list is built. A failure earlier in the try block leaves
				// the field unset, and the form is disposed.
				m_TestProgram = p_TestProgram;
				l_Success = true;
			}
			finally
			{
				// Reached on both normal and exceptional exit. Only the failing path disposes the
				// half-built form.
				if (!l_Success)
				{
					// Calls the base Dispose directly, so the form's own override is not run on
					// this path.
					base.Dispose(true);
				}
			}
		}
		/// <summary>
		/// Builds the same thirty-entry list and binding as the other constructor but takes no test
		/// program, so m_TestProgram stays null. It does not reset SelectedIndex or refresh the
		/// list after binding.
		/// </summary>
		public PTool_ItemList()
		{
			//
			// Required for Windows Form Designer support
			//

			bool l_Success = false;
			try
			{
				InitializeComponent();
                // This Add sequence must match the other constructor entry for entry, because
                // button_add_Click uses one switch for both.
                ArrayList l_TestItemList = new ArrayList();

                //1. COMMUNICATION RELATED                                               
                l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)0));       //TEST_Connect  
                l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)1));       //TEST_CustomerPID/VID 22653/8051
                l_TestItemList.Add(new testprogram.testitem.ConnectDevice((uint)2));       //TEST_ResetDevice
                l_TestItemList.Add(new testprogram.testitem.DeviceInfo((uint)15));         //TEST_CHECK_FWID,
                l_TestItemList.Add(new testprogram.testitem.DeviceInfo((uint)107));        //TEST_GET_HW_SN_FW 

                //2. OPEN/SHORT RELATED                                                  
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)0));           //TEST_Openshort_Primary
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)1));            //TEST_Openshort_Primary_Std
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)10));          //TEST_Openshort_Advanced
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)11));           //TEST_Openshort_Advanced_Std
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)20));          //TEST_OPENSHORT_CELL
                l_TestItemList.Add(new testprogram.testitem.OpenShort((uint)21));           //TEST_OPENSHORT_CELL_Std

                //3. NOISE TEST RELATED                                                  
                l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)0));          //TEST_NoiseTest_Primary_Min
                l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)1));           //TEST_NoiseTest_Primary_Max
                l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)10));         //TEST_NoiseTest_Advanced_Min
                l_TestItemList.Add(new testprogram.testitem.NoiseTest((uint)11));          //TEST_NoiseTest_Advanced_Max

                //4. PROGRAM AND VERIFY                                                  
                l_TestItemList.Add(new testprogram.testitem.ProgFlash((uint)0));           //TEST_Program_TC
                l_TestItemList.Add(new testprogram.testitem.ProgFlash((uint)1));           //TEST_Verify_TC
                l_TestItemList.Add(new testprogram.testitem.SetupConfig((uint)0));         //PTest_ProgramFlashXMLS
                l_TestItemList.Add(new testprogram.testitem.SetupConfig((uint)1));         //PTest_CompareFlashXMLS

                //5. DRAW TEST
                l_TestItemList.Add(new testprogram.testitem.DrawBar((uint)0));             //TEST_Draw

                //6. PID/VID                                                             
                l_TestItemList.Add(new testprogram.testitem.SetupPIDVID((uint)0));         //TEST_ProgramPIDVID    
                l_TestItemList.Add(new testprogram.testitem.SetupPIDVID((uint)1));         //TEST_ComparePIDVID 

                //7. P/TOOL TOUCH PANEL                                                  
                l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)0));        //TEST_Calibrate_TP     120 
                l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)1));        //Draw Touch Data (Device)                 120
                l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)2));        //Get X/Y Value                 140
                l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)3));        //TEST_Draw Touch Data (gaussian curve) and gather publics  130
                l_TestItemList.Add(new testprogram.testitem.TouchPanel((uint)4));        //TEST_Output DX DY to RAM address 100  					

                //8. Panel Shift (PSGI)                                                 
                l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)0));          //Measure Spots
                l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)1));          //Measure Edge Corner
                l_TestItemList.Add(new testprogram.testitem.PanelShift((uint)2));          //Inverse Edge Corner
                // Same binding as the other constructor. Type is shown in the list, and
                // Description becomes the selected value.
                listBox1.DataSource = l_TestItemList; 
				listBox1.DisplayMember = "Type";
				listBox1.ValueMember   = "Description";
				richTextBox_details.Text = "";
				// Set last, so any exception above leaves the flag false and the finally block
				// disposes the form.
				l_Success = true;
			}
			finally
			{
				// Same failure cleanup as the other constructor: window resources are released and
				// the exception continues upward.
				if (!l_Success)
				{
					base.Dispose(true);
				}
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// On an explicit Dispose call, the components container is disposed first, then the
			// base form.
			if( disposing )
			{
				// The try/finally guarantees the base form is disposed even if disposing a
				// component throws.
				try
				{
					// The container may never have been created, so it is checked for null before
					// use.
					if (components != null) 
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				// Finalizer path: managed members may already be gone, so only the base class
				// cleans up.
				base.Dispose(disposing);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PTool_ItemList));
			this.button_add = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.richTextBox_details = new System.Windows.Forms.RichTextBox();
			this.numericUpDown_position = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_position)).BeginInit();
			this.SuspendLayout();
			// 
			// button_add
			// 
			this.button_add.Enabled = false;
			this.button_add.Location = new System.Drawing.Point(52, 309);
			this.button_add.Name = "button_add";
			this.button_add.Size = new System.Drawing.Size(75, 23);
			this.button_add.TabIndex = 0;
			this.button_add.Text = "Insert";
			this.button_add.UseVisualStyleBackColor = true;
			this.button_add.Click += new System.EventHandler(this.button_add_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.Location = new System.Drawing.Point(215, 309);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(75, 23);
			this.button_cancel.TabIndex = 0;
			this.button_cancel.Text = "Cancel";
			this.button_cancel.UseVisualStyleBackColor = true;
			this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new System.Drawing.Point(12, 35);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(313, 147);
			this.listBox1.TabIndex = 1;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(115, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Pick one item in the list";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.richTextBox_details);
			this.groupBox1.Location = new System.Drawing.Point(14, 197);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(311, 93);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Details";
			// 
			// richTextBox_details
			// 
			this.richTextBox_details.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox_details.Location = new System.Drawing.Point(6, 19);
			this.richTextBox_details.Name = "richTextBox_details";
			this.richTextBox_details.ReadOnly = true;
			this.richTextBox_details.Size = new System.Drawing.Size(228, 68);
			this.richTextBox_details.TabIndex = 0;
			this.richTextBox_details.Text = "";
			// 
			// numericUpDown_position
			// 
			this.numericUpDown_position.Enabled = false;
			this.numericUpDown_position.Location = new System.Drawing.Point(202, 7);
			this.numericUpDown_position.Maximum = new decimal(new int[] {2147483647, 0, 0, 0});
			this.numericUpDown_position.Name = "numericUpDown_position";
			this.numericUpDown_position.ReadOnly = true;
			this.numericUpDown_position.Size = new System.Drawing.Size(55, 20);
			this.numericUpDown_position.TabIndex = 4;
			this.numericUpDown_position.Visible = false;
			// 
			// PTool_ItemList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(337, 344);
			this.Controls.Add(this.numericUpDown_position);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_add);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PTool_ItemList";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "P-Tool - Item List";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_position)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Clears the details first, so a cleared selection (index -1) leaves the box empty. For a
		/// real selection it shows the bound Description and enables Insert. Nothing here disables
		/// Insert again, so once enabled it stays enabled.
		/// </summary>
		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			richTextBox_details.Text = "";
			// -1 means no entry is selected, which happens after the constructor resets the
			// selection.
			if (listBox1.SelectedIndex != -1)
			{
				// SelectedValue is the Description property chosen by ValueMember. ToString turns
				// it into the text shown.
				richTextBox_details.Text = listBox1.SelectedValue.ToString();
				button_add.Enabled = true;
			}
		}

		/// <summary>
		/// Closes without inserting, but still raises m_UpdateStatus, the same as a successful
		/// insert.
		/// </summary>
		private void button_cancel_Click(object sender, System.EventArgs e)
		{
			m_TestProgram.m_UpdateStatus = true;
			this.Close();
		}

		/// <summary>
		/// Inserts one item, then closes. Example: with setPosition(3) called earlier and entry
		/// index 11 selected, it builds NoiseTest(0, 3, "Noise Test - Min") and calls
		/// addBeforeTestItem(3, item). With no selection it does nothing and the dialog stays open.
		/// </summary>
		private void button_add_Click(object sender, System.EventArgs e)
		{
			// The value comes only from setPosition and is a whole number between 0 and
			// int.MaxValue, so the conversion cannot overflow. If setPosition was never called,
			// the value is 0.
			int l_Position = decimal.ToInt32(numericUpDown_position.Value);
            // One local per case. At most one is assigned per click, and it holds the new item
            // only until it is handed to the test program.
            testprogram.testitem.PanelShift l_TestPanelShift_3 = null;
            testprogram.testitem.PanelShift l_TestPanelShift_2 = null;
			testprogram.testitem.PanelShift l_TestPanelShift_1 = null;
			testprogram.testitem.TouchPanel	l_TestTouchPanel_5 = null;
			testprogram.testitem.TouchPanel	l_TestTouchPanel_4 = null;
			testprogram.testitem.TouchPanel	l_TestTouchPanel_3 = null;
			testprogram.testitem.TouchPanel	l_TestTouchPanel_2 = null;
			testprogram.testitem.TouchPanel	l_TestTouchPanel_1 = null;
			testprogram.testitem.SetupPIDVID l_TestSetupPIDVID_2 = null;
			testprogram.testitem.SetupPIDVID l_TestSetupPIDVID_1 = null;  
			testprogram.testitem.DrawBar l_TestDrawBar = null;
			testprogram.testitem.SetupConfig l_TestSetupConfig_2 = null;
			testprogram.testitem.SetupConfig l_TestSetupConfig_1 = null;  
			testprogram.testitem.ProgFlash l_TestProgFlash_2 = null;
			testprogram.testitem.ProgFlash l_TestProgFlash_1 = null;
			testprogram.testitem.NoiseTest l_TestNoiseTest_4 = null;
			testprogram.testitem.NoiseTest l_TestNoiseTest_3 = null;
			testprogram.testitem.NoiseTest l_TestNoiseTest_2 = null;  
			testprogram.testitem.NoiseTest l_TestNoiseTest_1 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_6 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_5 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_4 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_3 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_2 = null;
			testprogram.testitem.OpenShort l_TestOpenShort_1 = null;
			testprogram.testitem.DeviceInfo l_TestDeviceInfo_2 = null;
			testprogram.testitem.DeviceInfo l_TestDeviceInfo_1 = null;
			testprogram.testitem.ConnectDevice l_TestConnectDevice_3 = null;
			testprogram.testitem.ConnectDevice l_TestConnectDevice_2 = null;
			testprogram.testitem.ConnectDevice l_TestConnectDevice_1 = null;

			// Guards against a double-click or Insert with nothing selected. Without this check
			// the switch would run and the dialog would close.
			if (listBox1.SelectedItem != null)	
			{
                // Each case rebuilds the selected entry's item type and type code, plus the
                // insertion position and the label text. Each case number must equal that entry's
                // place in the constructor's Add sequence.
                switch (listBox1.SelectedIndex)
                {
                    // Index 0: the first communication entry, code 0.
                    case 0:
                        {
                            l_TestConnectDevice_1 = new testprogram.testitem.ConnectDevice((uint)0, l_Position, "Connect");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestConnectDevice_1);
                            break;
                        }
                    case 1:
                        {
                            l_TestConnectDevice_2 = new testprogram.testitem.ConnectDevice((uint)1, l_Position, "Customer PID/VID");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestConnectDevice_2);
                            break;
                        }
                    case 2:
                        {
                            l_TestConnectDevice_3 = new testprogram.testitem.ConnectDevice((uint)2, l_Position, "Reset Device");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestConnectDevice_3);
                            break;
                        }
                    case 3:
                        {
                            l_TestDeviceInfo_1 = new testprogram.testitem.DeviceInfo((uint)15, l_Position, "Check FWID");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestDeviceInfo_1);
                            break;
                        }
                    case 4:
                        {
                            l_TestDeviceInfo_2 = new testprogram.testitem.DeviceInfo((uint)107, l_Position, "Get HW/SN/FW");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestDeviceInfo_2);
                            break;
                        }
                    // Indices 5 to 10 are the six OpenShort entries, with codes 0, 1, 10, 11, 20
                    // and 21 in list order.
                    case 5:
                        {
                            l_TestOpenShort_5 = new testprogram.testitem.OpenShort((uint)0, l_Position, "Open Short - Avg");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_5);
                            break;
                        }
                    case 6:
                        {
                            l_TestOpenShort_4 = new testprogram.testitem.OpenShort((uint)1, l_Position, "Open Short - Std");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_4);
                            break;
                        }
                    case 7:
                        {
                            l_TestOpenShort_3 = new testprogram.testitem.OpenShort((uint)10, l_Position, "Open Short_Adv - Avg");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_3);
                            break;
                        }
                    case 8:
                        {
                            l_TestOpenShort_2 = new testprogram.testitem.OpenShort((uint)11, l_Position, "Open Short_Adv - Std");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_2);
                            break;
                        }
                    case 9:
                        {
                            l_TestOpenShort_1 = new testprogram.testitem.OpenShort((uint)20, l_Position, "Open Short_Cell - Avg");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_1);
                            break;
                        }
                    case 10:
                        {
                            l_TestOpenShort_6 = new testprogram.testitem.OpenShort((uint)21, l_Position, "Open Short_Cell - Std");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestOpenShort_6);
                            break;
                        }
                    // Indices 11 to 14 are the four NoiseTest entries, with codes 0, 1, 10 and 11.
                    case 11:
                        {
                            l_TestNoiseTest_1 = new testprogram.testitem.NoiseTest((uint)0, l_Position, "Noise Test - Min");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestNoiseTest_1);
                            break;
                        }
                    case 12:
                        {
                            l_TestNoiseTest_2 = new testprogram.testitem.NoiseTest((uint)1, l_Position, "Noise Test - Max");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestNoiseTest_2);
                            break;
                        }
                    case 13:
                        {
                            l_TestNoiseTest_3 = new testprogram.testitem.NoiseTest((uint)10, l_Position, "Noise Test_Adv - Min");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestNoiseTest_3);
                            break;
                        }
                    case 14:
                        {
                            l_TestNoiseTest_4 = new testprogram.testitem.NoiseTest((uint)11, l_Position, "Noise Test_Adv - Max");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestNoiseTest_4);
                            break;
                        }
                    // Indices 15 to 18 are the flash entries: two ProgFlash items, then two
                    // SetupConfig items, each with codes 0 and 1.
                    case 15:
                        {
                            l_TestProgFlash_1 = new testprogram.testitem.ProgFlash((uint)0, l_Position, "Program Firmware");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestProgFlash_1);
                            break;
                        }
                    case 16:
                        {
                            l_TestProgFlash_2 = new testprogram.testitem.ProgFlash((uint)1, l_Position, "Compare Firmware");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestProgFlash_2);
                            break;
                        }
                    case 17:
                        {
                            l_TestSetupConfig_1 = new testprogram.testitem.SetupConfig((uint)0, l_Position, "Program Flash (XMLS)");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestSetupConfig_1);
                            break;
                        }
                    case 18:
                        {
                            l_TestSetupConfig_2 = new testprogram.testitem.SetupConfig((uint)1, l_Position, "Compare Flash (XMLS)");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestSetupConfig_2);
                            break;
                        }
                    case 19:
                        {
                            l_TestDrawBar = new testprogram.testitem.DrawBar((uint)0, l_Position, "Draw Test");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestDrawBar);
                            break;
                        }
                    case 20:
                        {
                            l_TestSetupPIDVID_1 = new testprogram.testitem.SetupPIDVID((uint)0, l_Position, "Program PID/VID");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestSetupPIDVID_1);
                            break;
                        }
                    case 21:
                        {
                            l_TestSetupPIDVID_2= new testprogram.testitem.SetupPIDVID((uint)1, l_Position, "Compare PID/VID");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestSetupPIDVID_2);
                            break;
                        }
                    // Indices 22 to 26 are the five TouchPanel entries, with codes 0 to 4 in
                    // order.
                    case 22:
                        {
                            l_TestTouchPanel_1 = new testprogram.testitem.TouchPanel((uint)0, l_Position, "Calibration");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestTouchPanel_1);
                            break;
                        }
                    case 23:
                        {
                            l_TestTouchPanel_2 = new testprogram.testitem.TouchPanel((uint)1, l_Position, "Show Touch Data");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestTouchPanel_2);
                            break;
                        }
                    case 24:
                        {
                            l_TestTouchPanel_3 = new testprogram.testitem.TouchPanel((uint)2, l_Position, "Get X/Y Value");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestTouchPanel_3);
                            break;
                        }
                    case 25:
                        {
                            l_TestTouchPanel_4 = new testprogram.testitem.TouchPanel((uint)3, l_Position, "Show Gaussian");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestTouchPanel_4);
                            break;
                        }
                    case 26:
                        {
                            l_TestTouchPanel_5 = new testprogram.testitem.TouchPanel((uint)4, l_Position, "DX/DY Manual");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestTouchPanel_5);
                            break;
                        }
                    // Indices 27 to 29 are the three PanelShift entries, with codes 0 to 2. Index
                    // 29 is the last entry in the list.
                    case 27:
                        {
                            l_TestPanelShift_1 = new testprogram.testitem.PanelShift((uint)0, l_Position, "Measure Spots");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestPanelShift_1);
                            break;
                        }
                    case 28:
                        {
                            l_TestPanelShift_2 = new testprogram.testitem.PanelShift((uint)1, l_Position, "Measure Edge Corner");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestPanelShift_2);
                            break;
                        }
                    case 29:
                        {
                            l_TestPanelShift_3 = new testprogram.testitem.PanelShift((uint)2, l_Position, "Inverse Edge Corner");
                            m_TestProgram.addBeforeTestItem(l_Position, l_TestPanelShift_3);
                            break;
                        }
                    // Reached only if the bound list has an entry past index 29 with no matching
                    // case. The warning is shown, but execution still continues to the status
                    // update and close below.
                    default:
                        {
                            MessageBox.Show("Warning: The selected items can't be created.",
                                            "P-Tool: Error",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                            break;
                        }
                }
                // Raised after every path through the switch, including the warning, so the owner
                // sees a change request even when nothing was inserted.
                m_TestProgram.m_UpdateStatus = true;
                this.Close();
			}
		}

		/// <summary>
		/// Must be called before the user clicks Insert, or items go in at position 0.
		/// NumericUpDown rejects values outside Minimum to Maximum with
		/// ArgumentOutOfRangeException, so a negative p_Position throws here.
		/// </summary>
		public void setPosition(int p_Position)
		{
			numericUpDown_position.Value = new decimal(p_Position);
		}

		/// <summary>
		/// Double-clicking an entry acts as Insert. It does not check whether the Insert button is
		/// enabled, only whether an entry is selected.
		/// </summary>
		private void listBox1_DoubleClick(object sender, System.EventArgs e)
		{
			button_add_Click(sender, e);
		}

	}
	/// <summary>
	/// An immutable pair of strings, a test type and a combined name and description. Both are
	/// fixed in the constructor and exposed read-only.
	/// </summary>
	public class TestItemListElt
	{
		string m_TestType;
		string m_NameAndDescription;

		/// <summary>
		/// Stores both arguments as given. Null or empty strings are kept unchanged.
		/// </summary>
		public TestItemListElt(string p_TestType, string p_NameAndDescription)
		{
			m_TestType = p_TestType;
			m_NameAndDescription = p_NameAndDescription;
		}
		public string TestType
		{
			get
			{
				return m_TestType;
			}
		}
		public string NameAndDescription
		{
			get
			{
				return m_NameAndDescription;
			}
		}
	}
}
