/*
 * Provides the base for test items: it holds a test's state, limits, result, error data, console
 * text and the device it runs against, and supplies progress-bar and text-box helpers that derived
 * tests call from their Execute overrides. The constructors either copy settings from another item
 * or start from defaults, and each ends with this class's SetupDesc, which stores the subtype and
 * a generic description. DefProgress must hand in the UI controls before any progress or text
 * helper runs, and the device must be set before CheckDevice or RebootDUT. Dispose follows the
 * disposable pattern, with derived classes adding cleanup through the virtual Dispose(bool).
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualC;

namespace testprogram.testitem
{
    public class TestItem : System.IDisposable
    {

        /// <summary>
        /// Derived classes can raise these events only through raise_EventStartRun and
        /// raise_EventStopRun, which do nothing when no handler is attached.
        /// </summary>
        public event System.EventHandler EventStartRun;
        public event System.EventHandler EventStopRun;
        protected t_TState m_TestState;
        protected int m_Position;
        protected string m_Description;
        protected string m_Type;
        protected string m_TestName;
        protected string m_LogContent;
        protected bool m_enLog;
        /// <summary>
        /// Accumulates the text written by SetRichText, RebootDUT and the device checks; it is what
        /// the rich text box shows and what getConsole returns.
        /// </summary>
        protected string m_Console;
        protected bool m_enConsole;
        /// <summary>
        /// Selects the variant of a test; DeviceInfo, for example, splits its behaviour at 100.
        /// </summary>
        protected uint m_SubType;
        protected double m_LowLimit;
        protected double m_HighLimit;
        protected double m_Result;
        protected string m_StrValue;
        /// <summary>
        /// Both controls stay null until DefProgress assigns them, and SetProgress, ResetProgress,
        /// FullProgress and SetRichText dereference them.
        /// </summary>
        protected ProgressBar m_progressBar;
        protected RichTextBox m_richTextBox;
        protected uint m_TestSequence;
        protected uint m_ErrorCode;
        protected string m_ErrorMsg;
        protected string m_XML_TestType;
        protected string m_XML_TestName;
        protected string m_HashFromXML;
        protected string m_AuthenticationHash;
        protected string m_MoreInfo;
        /// <summary>
        /// Public field; the constructors that take neither a device nor another item leave it
        /// unassigned, so it must be set before CheckDevice or RebootDUT.
        /// </summary>
        public ct_device.SelsatiaDevice m_SelsatiaDevice;

        /// <summary>
        /// Copies run settings, limits, result and error data from an existing item, but starts
        /// with empty console, log, hash and extra-info text.
        /// </summary>
        public TestItem(TestItem p_TestItem)
        {
            m_TestState = p_TestItem.m_TestState;
            m_Position = p_TestItem.m_Position;
            m_TestName = p_TestItem.m_TestName;
            m_LogContent = "";
            m_enLog = p_TestItem.m_enLog;
            m_Console = "";
            m_enConsole = p_TestItem.m_enConsole;
            m_SubType = p_TestItem.m_SubType;
            m_LowLimit = p_TestItem.m_LowLimit;
            m_HighLimit = p_TestItem.m_HighLimit;
            m_Result = p_TestItem.m_Result;
            m_StrValue = p_TestItem.m_StrValue;
            m_TestSequence = p_TestItem.m_TestSequence;
            m_ErrorCode = p_TestItem.m_ErrorCode;
            m_ErrorMsg = p_TestItem.m_ErrorMsg;
            m_HashFromXML = "";
            m_AuthenticationHash = "";
            m_MoreInfo = "";
            m_SelsatiaDevice = p_TestItem.m_SelsatiaDevice;
            // Runs last, so the description, type strings and both enable flags it assigns replace
            // the m_enLog and m_enConsole values copied above.
            SetupDesc(p_TestItem.m_SubType);
        }
        /// <summary>
        /// Same copy as above except that the subtype comes from the argument; m_AuthenticationHash
        /// and m_MoreInfo are not assigned here and keep their default null.
        /// </summary>
        public TestItem(uint p_SubType, TestItem p_TestItem)
        {
            m_TestState = p_TestItem.m_TestState;
            m_Position = p_TestItem.m_Position;
            m_TestName = p_TestItem.m_TestName;
            m_LogContent = "";
            m_enLog = p_TestItem.m_enLog;
            m_Console = "";
            m_enConsole = p_TestItem.m_enConsole;
            m_LowLimit = p_TestItem.m_LowLimit;
            m_HighLimit = p_TestItem.m_HighLimit;
            m_Result = p_TestItem.m_Result;
            m_StrValue = p_TestItem.m_StrValue;
            m_TestSequence = p_TestItem.m_TestSequence;
            m_ErrorCode = p_TestItem.m_ErrorCode;
            m_ErrorMsg = p_TestItem.m_ErrorMsg;
            m_HashFromXML = "";
            m_SelsatiaDevice = p_TestItem.m_SelsatiaDevice;
            SetupDesc(p_SubType);
        }
        /// <summary>
        /// Starts a fresh idle item; limits, result and error code keep their default zero.
        /// </summary>
        public TestItem(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            m_TestState = t_TState.eIdle;
            m_Position = p_Position;
            m_TestName = p_TestName;
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            m_SelsatiaDevice = p_SelsatiaDevice;
            SetupDesc(p_SubType);
        }
        public TestItem(uint p_SubType, int p_Position, string p_TestName)
        {
            m_TestState = t_TState.eIdle;
            m_Position = p_Position;
            m_TestName = p_TestName;
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }
        /// <summary>
        /// Without a name the item is called "Default", and the one-argument form below also places
        /// it at position 0.
        /// </summary>
        public TestItem(uint p_SubType, int p_Position)
        {
            m_TestState = t_TState.eIdle;
            m_Position = p_Position;
            m_TestName = "Default";
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }
        public TestItem(uint p_SubType)
        {
            m_TestState = t_TState.eIdle;
            m_Position = 0;
            m_TestName = "Default";
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }
        // /** required for object lifetime management **/
        private void CleanUpResources()
        {
        }
        /// <summary>
        /// Not virtual: the constructors here always run this version, and DeviceInfo's SetupDesc
        /// hides it rather than overriding it, so a derived class must call its own version after
        /// base construction.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {
            m_Description = "TestItem is a basic test. It is intended to run basic operation.";
            m_XML_TestType = "TestItem";
            m_XML_TestName = "New Item";
            m_Type = "TestItem\t: New Item";
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;

        }

        /// <summary>
        /// Clears only the outputs of a run; subtype, limits, names, device and UI controls remain,
        /// so the same item can be executed again.
        /// </summary>
        public virtual void Reset()
        {
            m_LogContent = "";
            m_Console = "";
            m_TestState = t_TState.eIdle;
            m_Result = 0;
            m_ErrorCode = 0;
            m_ErrorMsg = "";
        }
        public virtual void Execute()
        {
        }
        protected void raise_EventStartRun(object sender, EventArgs e)
        {
            EventStartRun?.Invoke(sender, e);
        }
        protected void raise_EventStopRun(object sender, EventArgs e)
        {
            EventStopRun?.Invoke(sender, e);
        }
        // Reboots the DUT as the "Reset Device" item does.
        protected bool RebootDUT()
        {
            // Runs a ConnectDevice of subtype 2 on the same position and device, drawing into this
            // item's progress bar and text box.
            ConnectDevice reset = new ConnectDevice(2, m_Position, "Reset Device", m_SelsatiaDevice);
            reset.DefProgress(m_progressBar, m_richTextBox);
            reset.Execute();
            // The reset's console text is appended so this test's console also shows it.
            m_Console = m_Console + reset.getConsole();
            // Success means the reset item ended in state t_TState.PASS.
            return reset.getState() == t_TState.PASS;
        }
        /// <summary>
        /// Requires both HID interfaces to be attached but, unlike the parameterless overload,
        /// ignores DeviceBootReady; with p_isSilent true a failure leaves the console and state
        /// untouched.
        /// </summary>
        public bool CheckDevice(bool p_isSilent)
        {
            bool CheckDevice;
            if ((m_SelsatiaDevice.m_HidCustom.isDeviceAttached()) && (m_SelsatiaDevice.m_HidTouch.isDeviceAttached()))
            {
                CheckDevice = true;
            }
            else
            {
                if (p_isSilent)
                {
                    CheckDevice = false;
                }
                else
                {
                    m_Console = m_Console + "No SelsaTia device connected" + Environment.NewLine;
                    m_TestState = t_TState.eError;
                    CheckDevice = false;
                }
            }
            return CheckDevice;
        }
        public bool CheckDevice()
        {
            bool CheckDevice;
            // All three conditions must hold; any failure appends a message and sets eError, which
            // DeviceInfo.Execute relies on.
            if ((m_SelsatiaDevice.m_HidCustom.isDeviceAttached()) && (m_SelsatiaDevice.m_HidTouch.isDeviceAttached()) && (m_SelsatiaDevice.DeviceBootReady == true))
            {
                CheckDevice = true;
            }
            else
            {
                m_Console = m_Console + "No SelsaTia device connected" + Environment.NewLine;
                m_TestState = t_TState.eError;
                CheckDevice = false;
            }
            return CheckDevice;
        }
        public virtual void PrepareEnv(Panel p_panelBar, Form p_formBar, int p_ScreenW, int p_ScreenH)
        {

        }
        /// <summary>
        /// Must run before Execute or any progress or text helper; RebootDUT passes the same
        /// controls on to the ConnectDevice it creates.
        /// </summary>
        public virtual void DefProgress(ProgressBar p_progressBar, RichTextBox p_richTextBox)
        {
            m_progressBar = p_progressBar;
            m_richTextBox = p_richTextBox;
        }
        /// <summary>
        /// Performs count steps, waiting waittime after each one when it is positive, then
        /// processes pending UI events once; e.g. SetProgress(3, 0) advances three steps with no
        /// pause.
        /// </summary>
        public virtual void SetProgress(int count, int waittime)
        {
            for (int i = 0; i < count; i++)
            {
                m_progressBar.PerformStep();
                m_progressBar.Refresh();
                if (waittime > 0)
                {
                    Module1.Sleep(Convert.ToUInt32(waittime));
                }

            }
            Application.DoEvents();
        }
        public virtual void ResetProgress(int step, int max)
        {
            // Value is set last so the bar restarts at 0 under the new step size and maximum.
            m_progressBar.Step = step;
            m_progressBar.Maximum = max;
            m_progressBar.Value = 0;
        }
        public virtual void FullProgress()
        {
            // Lets a test finish the bar on any exit path, however many steps actually ran.
            m_progressBar.Value = m_progressBar.Maximum;
        }
        /// <summary>
        /// The console text grows with every call and is cleared by Reset, not here.
        /// </summary>
        public virtual void SetRichText(string value, bool newline)
        {
            //increment the string for output
            m_Console = m_Console + value;

            //cappend a new line symbol to the string if requested
            if (newline == true)
            {
                m_Console = m_Console + Environment.NewLine;
            }

            //update the user interface, and process any user events
            m_richTextBox.Text = m_Console;
            // Refresh repaints at once and DoEvents lets the message loop run, keeping the window
            // responsive while a test blocks the UI thread.
            m_richTextBox.Refresh();
            Application.DoEvents();
        }
        // Methods
        public void setTestName(string p_TestName)
        {
            // Concatenating onto an empty string stores "" instead of null when the argument is
            // null.
            m_TestName = "";
            m_TestName = m_TestName + p_TestName;
        }
        public t_TState getState()
        {
            t_TState getState;
            getState = m_TestState;
            return getState;
        }
        public string getTestType()
        {
            string getTestType;
            getTestType = m_Type;
            return getTestType;
        }
        public string getTestName()
        {
            string getTestName;
            getTestName = m_TestName;
            return getTestName;
        }
        public string getLogContent()
        {
            string getLogContent;
            getLogContent = m_LogContent;
            return getLogContent;
        }
        public string getConsole()
        {
            string getConsole;
            getConsole = m_Console;
            return getConsole;
        }
        public unsafe string cppStr2NetStr(sbyte* s)
        {
            string cppStr2NetStr;
            // new string(sbyte*) reads bytes up to the first zero byte and decodes them with the
            // platform default encoding, so s must point to a zero-terminated buffer.
            cppStr2NetStr = new string(s);
            return cppStr2NetStr;
        }
        public string getXmlTestType()
        {
            string getXmlTestType;
            getXmlTestType = m_XML_TestType;
            return getXmlTestType;
        }
        public string getXmlTestName()
        {
            string getXmlTestName;
            getXmlTestName = m_XML_TestName;
            return getXmlTestName;
        }
        public bool getEnConsole()
        {
            bool getEnConsole;
            getEnConsole = m_enConsole;
            return getEnConsole;
        }
        public bool getEnLog()
        {
            bool getEnLog;
            getEnLog = m_enLog;
            return getEnLog;
        }
        public double getLowLimit()
        {
            double getLowLimit;
            getLowLimit = m_LowLimit;
            return getLowLimit;
        }
        public double getHighLimit()
        {
            double getHighLimit;
            getHighLimit = m_HighLimit;
            return getHighLimit;
        }
        public string getStrValue()
        {
            string getStrValue;
            getStrValue = m_StrValue;
            return getStrValue;
        }
        public void setEnConsole(bool value)
        {
            m_enConsole = value;
        }
        public void setEnLog(bool value)
        {
            m_enLog = value;
        }
        public void setLowLimit(double value)
        {
            m_LowLimit = value;
        }
        public void setHighLimit(double value)
        {
            m_HighLimit = value;
        }
        public void setStrValue(string value)
        {
            m_StrValue = value;
        }
        public void setTestType(string value)
        {
            m_Type = value;
        }
        public void setSubType(int value)
        {
            // Under default unchecked arithmetic a negative value wraps, e.g. -1 becomes
            // 4294967295, which DeviceInfo treats as a subtype of 100 or more.
            m_SubType = (uint)value;
        }
        #region "TestItem propery codes"
        // properties
        public int Position
        {
            get
            {
                int Position;
                Position = m_Position;
                return Position;
            }
            set
            {
                m_Position = value;
            }
        }
        /// <summary>
        /// Description and Type are read-only views of texts set by SetupDesc; from outside the
        /// class hierarchy, Type can be changed only through setTestType.
        /// </summary>
        public string Description
        {
            get
            {
                string Description;
                Description = m_Description;
                return Description;
            }

        }
        public string Type
        {
            get
            {
                string Type;
                Type = m_Type;
                return Type;
            }
        }
        public string sState
        {
            get
            {
                string sState;
                // Any state value not listed here reports "Unkown".
                switch (m_TestState)
                {
                    case t_TState.eIdle:
                        sState = "Idle";
                        break;
                    case t_TState.eTestPass:
                        sState = "Pass";
                        break;
                    case t_TState.eTestFail:
                        sState = "Fail";
                        break;
                    case t_TState.eError:
                        sState = "Error";
                        break;
                    default:
                        sState = "Unkown";
                        break;
                }
                return sState;
            }
        }
        public t_TState State
        {
            get
            {
                t_TState State;
                State = m_TestState;
                return State;
            }
            set
            {
                m_TestState = value;
            }
        }
        public bool enLog
        {
            get
            {
                bool enLog;
                enLog = m_enLog;
                return enLog;
            }
            set
            {
                m_enLog = value;
            }
        }
        public bool enConsole
        {
            get
            {
                bool enConsole;
                enConsole = m_enConsole;
                return enConsole;
            }
            set
            {
                m_enConsole = value;
            }
        }
        public uint SubType
        {
            get
            {
                uint SubType;
                SubType = m_SubType;
                return SubType;
            }
            set
            {
                m_SubType = value;
            }
        }
        public double LowLimit
        {
            get
            {
                double LowLimit;
                LowLimit = m_LowLimit;
                return LowLimit;
            }
            set
            {
                m_LowLimit = value;
            }
        }
        public double HighLimit
        {
            get
            {
                double HighLimit;
                HighLimit = m_HighLimit;
                return HighLimit;
            }
            set
            {
                m_HighLimit = value;
            }
        }
        public string StrValue
        {
            get
            {
                string StrValue;
                StrValue = m_StrValue;
                return StrValue;
            }
            set
            {
                m_StrValue = value;
            }
        }
        /// <summary>
        /// Read-only from outside; DeviceInfo.Execute zeroes it after deciding pass or fail.
        /// </summary>
        public double Result
        {
            get
            {
                double Result;
                Result = m_Result;
                return Result;
            }
        }
        public uint TestSequence
        {
            get
            {
                uint TestSequence;
                TestSequence = m_TestSequence;
                return TestSequence;
            }
            set
            {
                m_TestSequence = value;
            }
        }
        public uint Errorcode
        {
            get
            {
                uint Errorcode;
                Errorcode = m_ErrorCode;
                return Errorcode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }
        public string ErrorMsg
        {
            get
            {
                string ErrorMsg;
                ErrorMsg = m_ErrorMsg;
                return ErrorMsg;
            }
            set
            {
                m_ErrorMsg = value;
            }
        }
        public string XML_TestType
        {
            get
            {
                string XML_TestType;
                XML_TestType = m_XML_TestType;
                return XML_TestType;
            }
            set
            {
                m_XML_TestType = value;
            }
        }
        public string XML_TestName
        {
            get
            {
                string XML_TestName;
                XML_TestName = m_XML_TestName;
                return XML_TestName;
            }
            set
            {
                m_XML_TestName = value;
            }
        }
#endregion "TestItem property codes"

        // Note that this method is protected.
        protected virtual void Dispose(bool safeToAlsoCleanManagedResources)
        {
            // DeviceInfo overrides this and calls back into it through base.Dispose, so when a
            // DeviceInfo is disposed its own cleanup runs before this one.
            if (safeToAlsoCleanManagedResources)
            {
                CleanUpResources();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector that no finalizer call is needed once cleanup has run.
            GC.SuppressFinalize(this);
        }
	}
}
