/*
 * Keeps an ordered list of touch-device test items, runs them in order, and reports each result to
 * a console string, a rich text box and a datalog; it can also save the list as XML and capture
 * golden reference data into an ini file. Each insert overload gives the new item the shared
 * SelsatiaDevice, routes its start and stop events through this program's events, and renumbers
 * Position, the key that getTestItem and removeTestItem search by. Callers set the device and call
 * DefProgress before Execute, which uses both without null checks, and call StartLot before
 * anything that needs the datalog name.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using testprogram.datalog;
using testprogram.testitem;
using ct_device;

namespace testprogram
{
    public partial class TestProgram : IDisposable
    {
        /// <summary>
        /// Overall run state that getState reports; Execute, Pause, Reset and SaveGoldenFile
        /// overwrite it, and Execute's final value depends on whether every item that ran passed.
        /// </summary>
        private tPState m_ProgramState;
        private string m_ProgramName;
        private string m_ProgramPath;
        /// <summary>
        /// Created or renamed by StartLot; Execute skips all logging while it is null, but StopLot
        /// and getDatalogName dereference it directly.
        /// </summary>
        private Datalog m_Datalog;
        private Datalog m_Goldenlog;
        /// <summary>
        /// Text built up during a run and copied into the rich text box; Reset, Execute and
        /// SaveGoldenFile clear it before refilling it.
        /// </summary>
        private string m_Console;
        /// <summary>
        /// Execution order is list order; after updatePositions each item's Position equals its
        /// index, from 0 to Count-1.
        /// </summary>
        private LinkedList<TestItem> m_TestList;
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.RichTextBox m_richTextBox;
        /// <summary>
        /// Tested counts Execute calls, while Passed and Failed count individual items, so with
        /// several items per run Passed plus Failed can exceed Tested. All three are ushort and
        /// wrap to 0 after 65535 under default unchecked arithmetic; StartLot zeroes them.
        /// </summary>
        private ushort m_Tested;
        private ushort m_Passed;
        private ushort m_Failed;
        /// <summary>
        /// Copied into PanelShift and DrawBar items only at the moment they are inserted through
        /// their own overloads; changing it later does not reach items already in the list.
        /// </summary>
        private IntPtr m_WindowHandle;
        /// <summary>
        /// Given to each item when it is inserted, and to the items built in addUtoolItem and
        /// SaveGoldenFile; Execute calls m_HidTouch.WakeUp_Device on it before every item, so it
        /// must be set before a run.
        /// </summary>
        public SelsatiaDevice m_SelsatiaDevice;
        public bool m_UpdateStatus;
        /// <summary>
        /// Filled by getPIDVID: the PID comes from the matching item's low limit and the VID from
        /// its high limit, stored as doubles.
        /// </summary>
        public double m_DefinedPID;
        public double m_DefinedVID;
        /// <summary>
        /// Also filled by getPIDVID, from the first and second ';'-separated numbers of that item's
        /// string value.
        /// </summary>
        public double m_DefinedPID_DBG;
        public double m_DefinedBootTime;
        /// <summary>
        /// Set to true by addUtoolItem once it has replaced the list with its single item.
        /// </summary>
        public bool m_IsUtoolMode;
        
       

        /// <summary>
        /// Sets only the name, the state, the console, an empty list and the two flags; the device,
        /// datalog, progress bar and rich text box stay null until the setters, DefProgress or
        /// StartLot provide them.
        /// </summary>
        public TestProgram()
        {
            m_ProgramName = "DefaultProgramName";
            m_ProgramState = tPState.RESETED;
            m_Console = "";
            m_TestList = new LinkedList<TestItem>();
            m_UpdateStatus = false;
            m_IsUtoolMode = false;            

        }

        /// <summary>
        /// Calls Dispose on each item that is still in the list; items removed earlier through
        /// removeTestItem or clearTestList are not reached here.
        /// </summary>
        private void DisposeManagedResources()
        {
            //Dispose managed resources
            foreach (TestItem titem in m_TestList)
            {
                titem.Dispose();
            }
            IDisposable disposable = m_TestList as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }


        /// <summary>
        /// Forwards the panel and form only to items whose full runtime type name contains
        /// "drawbar", "touchpanel" or "openshort" after lower-casing. The namespace is part of that
        /// name, and a class named OpenShort_Adv matches as well. The width and height passed on
        /// come from Module1.GetSystemMetrics(0) and (1), not from p_ScreenW and p_ScreenH.
        /// </summary>
        public void PrepareEnv(Panel p_panelBar, Form p_formBar, int p_ScreenW, int p_ScreenH)
        {
            String strName = null;
            TestItem testitem = null;

            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                strName = testitem.GetType().ToString().ToLower();
                if (strName.Contains("drawbar") == true || strName.Contains("touchpanel") == true
                    || strName.Contains("openshort") == true)
                {
                    testitem.PrepareEnv(p_panelBar, p_formBar, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
                }
            }
        }

        /// <summary>
        /// Keeps both controls for Execute's own output and passes them to every item currently in
        /// the list; items inserted afterwards do not receive them from this call, so it belongs
        /// after the list is built.
        /// </summary>
        public void DefProgress(System.Windows.Forms.ProgressBar p_progressBar, System.Windows.Forms.RichTextBox p_richTextBox)
        {
            TestItem testitem = null;
            m_progressBar = p_progressBar;
            m_richTextBox = p_richTextBox;

            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                testitem.DefProgress(p_progressBar, p_richTextBox);
            }
        }

        /// <summary>
        /// Runs the list with no batch markers and stops at the first failing item.
        /// </summary>
        public void Execute(bool p_DisconnectWhenDone)
        {
            Execute(p_DisconnectWhenDone, false, false);
        }

        /// <summary>
        /// Same as the three-argument form, stopping at the first failing item.
        /// </summary>
        public void Execute(bool p_DisconnectWhenDone, bool p_RunBatchFile)
        {
            Execute(p_DisconnectWhenDone, p_RunBatchFile, false);
        }

        /// <summary>
        /// Runs the items in list order and tallies the results. With p_RunBatchFile a start marker
        /// goes to the datalog, and an end marker follows the summary. Unless p_RunBatch_NoStop is
        /// true, the loop stops after logging the first item whose state is not PASS. Example:
        /// items A, B and C with B failing and NoStop false add 1 to Passed and 1 to Failed, C
        /// never runs, and the summary is "&gt;&gt; FAIL &lt;&lt;".
        /// </summary>
        public void Execute(bool p_DisconnectWhenDone, bool p_RunBatchFile, bool p_RunBatch_NoStop)
        {
            TestItem testitem = null;

            string buffer = null;
            string result = null;
            string error = null;
            string time = null;
            // Records whether any datalog write succeeded in this run; only then is the closing
            // summary logged.
            bool opened = false;
            bool allpass = true;
            bool isFail = false;

            Module1.ConsoleShow("TestProgram::Execute()");

            m_ProgramState = tPState.RUNNING;

            // Resets every item and the program state before anything is counted or shown, so
            // results from an earlier run do not carry over.
            Reset();
            m_Tested++;
            m_Console = "";
            m_richTextBox.Text = "";
            m_richTextBox.Refresh();
            // The marker write sets opened, so the summary and end marker reach the datalog even
            // when no item has logging enabled.
            if (p_RunBatchFile == true)
            {
                if (m_Datalog != null)
                {
                    if (m_Datalog.Open())
                    {
                        opened = true;
                        m_Datalog.Write("##Batch File Start##");
                        m_Datalog.Close();
                    }
                }
            }

            // Each item is woken and executed in turn; the datalog is opened and closed around
            // each single write instead of staying open through the run.
            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                // Called before every item, so each item starts right after a wake-up call on the
                // shared device.
                m_SelsatiaDevice.m_HidTouch.WakeUp_Device();
                testitem.Execute();

                time = Module1.GetTimeNow(true, 1);

                // Any state other than PASS, such as READY or SETUP, counts as a failure here.
                if (testitem.getState() != t_TState.PASS)
                {
                    allpass = false;
                    result = "FAIL";
                    // D4 pads to at least four digits, so error code 12 becomes "0012"; a code
                    // above 9999 keeps all its digits.
                    error = testitem.Errorcode.ToString("D4");
                    buffer = testitem.ErrorMsg;
                    m_Failed++;
                    // With NoStop the failure is still counted and allpass stays false, but the
                    // loop carries on with the next item.
                    if (p_RunBatch_NoStop == false)
                    {
                        isFail = true;
                    }
                }
                else
                {
                    result = "PASS";
                    error = "0000";
                    buffer = "(null)";
                    m_Passed++;
                }

                // Result line shaped like ">>TYPE, NAME, FAIL, 0012, MESSAGE, TIME"; for a pass
                // the code is "0000" and the message field is "(null)".
                buffer = ">>" + testitem.XML_TestType + ", " + testitem.XML_TestName + ", " + result + ", " + error + ", " + buffer + ", " + time;

                // Only items with logging enabled reach the datalog, with their own log content in
                // front of the result line; a successful write here also sets opened.
                if (testitem.enLog == true)
                {
                    if (m_Datalog != null)
                    {
                        if (m_Datalog.Open())
                        {
                            opened = true;
                            m_Datalog.Write(testitem.getLogContent() + buffer);
                            m_Datalog.Close();
                        }
                    }
                }

                // Console lines are gathered independently of the datalog, but only for items that
                // have console output enabled.
                if (testitem.enConsole == true)
                {
                    m_Console += testitem.getConsole();
                    m_Console += buffer;
                    m_Console += Environment.NewLine;
                }

                // Mirrors the item's state into the program state while the loop runs; unlisted
                // states leave it unchanged, and the overall result after the loop replaces it.
                switch (testitem.getState())
                {
                    case t_TState.READY:
                        m_ProgramState = tPState.RESETED;
                        break;
                    case t_TState.PASS:
                        m_ProgramState = tPState.STOPPED;
                        break;
                    case t_TState.FAIL:
                        m_ProgramState = tPState.FAILED;
                        break;
                    case t_TState.SETUP:
                        m_ProgramState = tPState.SETUP;
                        break;
                }


                // Refresh forces an immediate repaint, so the box shows each item's line before
                // the next item starts.
                m_richTextBox.Text = m_Console;
                m_richTextBox.Refresh();

                // The break comes after logging and display, so the failing item's own line is
                // still recorded and shown.
                if (isFail == true)
                {
                    break;
                }
            }

            // allpass starts true, so an empty list reports ">> PASS <<" and ends in state
            // STOPPED.
            if (allpass == true)
            {
                buffer = ">> PASS <<";
                m_ProgramState = tPState.STOPPED;
            }
            else
            {
                buffer = ">> FAIL <<";
                m_ProgramState = tPState.FAILED;
            }
            if (p_RunBatchFile == true)
            {
                buffer = buffer + "\r\n##Batch File End##";
            }
            // Reopens the datalog only when an earlier write in this run succeeded.
            if (opened == true)
            {
                if (m_Datalog != null)
                {
                    if (m_Datalog.Open())
                    {
                        m_Datalog.Write(buffer);
                        m_Datalog.Close();
                    }
                }
            }

            // Each item line already ends with a newline, so this adds an empty line before the
            // summary.
            m_Console += Environment.NewLine + buffer + Environment.NewLine;

            m_richTextBox.Text = m_Console;
            m_richTextBox.Refresh();
        }
        /// <summary>
        /// Changes only the state that getState returns; the Execute loop does not read it.
        /// </summary>
        public void Pause()
        {
            Module1.ConsoleShow("TestProgram::Pause()");

            m_ProgramState = tPState.PAUSED;
        }



        /// <summary>
        /// Returns the program and every item to the starting state and empties the console; the
        /// counters are kept, and the rich text box keeps its text until it is next written.
        /// </summary>
        public void Reset()
        {
            TestItem testitem = null;

            Module1.ConsoleShow("TestProgram::Reset()");

            m_ProgramState = tPState.RESETED;
            m_Console = "";
            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                testitem.Reset();
            }

        }
        /// <summary>
        /// All four results start at 0, so a list with no matching item leaves them at 0. The first
        /// item whose lower-cased test name contains "customer pid/vid" supplies the PID and VID
        /// from its limits. Its string value, split on ';', supplies PID_DBG and boot time:
        /// "1234;500" gives 1234 and 500, "1234" gives 1234 and 0, and ";500" gives 0 and 500.
        /// </summary>
        public void getPIDVID()
        {
            TestItem testitem = null;
            string testName;

            string[] fields = null;
            string buffer = null;

            char[] splitchar = { ';' };

            Module1.ConsoleShow("TestProgram::getPIDVID()");

            m_DefinedPID = 0;
            m_DefinedVID = 0;
            m_DefinedPID_DBG = 0;
            m_DefinedBootTime = 0;
            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                testName = testitem.getTestName().ToLower();
                if (testName.Contains("customer pid/vid") == true)
                {

                    m_DefinedPID = testitem.getLowLimit();
                    m_DefinedVID = testitem.getHighLimit();

                    buffer = testitem.getStrValue();
                    fields = buffer.Split(splitchar);

                    if ((fields.Length > 0) && (fields[0].Length > 0))
                    {
                        // Convert.ToUInt32 throws FormatException for text that is not digits and
                        // OverflowException for negative or too-large values. In that case the PID
                        // and VID are already set, and the later fields keep their reset value of
                        // 0.
                        m_DefinedPID_DBG = Convert.ToUInt32(fields[0]);
                    }
                    else
                    {
                        m_DefinedPID_DBG = 0;
                    }

                    if ((fields.Length > 1) && (fields[1].Length > 0))
                    {
                        m_DefinedBootTime = Convert.ToUInt32(fields[1]);
                    }
                    else
                    {
                        m_DefinedBootTime = 0;
                    }
                    // Only the first matching item counts.
                    break;
                }
            }
            // a Program PID/VID item that rebooted the device (StrValue "1"): it is found under the PID/VID written
            foreach (TestItem titem in m_TestList)
            {
                // Runs after the name search, so a matching item overrides the PID and VID found
                // there; if several match, the last in list order wins, and PID_DBG and boot time
                // keep their values.
                if (titem is SetupPIDVID && titem.SubType == 0 && titem.getStrValue() == "1" && titem.getState() == t_TState.PASS)
                {
                    m_DefinedPID = titem.getLowLimit();
                    m_DefinedVID = titem.getHighLimit();
                }
            }
        }
        /// <summary>
        /// Fixes the datalog file name to ptool_testlog.txt, renaming the existing Datalog when
        /// there is one instead of replacing it, and zeroes the three counters.
        /// </summary>
        public void StartLot(string p_LotDescription)
        {
            string logName = null;

            Module1.ConsoleShow("TestProgram::StartLot()");

            logName = "ptool_testlog";
            if (m_Datalog != null)
            {
                m_Datalog.setFileName(logName + ".txt");
            }
            else
            {
                m_Datalog = new Datalog(logName + ".txt");
            }

            m_Tested = 0;
            m_Passed = 0;
            m_Failed = 0;

        }

        /// <summary>
        /// Needs StartLot first: without a datalog, the Close call throws NullReferenceException.
        /// </summary>
        public void StopLot()
        {
            Module1.ConsoleShow("TestProgram::StopLot()");
            m_Datalog.Close();
        }



        public tPState getState()
        {
            tPState temp = m_ProgramState;
            return temp;
        }

        public string getProgramName()
        {
            string temp = m_ProgramName;
            return temp;
        }

        /// <summary>
        /// Same precondition as StopLot: it reads FileName from the datalog that StartLot creates.
        /// </summary>
        public string getDatalogName()
        {
            string temp = m_Datalog.FileName;
            return temp;
        }

        public string getConsole()
        {
            string temp = m_Console;
            return temp;
        }

        /// <summary>
        /// Accepts any value, including null, and returns true in every case.
        /// </summary>
        public bool setProgramName(string p_ProgramName)
        {
            m_ProgramName = p_ProgramName;
            bool b_retStatus = true;
            return b_retStatus;
        }

        /// <summary>
        /// Renumbers from 0 in list order, so after inserting X into [A, B, C] at index 1, the
        /// items A, X, B and C read 0, 1, 2 and 3.
        /// </summary>
        public void updatePositions()
        {
            int k = 0;

            foreach (TestItem titem in m_TestList)
            {
                titem.Position = k;
                k = k + 1;
            }
        }

        /// <summary>
        /// Inserts after the item whose Position equals p_Position. First the item gets the shared
        /// device and window handle, and its start and stop events are routed to this program. A
        /// negative or too-large position appends instead: with 3 items, positions 3 and -1 both
        /// append, while 1 places the new item at index 2. Inserting the same object twice
        /// subscribes it twice, so its events are forwarded twice.
        /// </summary>
        public void addAfterTestItem(int p_Position, PanelShift p_PanelShift)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_PanelShift.m_SelsatiaDevice = m_SelsatiaDevice;
            p_PanelShift.WindowHandle = m_WindowHandle;
            p_PanelShift.EventStartRun += new EventHandler(CatchStartRun);
            p_PanelShift.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_PanelShift);
            }
            else
            {
                testitem = getTestItem(p_Position);
                // Find returns the first node equal to the item, so for an object present twice
                // the insert goes after its first occurrence.
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_PanelShift);
                }
                else
                {
                    return;
                }
            }
            // Keeps Position equal to list index, which later lookups by position rely on.
            updatePositions();
        }
        /// <summary>
        /// Same placement as the PanelShift overload, but no window handle is passed to a
        /// TouchPanel.
        /// </summary>
        public void addAfterTestItem(int p_Position, TouchPanel p_TouchPanel)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_TouchPanel.m_SelsatiaDevice = m_SelsatiaDevice;
            p_TouchPanel.EventStartRun += new EventHandler(CatchStartRun);
            p_TouchPanel.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_TouchPanel);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_TouchPanel);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a SetupPIDVID, without a window handle; getPIDVID later
        /// reads items of this class.
        /// </summary>
        public void addAfterTestItem(int p_Position, SetupPIDVID p_SetupPIDVID)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_SetupPIDVID.m_SelsatiaDevice = m_SelsatiaDevice;
            p_SetupPIDVID.EventStartRun += new EventHandler(CatchStartRun);
            p_SetupPIDVID.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_SetupPIDVID);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_SetupPIDVID);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Same placement and wiring for a ConnectDevice, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, ConnectDevice p_ConnectDevice)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_ConnectDevice.m_SelsatiaDevice = m_SelsatiaDevice;
            p_ConnectDevice.EventStartRun += new EventHandler(CatchStartRun);
            p_ConnectDevice.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_ConnectDevice);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_ConnectDevice);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring; like PanelShift, a DrawBar also receives the window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, DrawBar p_DrawBar)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_DrawBar.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DrawBar.WindowHandle = m_WindowHandle;
            p_DrawBar.EventStartRun += new EventHandler(CatchStartRun);
            p_DrawBar.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_DrawBar);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_DrawBar);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for an OpenShort, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, OpenShort p_OpenShort)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_OpenShort.m_SelsatiaDevice = m_SelsatiaDevice;
            p_OpenShort.EventStartRun += new EventHandler(CatchStartRun);
            p_OpenShort.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_OpenShort);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_OpenShort);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Same placement and wiring for a SetupConfig, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, SetupConfig p_SetupConfig)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_SetupConfig.m_SelsatiaDevice = m_SelsatiaDevice;
            p_SetupConfig.EventStartRun += new EventHandler(CatchStartRun);
            p_SetupConfig.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_SetupConfig);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_SetupConfig);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a ProgFlash, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, ProgFlash p_ProgFlash)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_ProgFlash.m_SelsatiaDevice = m_SelsatiaDevice;
            p_ProgFlash.EventStartRun += new EventHandler(CatchStartRun);
            p_ProgFlash.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_ProgFlash);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_ProgFlash);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a NoiseTest, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, NoiseTest p_NoiseTest)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_NoiseTest.m_SelsatiaDevice = m_SelsatiaDevice;
            p_NoiseTest.EventStartRun += new EventHandler(CatchStartRun);
            p_NoiseTest.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_NoiseTest);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_NoiseTest);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a DeviceInfo, without a window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, DeviceInfo p_DeviceInfo)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_DeviceInfo.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DeviceInfo.EventStartRun += new EventHandler(CatchStartRun);
            p_DeviceInfo.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_DeviceInfo);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_DeviceInfo);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Chosen by overload resolution on the argument's compile-time type, so a DrawBar or
        /// PanelShift held in a TestItem variable lands here and gets no window handle.
        /// </summary>
        public void addAfterTestItem(int p_Position, TestItem p_Testitem)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_Testitem.m_SelsatiaDevice = m_SelsatiaDevice;
            p_Testitem.EventStartRun += new EventHandler(CatchStartRun);
            p_Testitem.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_Testitem);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddAfter(node, p_Testitem);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Mirror of addAfterTestItem: inserts before the item with Position p_Position, but an
        /// out-of-range position puts the new item first, not last. With 3 items, position 0 and
        /// position 5 both make the new item index 0, while position 2 places it at index 2, ahead
        /// of the old third item.
        /// </summary>
        public void addBeforeTestItem(int p_Position, PanelShift p_PanelShift)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_PanelShift.m_SelsatiaDevice = m_SelsatiaDevice;
            p_PanelShift.WindowHandle = m_WindowHandle;
            p_PanelShift.EventStartRun += new EventHandler(CatchStartRun);
            p_PanelShift.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_PanelShift);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_PanelShift);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same front-or-before placement as the PanelShift overload, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, TouchPanel p_TouchPanel)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_TouchPanel.m_SelsatiaDevice = m_SelsatiaDevice;
            p_TouchPanel.EventStartRun += new EventHandler(CatchStartRun);
            p_TouchPanel.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_TouchPanel);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_TouchPanel);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a SetupPIDVID, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, SetupPIDVID p_SetupPIDVID)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_SetupPIDVID.m_SelsatiaDevice = m_SelsatiaDevice;
            p_SetupPIDVID.EventStartRun += new EventHandler(CatchStartRun);
            p_SetupPIDVID.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_SetupPIDVID);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_SetupPIDVID);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Same placement and wiring for a ConnectDevice, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, ConnectDevice p_ConnectDevice)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_ConnectDevice.m_SelsatiaDevice = m_SelsatiaDevice;
            p_ConnectDevice.EventStartRun += new EventHandler(CatchStartRun);
            p_ConnectDevice.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_ConnectDevice);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_ConnectDevice);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring; a DrawBar receives the window handle here as well.
        /// </summary>
        public void addBeforeTestItem(int p_Position, DrawBar p_DrawBar)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_DrawBar.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DrawBar.WindowHandle = m_WindowHandle;
            p_DrawBar.EventStartRun += new EventHandler(CatchStartRun);
            p_DrawBar.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_DrawBar);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_DrawBar);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for an OpenShort, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, OpenShort p_OpenShort)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_OpenShort.m_SelsatiaDevice = m_SelsatiaDevice;
            p_OpenShort.EventStartRun += new EventHandler(CatchStartRun);
            p_OpenShort.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_OpenShort);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_OpenShort);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Same placement and wiring for a SetupConfig, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, SetupConfig p_SetupConfig)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_SetupConfig.m_SelsatiaDevice = m_SelsatiaDevice;
            p_SetupConfig.EventStartRun += new EventHandler(CatchStartRun);
            p_SetupConfig.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_SetupConfig);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_SetupConfig);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a ProgFlash, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, ProgFlash p_ProgFlash)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_ProgFlash.m_SelsatiaDevice = m_SelsatiaDevice;
            p_ProgFlash.EventStartRun += new EventHandler(CatchStartRun);
            p_ProgFlash.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_ProgFlash);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_ProgFlash);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a NoiseTest, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, NoiseTest p_NoiseTest)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_NoiseTest.m_SelsatiaDevice = m_SelsatiaDevice;
            p_NoiseTest.EventStartRun += new EventHandler(CatchStartRun);
            p_NoiseTest.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_NoiseTest);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_NoiseTest);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }
        /// <summary>
        /// Same placement and wiring for a DeviceInfo, without a window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, DeviceInfo p_DeviceInfo)
        {
            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_DeviceInfo.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DeviceInfo.EventStartRun += new EventHandler(CatchStartRun);
            p_DeviceInfo.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_DeviceInfo);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_DeviceInfo);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Picked by compile-time type like its addAfterTestItem counterpart, so a DrawBar or
        /// PanelShift passed as TestItem gets no window handle.
        /// </summary>
        public void addBeforeTestItem(int p_Position, TestItem p_Testitem)
        {

            LinkedListNode<TestItem> node = null;
            TestItem testitem = null;
            node = null;
            p_Testitem.m_SelsatiaDevice = m_SelsatiaDevice;
            p_Testitem.EventStartRun += new EventHandler(CatchStartRun);
            p_Testitem.EventStopRun += new EventHandler(CatchStopRun);
            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_Testitem);
            }
            else
            {
                testitem = getTestItem(p_Position);
                node = m_TestList.Find(testitem);
                if (node.Value != null)
                {
                    m_TestList.AddBefore(node, p_Testitem);
                }
                else
                {
                    return;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Removes the first item whose Position matches, or nothing if none does, then renumbers
        /// so the positions stay contiguous; the removed item is not disposed and keeps its event
        /// subscriptions.
        /// </summary>
        public void removeTestItem(int p_Position)
        {
            TestItem testitem = null;
            foreach (TestItem titem in m_TestList)
            {
                testitem = titem;
                if (testitem.Position == p_Position)
                {
                    m_TestList.Remove(testitem);
                    // Leaving right after Remove is required, because continuing a foreach over a
                    // modified LinkedList throws InvalidOperationException.
                    break;
                }
            }
            updatePositions();
        }

        /// <summary>
        /// Removes the node without renumbering, so the caller has to call updatePositions
        /// afterwards to keep Position equal to index; LinkedList.Remove throws
        /// InvalidOperationException for a node that belongs to another list.
        /// </summary>
        public void removeTestItem(LinkedListNode<TestItem> p_Position)
        {
            m_TestList.Remove(p_Position);
        }

        /// <summary>
        /// Swaps the item with its predecessor, so [A, B, C] with C gives [A, C, B]; returns false
        /// when the item is not in the list or is already first.
        /// </summary>
        public bool moveUpTestItem(TestItem p_TestItem)
        {
            LinkedListNode<TestItem> node = m_TestList.Find(p_TestItem);
            if (node == null || node.Value == null)
            {
                return false;
            }

            if (node.Previous == null)
            {
                return false;
            }

            LinkedListNode<TestItem> prenode = node.Previous;

            // Remove by value drops the first equal node, which is the one Find returned, while
            // prenode stays linked and serves as the anchor for reinsertion.
            m_TestList.Remove(node.Value);
            m_TestList.AddBefore(prenode, node.Value);
            updatePositions();

            return true;

        }

        /// <summary>
        /// Swaps the item with its successor, so [A, B, C] with A gives [B, A, C]; returns false
        /// when the item is absent or already last.
        /// </summary>
        public bool moveDownTestItem(TestItem p_TestItem)
        {
            LinkedListNode<TestItem> node = m_TestList.Find(p_TestItem);
            if (node == null || node.Value == null)
            {
                return false;
            }

            if (node.Next == null)
            {
                return false;
            }
            
            LinkedListNode<TestItem> nextnode = node.Next;

            // The next node stays linked after the removal and is the anchor for reinserting the
            // item behind it.
            m_TestList.Remove(node.Value);
            m_TestList.AddAfter(nextnode, node.Value);
            updatePositions();

            return true;
        }

        /// <summary>
        /// Only empties the list; the items are not disposed, and a later Dispose of this program
        /// does not reach them.
        /// </summary>
        public void clearTestList()
        {

            if (getItemCount() > 0)
            {
                m_TestList.Clear();
            }

        }

        /// <summary>
        /// Returns a new list holding the same item objects, so reordering the copy leaves this
        /// program untouched, but changes to an item's settings are shared.
        /// </summary>
        public LinkedList<TestItem> getTestList()
        {
            LinkedList<TestItem> list = new LinkedList<TestItem>();
            foreach (TestItem titem in m_TestList)
            {
                list.AddLast(titem);
            }
            return list;
        }

        /// <summary>
        /// Keeps the caller's list object itself; its items are not given the device or event
        /// routing here, and positions are not renumbered, so updatePositions is needed if they may
        /// not match list order.
        /// </summary>
        public void setTestList(LinkedList<TestItem> p_TestList)
        {
            m_TestList = p_TestList;
        }

        /// <summary>
        /// Linear search by Position. When nothing matches, an empty list included, it returns a
        /// new TestItem built with 0 instead of null, and that object is not part of the list.
        /// </summary>
        public TestItem getTestItem(int p_Position)
        {
            TestItem testitem = null;

            if (m_TestList.Count > 0)
            {
                foreach (TestItem titem in m_TestList)
                {
                    testitem = titem;
                    if (testitem.Position == p_Position)
                    {
                        return testitem;
                    }
                }
            }
            testitem = new TestItem((uint)0);
            return testitem;
        }

        /// <summary>
        /// Replaces the list with one item chosen by Mode, with console and log output off: Mode 0
        /// gives a ProgFlash, Mode 2 a TouchPanel, Mode 3 a SetupConfig, and any other Mode, 1
        /// included, a DrawBar. The item is added directly, so it gets no event routing, no window
        /// handle and no renumbering.
        /// </summary>
        public void addUtoolItem(int Mode, int SubType, string FileName)
        {
            string sTestName = null;
            TouchPanel tPanel = null;
            int type;
            SetupConfig setupcon = null;
            ProgFlash firmware = null;
            DrawBar drawbar = null;

            Module1.ConsoleShow("TestProgram::addUtoolItem()");
            clearTestList();

            // SubType below 10 programs and 10 or above compares, while the original value picks
            // the low limit: 0 or 10 gives 0, 1 or 11 gives 1, and anything else gives 2. For
            // example, SubType 11 yields "Compare Firmware", item subtype 1, low limit 1, with
            // FileName as the string value.
            if (Mode == 0)
            {
                type = SubType;
                if (SubType < 10)
                {
                    sTestName = "Program Firmware";
                    SubType = 0;
                }
                else
                {
                    sTestName = "Compare Firmware";
                    SubType = 1;
                }
                firmware = new ProgFlash((uint)SubType, 0, sTestName, m_SelsatiaDevice);
                firmware.setEnConsole(false);
                firmware.setEnLog(false);
                if (type == 0 || type == 10)
                {
                    firmware.setLowLimit(0);
                }
                else if (type == 1 || type == 11)
                {
                    firmware.setLowLimit(1);
                }
                else
                {
                    firmware.setLowLimit(2);
                }
                firmware.setStrValue(FileName);
                m_TestList.AddLast(firmware);
            }
            else if (Mode == 2)
            {
                // The name follows SubType 0, 1, 2 or anything else, but the item is built with
                // SubType unchanged, so 7 stays 7 under the name "Show Gaussian".
                if (SubType == 0)
                {
                    sTestName = "Calibration";
                }
                else if (SubType == 1)
                {
                    sTestName = "Show Touch Data";
                }
                else if (SubType == 2)
                {
                    sTestName = "Get X/Y Value";
                }
                else
                {
                    sTestName = "Show Gaussian";
                }
                tPanel = new TouchPanel((uint)SubType, 0, sTestName, m_SelsatiaDevice);
                tPanel.setEnConsole(false);
                tPanel.setLowLimit(0);
                tPanel.setEnLog(false);
                // Only for subtype 0: FileName "1,True" raises the low limit to 1 and turns
                // logging on, and "1,False" raises it without logging. Any other text keeps low
                // limit 0, and FileName itself is not stored.
                if (SubType == 0)
                {
                    if (FileName == "1,True")
                    {
                        tPanel.setEnLog(true);
                        tPanel.setLowLimit(1);
                    }
                    else if (FileName == "1,False")
                    {
                        tPanel.setEnLog(false);
                        tPanel.setLowLimit(1);
                    }
                }
                tPanel.setStrValue("");
                m_TestList.AddLast(tPanel);
            }
            else if (Mode == 3)
            {
                // Same split and low-limit mapping as Mode 0, applied to a SetupConfig.
                type = SubType;
                if (SubType < 10)
                {
                    sTestName = "Program Flash (XML)";
                    SubType = 0;
                }
                else
                {
                    sTestName = "Compare Flash (XML)";
                    SubType = 1;
                }
                setupcon = new SetupConfig((uint)SubType, 0, sTestName, m_SelsatiaDevice);
                setupcon.setEnConsole(false);
                setupcon.setEnLog(false);
                if (type == 0 || type == 10)
                {
                    setupcon.setLowLimit(0);
                }
                else if (type == 1 || type == 11)
                {
                    setupcon.setLowLimit(1);
                }
                else
                {
                    setupcon.setLowLimit(2);
                }
                setupcon.setStrValue(FileName);
                m_TestList.AddLast(setupcon);
            }
            else
            {
                // Fixed limits of 10 and 300, with FileName kept as the string value.
                sTestName = "Draw Test";
                drawbar = new DrawBar(0, 0, sTestName, m_SelsatiaDevice);
                drawbar.setEnConsole(false);
                drawbar.setEnLog(false);
                drawbar.setHighLimit(300);
                drawbar.setLowLimit(10);
                drawbar.setStrValue(FileName);
                m_TestList.AddLast(drawbar);

            }
            m_IsUtoolMode = true;
        }

        /// <summary>
        /// Writes the list as indented XML to p_File: a TestProgram root carrying the program name,
        /// then one TestItem element per item in list order. Each element holds the type, the name
        /// and the console and log flags as "True" or "False". Items of the named classes also get
        /// their subtype, limits and string value.
        /// </summary>
        public void saveProgram(FileStream p_File)
        {
            XmlElement xmlElement;
            TestItem testitem;
            XmlDocument doc = null;
            XmlElement root = null;
            string[] typeNameParts;
            XmlTextWriter txtWriter;
            char[] splitchar = { '.' };

            testitem = null;
            xmlElement = null;
            string typeName=null;
            typeNameParts = null;
            txtWriter = null;

            Module1.ConsoleShow("TestProgram::saveProgram()");

            doc = new XmlDocument();
            // SecurityElement.Escape replaces ampersand, angle brackets, quote and apostrophe, so
            // quotes in the program name cannot break the attribute.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
              + "<TestProgram name=\"" + System.Security.SecurityElement.Escape(this.getProgramName()) + "\">"
              + "</TestProgram>");
            root = doc.DocumentElement;



            foreach (TestItem item in m_TestList)
            {
                testitem = item;

                xmlElement = doc.CreateElement("TestItem");

                root.AppendChild(xmlElement);

                // GetType().ToString() is the namespace-qualified name, so index 2 of its '.'
                // split is the class name when there are exactly two namespace parts, as in
                // "a.b.DrawBar"; a name with fewer parts throws IndexOutOfRangeException.
                typeName = testitem.GetType().ToString();
                typeNameParts = typeName.Split(splitchar);

                // These two classes save the label from getXmlTestType instead of their class
                // name; other classes, OpenShort_Adv included, keep the class name.
                if(typeNameParts[2] == "OpenShort" || typeNameParts[2] == "NoiseTest")
                {
                    typeNameParts[2] = testitem.getXmlTestType();
                }

                xmlElement = doc.CreateElement("TestType");
                xmlElement.InnerText = typeNameParts[2];
                root.LastChild.AppendChild(xmlElement);
                xmlElement = doc.CreateElement("TestName");
                xmlElement.InnerText = testitem.getTestName();
                root.LastChild.AppendChild(xmlElement);
                xmlElement = doc.CreateElement("EnableConsole");
                xmlElement.InnerText = (testitem.enConsole).ToString();
                root.LastChild.AppendChild(xmlElement);
                xmlElement = doc.CreateElement("EnableLog");
                xmlElement.InnerText = (testitem.enLog).ToString();
                root.LastChild.AppendChild(xmlElement);

                // Only these class names get the four value elements; an item of any other class
                // is saved with its type, name and flags alone.
                if (String.Compare(testitem.GetType().Name, "ConnectDevice") == 0
                    || String.Compare(testitem.GetType().Name, "DeviceInfo") == 0
                    || String.Compare(testitem.GetType().Name, "OpenShort") == 0
                    || String.Compare(testitem.GetType().Name, "OpenShort_Adv") == 0
                    || String.Compare(testitem.GetType().Name, "OpenShort_Cell") == 0
                    || String.Compare(testitem.GetType().Name, "NoiseTest") == 0
                    || String.Compare(testitem.GetType().Name, "NoiseTest_Adv") == 0
                    || String.Compare(testitem.GetType().Name, "ProgFlash") == 0
                    || String.Compare(testitem.GetType().Name, "SetupConfig") == 0
                    || String.Compare(testitem.GetType().Name, "DrawBar") == 0
                    || String.Compare(testitem.GetType().Name, "SetupPIDVID") == 0
                    || String.Compare(testitem.GetType().Name, "TouchPanel") == 0
                    || String.Compare(testitem.GetType().Name, "PanelShift") == 0)
                {
                    xmlElement = doc.CreateElement("SubType");
                    xmlElement.InnerText = testitem.SubType.ToString();
                    root.LastChild.AppendChild(xmlElement);
                    xmlElement = doc.CreateElement("LowLimit");
                    xmlElement.InnerText = testitem.LowLimit.ToString();
                    root.LastChild.AppendChild(xmlElement);
                    xmlElement = doc.CreateElement("HighLimit");
                    xmlElement.InnerText = testitem.HighLimit.ToString();
                    root.LastChild.AppendChild(xmlElement);
                    xmlElement = doc.CreateElement("StrValue");
                    xmlElement.InnerText = testitem.StrValue;
                    root.LastChild.AppendChild(xmlElement);
                }
            }

            // With a null encoding, XmlTextWriter writes UTF-8, matching the declaration loaded
            // above; Indented changes layout only.
            txtWriter = new XmlTextWriter(p_File, null);
            txtWriter.Formatting = System.Xml.Formatting.Indented;

            doc.Save(txtWriter);
        }

        #region Event Handers
        /// <summary>
        /// Initialised with an empty delegate, so raising needs no null check even when nobody
        /// subscribes.
        /// </summary>
        public event EventHandler EventStartRun = delegate { };
        protected void raise_EventStartRun(object sender, EventArgs e) { EventStartRun(sender, e); }
        public event EventHandler EventStopRun = delegate { };
        protected void raise_EventStopRun(object sender, EventArgs e) { EventStopRun(sender, e); }

        /// <summary>
        /// Re-raises an item's start event with this program as sender, so subscribers see the
        /// program, not the item.
        /// </summary>
        public void CatchStartRun(object Sender, EventArgs e)
        {
            this.raise_EventStartRun(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same forwarding for an item's stop event, again with this program as sender.
        /// </summary>
        public void CatchStopRun(object Sender, EventArgs e)
        {
            this.raise_EventStopRun(this, EventArgs.Empty);
        }
        #endregion Event Handlers
        #region Properties
        /// <summary>
        /// A new device reaches only items inserted afterwards; existing items keep the device they
        /// were given.
        /// </summary>
        public SelsatiaDevice SelsatiaDevice
        {
            get
            {
                SelsatiaDevice temp = m_SelsatiaDevice;
                return temp;
            }
            set
            {
                m_SelsatiaDevice = value;
            }
        }

        /// <summary>
        /// Unlike DefProgress, setting the bar here does not pass it on to the items.
        /// </summary>
        public System.Windows.Forms.ProgressBar progressBar
        {
            get
            {
                System.Windows.Forms.ProgressBar temp = m_progressBar;
                return temp;
            }
            set
            {
                m_progressBar = value;
            }
        }
        /// <summary>
        /// Execute writes to this box directly; setting it here does not forward it to the items as
        /// DefProgress does.
        /// </summary>
        public System.Windows.Forms.RichTextBox richTextBox
        {
            get
            {
                System.Windows.Forms.RichTextBox temp = m_richTextBox;
                return temp;
            }
            set
            {
                m_richTextBox = value;
            }
        }
        /// <summary>
        /// Execute adds one per call, and StartLot sets it back to 0.
        /// </summary>
        public ushort Tested
        {
            get
            {
                ushort temp = m_Tested;
                return temp;
            }
            set
            {
                m_Tested = value;
            }
        }
        /// <summary>
        /// Incremented once per passing item, not once per run.
        /// </summary>
        public ushort Passed
        {
            get
            {
                ushort temp = m_Passed;
                return temp;
            }
            set
            {
                m_Passed = value;
            }
        }
        /// <summary>
        /// Incremented once per non-passing item, so one run with NoStop can add several.
        /// </summary>
        public ushort Failed
        {
            get
            {
                ushort temp = m_Failed;
                return temp;
            }
            set
            {
                m_Failed = value;
            }
        }
        /// <summary>
        /// Read only when a PanelShift or DrawBar is inserted through its own overload.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                IntPtr temp = m_WindowHandle;
                return temp;
            }
            set
            {
                m_WindowHandle = value;
            }
        }
        #endregion

        /// <summary>
        /// Captures golden reference data with a new NoiseTest and OpenShort on the shared device
        /// and writes it to ptool_golden_limit.ini at the path that Module1.AppendCurrentPath
        /// builds. The device check, noise capture and open/short capture run in that order. The
        /// first step to fail disposes both helpers, sets state FAILED and returns false before the
        /// file is touched.
        /// </summary>
        public bool SaveGoldenFile()
        {
            int i;
            string buffer;
            int j;
            string temp;
            StreamWriter stream;
            OpenShort openshort;
            NoiseTest noise = null;
            openshort = null;
            bool retStatus;
            int testcount;
            string cdLine;
            StreamWriter txtWriter = null;
            string filename = null;
            stream = null;
            buffer = null;
            cdLine = null;
            temp = null;

            Module1.ConsoleShow("TestProgram::SaveGoldenFile()");


            retStatus = false;
            m_ProgramState = tPState.RUNNING;

            // Cleared, not accumulated, so the console afterwards shows only this capture; the
            // rich text box is not updated here.
            if (m_Console.Length > 0)
            {
                m_Console = "";
            }

            noise = new NoiseTest(0, 0, "", m_SelsatiaDevice);
            openshort = new OpenShort(0, 1, "", m_SelsatiaDevice);

            if (noise.CheckDevice() == false)
            {
                noise.Dispose();
                openshort.Dispose();
                m_ProgramState = tPState.FAILED;
                return false;
            }

            retStatus = noise.NoiseGolden();
            if (retStatus == false)
            {
                noise.Dispose();
                openshort.Dispose();
                m_ProgramState = tPState.FAILED;
                return false;
            }

            // Noise output comes first in the console, followed by the open/short output and
            // finally the PASS line.
            m_Console += noise.getConsole();

            retStatus = openshort.OpenShortGolden();
            if (retStatus == false)
            {
                noise.Dispose();
                openshort.Dispose();
                m_ProgramState = tPState.FAILED;
                return false;
            }

            m_Console += openshort.getConsole();

            filename = Module1.AppendCurrentPath("ptool_golden_limit.ini");
            // CreateText creates the file or truncates an existing one, and the StreamWriter that
            // follows also overwrites it.
            txtWriter = File.CreateText(filename);
            if (txtWriter != null)
            {
                txtWriter.Dispose();
            }

            // Layout: an [OPEN_SHORT] section with CS_AVG, CD_AVG, CS_STD and CD_STD, then [NOISE]
            // with CS_MIN and CS_MAX, then [RAW_AVG] and [RAW_STD], each with lines CD_0 to CD_53.
            stream = new StreamWriter(filename);
            if (stream != null)
            {
                buffer = "[OPEN_SHORT]";
                stream.WriteLine(buffer);
                // testcount 0 reads the first golden set and writes it under the AVG keys;
                // testcount 1 reads the second set under the STD keys.
                for (testcount = 0; testcount < 2; testcount++)
                {
                    if (testcount == 0)
                    {
                        buffer = "CS_AVG=";
                        cdLine = "CD_AVG=";
                    }
                    else
                    {
                        buffer = "CS_STD=";
                        cdLine = "CD_STD=";
                    }

                    // Writes 96 comma-separated values, adding a comma only while i is below 95,
                    // so the line has no trailing comma, as in "CS_AVG=v0,v1,...,v95"; the
                    // OpenShort getter must accept indices 0 to 95.
                    for (i = 0; i < 96; i++)
                    {
                        ushort value = openshort.get_CS_Golden(testcount, i);
                        temp = value.ToString("d");
                        if (i < 95)
                        {
                            temp = temp + ",";
                        }
                        buffer = buffer + temp;
                    }
                    stream.WriteLine(buffer);

                    // Writes 54 values per CD line, with index 53 written without a comma.
                    for (i = 0; i < 54; i++)
                    {
                        ushort value = openshort.get_CD_Golden(testcount, i);
                        temp = value.ToString("d");
                        if (i < 53)
                        {
                            temp = temp + ",";
                        }
                        cdLine = cdLine + temp;
                    }
                    stream.WriteLine(cdLine);
                }

                buffer = "[NOISE]";
                stream.WriteLine(buffer);

                // The noise set from the NoiseTest helper: testcount 0 under CS_MIN and 1 under
                // CS_MAX, 96 values each.
                for (testcount = 0; testcount < 2; testcount++)
                {
                    if (testcount == 0)
                    {
                        buffer = "CS_MIN=";
                    }
                    else
                    {
                        buffer = "CS_MAX=";
                    }
                    for (i = 0; i < 96; i++)
                    {
                        ushort value = noise.get_CS_Golden(testcount, i);
                        temp = value.ToString("d");
                        if (i < 95)
                        {
                            temp += ",";
                        }
                        buffer += temp;
                    }
                    stream.WriteLine(buffer);
                }

                // Raw data forms a 2 by 54 by 96 grid from OpenShort, with one section per
                // testcount, one line per j from 0 to 53 and 96 values per line, giving 108 value
                // lines in total.
                for (testcount = 0; testcount < 2; testcount++)
                {
                    if (testcount == 0)
                    {
                        buffer = "[RAW_AVG]";
                    }
                    else
                    {
                        buffer = "[RAW_STD]";
                    }
                    stream.WriteLine(buffer);
                    for (j = 0; j < 54; j++)
                    {
                        // The key carries the row index in decimal, for example "CD_7=".
                        buffer = "CD_" + j.ToString("d") + "=";

                        for (i = 0; i < 96; i++)
                        {
                            ushort value = openshort.get_Raw_Golden(testcount, i, j);
                            temp = value.ToString("d");
                            if (i < 95)
                            {
                                temp += ",";
                            }
                            buffer += temp;
                        }
                        stream.WriteLine(buffer);
                    }
                }

                // Closing flushes the buffered text to the file; the state and console are set
                // only after that.
                stream.Close();

                retStatus = true;
                m_ProgramState = tPState.STOPPED;
                m_Console += ">> PASS <<";
            }
            else
            {
                retStatus = false;
                m_ProgramState = tPState.FAILED;
                m_Console += ">> FAIL <<";
            }
            // Both helpers are disposed on the success path as well.
            openshort.Dispose();
            noise.Dispose();
            return retStatus;
        }

        /// <summary>
        /// Releases managed resources only; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Disposes the items, then tells the garbage collector that no finalizer call is needed
        /// for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
