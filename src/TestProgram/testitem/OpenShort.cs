/*
 * Open/short test of the panel's channels and cells. ReadFrames turns the image readout on and
 * adds up, per cell, the sum and the sum of squares over a number of frames. getStat turns those
 * sums into an average or a standard deviation, either for one cell or for a whole CS column or CD
 * row. Execute compares the values with fixed limits (SubType below 10), with golden per-channel
 * values (10 to 19) or with golden per-cell values (20 and up), logging each failure and
 * optionally showing a full-screen matrix. OpenShortGolden computes golden values from
 * GOLDEN_SAMPLES frames, and LoadGolden reads them back from the golden file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BriteFen;
using VelvoTec;

namespace testprogram.testitem
{
    public partial class OpenShort : TestItem
    {
        // ADC frames: CS channels (frame width) x CD channels (frame height), index cd * width + cs
        private const int MAX_CS = 96;
        private const int MAX_CD = 54;
        private const int GOLDEN_SAMPLES = 32;

        // [0: Avg, 1: Std, channel]
        private ushort[,] m_CS_Golden;
        private ushort[,] m_CD_Golden;
        /// <summary>
        /// m_Raw_Golden is indexed [type, cs, cd], unlike the frame and sum buffers, which use cd *
        /// width + cs.
        /// </summary>
        private ushort[,,] m_Raw_Golden;
        // sums and squares of every cell over the frames read
        private double[] m_CellSum;
        private double[] m_CellSq;
        /// <summary>
        /// m_Samples is the number of frames the sums came from, and every cell statistic divides
        /// by it.
        /// </summary>
        private int m_Samples;
        private int m_Width;
        private int m_Height;

        private FullScreen m_FullScreen;
        private Form m_Owner;
        private int m_ScreenW;
        private int m_ScreenH;

        /// <summary>
        /// Each constructor runs SetupDesc inside try/finally and disposes the base object if
        /// SetupDesc throws.
        /// </summary>
        public OpenShort(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public OpenShort(uint p_SubType, int p_Position, string p_TestName) :
            base(p_SubType, p_Position, p_TestName)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public OpenShort(uint p_SubType) :
            base(p_SubType)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("OpenShort::SetupDesc()");
            // SubType 20 and up selects Cell, 10 to 19 Advanced and below 10 plain, and the last
            // digit chooses Avg (0) or Std: 21 gives OpenShort_Cell / Open Short - Std.
            if (p_SubType >= 20)
            {
                m_XML_TestType = "OpenShort_Cell";
                m_Description = "Open Short Cell is intended to check each cell of the panel against the golden file (Low/High Limit below/above the golden value).";
            }
            else if (p_SubType >= 10)
            {
                m_XML_TestType = "OpenShort_Adv";
                m_Description = "Open Short Advanced is intended to check each CS/CD channel of the panel against the golden file (CS/CD Limit around the golden value).";
            }
            else
            {
                m_XML_TestType = "OpenShort";
                m_Description = "Open Short is intended to check each CS/CD channel of the panel between Low Limit and High Limit.";
            }
            if ((p_SubType % 10) == 0)
            {
                m_XML_TestName = "Open Short - Avg";
            }
            else
            {
                m_XML_TestName = "Open Short - Std";
            }
            m_Type = m_XML_TestType + "\t: " + m_XML_TestName;
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        public override void Execute()
        {
            int l_Samples, l_Mode, l_Show, l_Type;
            int l_Fails = 0;
            int cs, cd;
            ushort l_Value;
            double l_Low, l_High;
            string[] l_Values;
            char[] l_Separator = new char[] { ';' };
            bool[] l_FailCell;

            Module1.ConsoleShow("OpenShort::Execute()");

            // StrValue: Sample Size ; Channel Mode (0:IC, 1:TP) ; Show Result Matrix
            l_Values = m_StrValue.Split(l_Separator);
            // For example, "8;1;1" reads 8 frames, names channels as TP lines and shows the
            // matrix; missing fields count as 0.
            l_Samples = (l_Values.Length > 0) ? Module1.SafeParseInt(l_Values[0], 0) : 0;
            l_Mode = (l_Values.Length > 1) ? Module1.SafeParseInt(l_Values[1], 0) : 0;
            l_Show = (l_Values.Length > 2) ? Module1.SafeParseInt(l_Values[2], 0) : 0;
            // The sample size is clamped to 1..32, so 0 or a missing value still reads one frame
            // and getStat has at least one frame to divide by.
            if (l_Samples < 1) l_Samples = 1;
            else if (l_Samples > 32) l_Samples = 32;
            // 0: Avg, 1: Std
            l_Type = (int)(m_SubType % 10);

            // The progress steps are one at the start, one per frame in ReadFrames and one after
            // the checks.
            ResetProgress(1, l_Samples + 2);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 0);
            raise_EventStartRun(this, EventArgs.Empty);

            if (CheckDevice() == false)
            {
                m_ErrorCode = (uint)eError.enERROR_DEVICE_OPEN;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                raise_EventStopRun(this, EventArgs.Empty);
                return;
            }

            SetRichText(m_XML_TestType + " / " + m_XML_TestName + " : Sample Size " + l_Samples + ", Channel Mode " + ((l_Mode > 0) ? "TP" : "IC"), true);

            // Golden values are required from SubType 10 up; the Cell variant takes its per-cell
            // values from the same LoadGolden call.
            if ((m_SubType >= 10) && (LoadGolden(l_Type) == false))
            {
                m_Console = m_Console + "No golden file: " + Module1.AppendCurrentPath("ptool_golden_limit.ini") + Environment.NewLine;
                m_ErrorCode = getErrorCode();
                m_ErrorMsg = "Golden File Not Found";
                m_TestState = t_TState.FAIL;
                FullProgress();
                raise_EventStopRun(this, EventArgs.Empty);
                return;
            }

            if (!ReadFrames(l_Samples, true))
            {
                m_Console = m_Console + "No frame received from the device." + Environment.NewLine;
                m_ErrorCode = getErrorCode();
                m_ErrorMsg = "Read Image Error";
                m_TestState = t_TState.FAIL;
                FullProgress();
                raise_EventStopRun(this, EventArgs.Empty);
                return;
            }
            // One flag per cell, used only to colour the result matrix.
            l_FailCell = new bool[m_Width * m_Height];

            if (m_SubType < 20)
            {
                // CS channels
                for (cs = 0; cs < m_Width; cs++)
                {
                    l_Value = getLineValue(l_Type, true, cs);
                    l_Low = m_LowLimit;
                    l_High = m_HighLimit;
                    if (m_SubType >= 10)
                    {
                        // The Advanced CS window is golden ± HighLimit, e.g. golden 1200 and
                        // HighLimit 100 accept 1100 to 1300. The CD loop below uses LowLimit for
                        // its window instead.
                        l_Low = m_CS_Golden[l_Type, cs] - m_HighLimit;
                        l_High = m_CS_Golden[l_Type, cs] + m_HighLimit;
                    }
                    if ((l_Value < l_Low) || (l_Value > l_High))
                    {
                        l_Fails++;
                        // A failed CS channel marks its whole column of cells, and a failed CD
                        // channel below marks its whole row.
                        for (cd = 0; cd < m_Height; cd++)
                            l_FailCell[cd * m_Width + cs] = true;
                        addFailLine(getChannelName(l_Mode, true, cs), l_Value, l_Low, l_High);
                    }
                }
                // CD channels
                for (cd = 0; cd < m_Height; cd++)
                {
                    l_Value = getLineValue(l_Type, false, cd);
                    l_Low = m_LowLimit;
                    l_High = m_HighLimit;
                    if (m_SubType >= 10)
                    {
                        l_Low = m_CD_Golden[l_Type, cd] - m_LowLimit;
                        l_High = m_CD_Golden[l_Type, cd] + m_LowLimit;
                    }
                    if ((l_Value < l_Low) || (l_Value > l_High))
                    {
                        l_Fails++;
                        for (cs = 0; cs < m_Width; cs++)
                            l_FailCell[cd * m_Width + cs] = true;
                        addFailLine(getChannelName(l_Mode, false, cd), l_Value, l_Low, l_High);
                    }
                }
                addResultLine((m_Width + m_Height) + " channels", l_Fails);
            }
            else
            {
                // cells
                for (cd = 0; cd < m_Height; cd++)
                {
                    for (cs = 0; cs < m_Width; cs++)
                    {
                        l_Value = getCellValue(l_Type, cs, cd);
                        // The cell window runs from golden - LowLimit to golden + HighLimit, so
                        // the two limits act as margins below and above the golden value.
                        l_Low = m_Raw_Golden[l_Type, cs, cd] - m_LowLimit;
                        l_High = m_Raw_Golden[l_Type, cs, cd] + m_HighLimit;
                        if ((l_Value < l_Low) || (l_Value > l_High))
                        {
                            l_Fails++;
                            l_FailCell[cd * m_Width + cs] = true;
                            addFailLine(getCellName(l_Mode, cs, cd), l_Value, l_Low, l_High);
                        }
                    }
                }
                addResultLine((m_Width * m_Height) + " cells", l_Fails);
            }
            SetProgress(1, 0);

            if (l_Show > 0)
            {
                // The matrix is shown before the state is set and holds Execute until Esc, window
                // close or 10 seconds.
                ShowResultMatrix(l_Type, l_Mode, l_FailCell);
            }

            // m_Result holds the failure count, with 0 meaning pass.
            m_Result = l_Fails;
            if (l_Fails == 0)
            {
                m_TestState = t_TState.PASS;
            }
            else
            {
                m_ErrorCode = getErrorCode();
                m_ErrorMsg = "Open/Short Out Of Limit";
                m_TestState = t_TState.FAIL;
            }
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        // Prepare Environment: the result matrix is shown full screen, owned by the main window
        public override void PrepareEnv(Panel p_panelBar, Form p_formBar, int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("OpenShort::PrepareEnv()");
            // ShowResultMatrix sizes and owns its window from the values stored here, so this must
            // run before an Execute that shows the matrix.
            m_Owner = p_formBar;
            m_ScreenW = p_ScreenW;
            m_ScreenH = p_ScreenH;
        }

        // Golden values: average and standard deviation of every channel and cell over GOLDEN_SAMPLES frames
        public bool OpenShortGolden()
        {
            int l_Type, i, j;
            Module1.ConsoleShow("OpenShort::OpenShortGolden()");

            // Unlike Execute, this reads GOLDEN_SAMPLES frames and fills both the Avg and the Std
            // rows, so either type can be checked later.
            if (!ReadFrames(GOLDEN_SAMPLES, false))
                return false;
            m_CS_Golden = new ushort[2, MAX_CS];
            m_CD_Golden = new ushort[2, MAX_CD];
            m_Raw_Golden = new ushort[2, MAX_CS, MAX_CD];
            for (l_Type = 0; l_Type < 2; l_Type++)
            {
                for (i = 0; i < m_Width; i++)
                    m_CS_Golden[l_Type, i] = getLineValue(l_Type, true, i);
                for (j = 0; j < m_Height; j++)
                    m_CD_Golden[l_Type, j] = getLineValue(l_Type, false, j);
                for (j = 0; j < m_Height; j++)
                    for (i = 0; i < m_Width; i++)
                        m_Raw_Golden[l_Type, i, j] = getCellValue(l_Type, i, j);
            }
            m_Console = m_Console + "Open Short golden : " + GOLDEN_SAMPLES + " frames of CS " + m_Width + " x CD " + m_Height + Environment.NewLine;
            return true;
        }
        /// <summary>
        /// These getters read arrays that stay null until OpenShortGolden or LoadGolden allocates
        /// them.
        /// </summary>
        public ushort get_CS_Golden(int p_Type, int p_Index) { return m_CS_Golden[p_Type, p_Index]; }
        public ushort get_CD_Golden(int p_Type, int p_Index) { return m_CD_Golden[p_Type, p_Index]; }
        public ushort get_Raw_Golden(int p_Type, int p_CS, int p_CD) { return m_Raw_Golden[p_Type, p_CS, p_CD]; }

        // A value list of ptool_golden_limit.ini (as TestProgram.SaveGoldenFile writes it); null when absent
        internal static unsafe string[] getGoldenValues(string p_Section, string p_Key)
        {
            uint l_Len;
            string l_Value;
            string l_File = Module1.AppendCurrentPath("ptool_golden_limit.ini");
            // The buffer holds 4096 chars of 2 bytes each and is freed once the returned length
            // has been copied into a string.
            char* l_Buffer = (char*)Module1.@new(4096 * 2);
            // fixed pins the strings so their addresses can be passed as char pointers for the
            // length of the call.
            fixed (char* l_Section = p_Section, l_Key = p_Key, l_Default = "", l_FileName = l_File)
            {
                l_Len = Module1.MyGetPrivateProfileString(l_Section, l_Key, l_Default, l_Buffer, 4096, l_FileName);
            }
            l_Value = new string(l_Buffer, 0, (int)l_Len);
            Module1.delete(l_Buffer);
            // A zero length, which the empty default gives, is reported as null. Otherwise the
            // value is split at commas, e.g. "10,12,9" gives three entries.
            if (l_Len == 0)
            {
                return null;
            }
            return l_Value.Split(new char[] { ',' });
        }

        // Reads the golden values of p_Type (0: AVG, 1: STD) back from the golden file
        private bool LoadGolden(int p_Type)
        {
            string[] l_CS, l_CD, l_Raw;
            string l_Name = (p_Type == 0) ? "AVG" : "STD";
            int i, j;
            Module1.ConsoleShow("OpenShort::LoadGolden()");

            // All three arrays are reallocated, so only the p_Type row ends up filled and the
            // other row reads zero until it is loaded again.
            m_CS_Golden = new ushort[2, MAX_CS];
            m_CD_Golden = new ushort[2, MAX_CD];
            m_Raw_Golden = new ushort[2, MAX_CS, MAX_CD];
            l_CS = getGoldenValues("OPEN_SHORT", "CS_" + l_Name);
            l_CD = getGoldenValues("OPEN_SHORT", "CD_" + l_Name);
            if ((l_CS == null) || (l_CD == null))
            {
                return false;
            }
            for (i = 0; (i < MAX_CS) && (i < l_CS.Length); i++)
                m_CS_Golden[p_Type, i] = (ushort)Module1.SafeParseInt(l_CS[i], 0);
            for (j = 0; (j < MAX_CD) && (j < l_CD.Length); j++)
                m_CD_Golden[p_Type, j] = (ushort)Module1.SafeParseInt(l_CD[j], 0);
            // All MAX_CD rows must exist, keys CD_0 to CD_53 in section RAW_AVG or RAW_STD,
            // whatever the panel's frame height; one missing row makes the whole load fail.
            for (j = 0; j < MAX_CD; j++)
            {
                l_Raw = getGoldenValues("RAW_" + l_Name, "CD_" + j.ToString("d"));
                if (l_Raw == null)
                {
                    return false;
                }
                for (i = 0; (i < MAX_CS) && (i < l_Raw.Length); i++)
                    m_Raw_Golden[p_Type, i, j] = (ushort)Module1.SafeParseInt(l_Raw[i], 0);
            }
            return true;
        }

        // Reads p_Samples frames with the image readout on, summing every cell; false when a frame did not come
        private bool ReadFrames(int p_Samples, bool p_Progress)
        {
            ushort[] l_Image = new ushort[MAX_CS * MAX_CD];
            int n, i;
            bool l_Came = true;
            Module1.ConsoleShow("OpenShort::ReadFrames()");

            m_Width = m_SelsatiaDevice.FrameWidth;
            m_Height = m_SelsatiaDevice.FrameHeight;
            m_Samples = p_Samples;
            // The sums restart on every read. With up to 32 frames of 16-bit values, the sum of
            // squares stays near 1.4e11, well within the exact range of a double.
            m_CellSum = new double[MAX_CS * MAX_CD];
            m_CellSq = new double[MAX_CS * MAX_CD];

            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 1);
            for (n = 0; n < p_Samples; n++)
            {
                // ControllerGetImg is called before the && so the remaining frames are still read
                // after a failure, and the result is false if any frame failed.
                l_Came = m_SelsatiaDevice.ControllerGetImg(l_Image) && l_Came;
                // Only the first width * height entries are used; the buffer is sized for the
                // largest frame.
                for (i = 0; i < m_Width * m_Height; i++)
                {
                    m_CellSum[i] += l_Image[i];
                    m_CellSq[i] += (double)l_Image[i] * l_Image[i];
                }
                if (p_Progress)
                {
                    SetProgress(1, 0);
                }
            }
            // The readout is switched off even when frames were missed; only the return value
            // reports the miss.
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 0);
            return l_Came;
        }

        // Average (p_Type 0) or standard deviation (1) of count samples
        private static ushort getStat(int p_Type, double p_Sum, double p_Sq, int p_Count)
        {
            double l_Avg = p_Sum / p_Count;
            double l_Val = l_Avg;
            if (p_Type == 1)
            {
                // Std is sqrt(mean of squares - mean squared). Frames of 100 and 104 give sum 204
                // and squares 20816, so the mean is 102 and 10408 - 10404 = 4, a Std of 2.
                // Rounding can make the difference slightly negative, hence the clamp to 0.
                l_Val = p_Sq / p_Count - l_Avg * l_Avg;
                l_Val = (l_Val > 0) ? Math.Sqrt(l_Val) : 0;
            }
            // The result is rounded and capped at 65535 to fit a ushort.
            return (ushort)Math.Round(Math.Min(l_Val, 65535.0));
        }

        // A CS channel (all its CD cells) or a CD channel (all its CS cells) over the frames read
        private ushort getLineValue(int p_Type, bool p_CS, int p_Index)
        {
            double l_Sum = 0, l_Sq = 0;
            int i;
            if (p_CS)
            {
                for (i = 0; i < m_Height; i++)
                {
                    l_Sum += m_CellSum[i * m_Width + p_Index];
                    l_Sq += m_CellSq[i * m_Width + p_Index];
                }
                // A CS channel pools all its cells over all frames, so the count is height *
                // samples and its Std includes the spread between cells as well as over time.
                return getStat(p_Type, l_Sum, l_Sq, m_Height * m_Samples);
            }
            for (i = 0; i < m_Width; i++)
            {
                l_Sum += m_CellSum[p_Index * m_Width + i];
                l_Sq += m_CellSq[p_Index * m_Width + i];
            }
            return getStat(p_Type, l_Sum, l_Sq, m_Width * m_Samples);
        }

        private ushort getCellValue(int p_Type, int p_CS, int p_CD)
        {
            // A single cell's statistic over the m_Samples frames read.
            return getStat(p_Type, m_CellSum[p_CD * m_Width + p_CS], m_CellSq[p_CD * m_Width + p_CS], m_Samples);
        }

        // IC mode names the controller's CS/CD channels; TP mode the panel's lines (X = CD, Y = CS)
        internal static string getChannelName(int p_Mode, bool p_CS, int p_Index)
        {
            if (p_Mode > 0)
            {
                // For index 5, TP mode gives Y05 for a CS and X05 for a CD channel, while IC mode
                // gives CS05 or CD05; NoiseTest uses the same names.
                return (p_CS ? "Y" : "X") + p_Index.ToString("D2");
            }
            return (p_CS ? "CS" : "CD") + p_Index.ToString("D2");
        }

        private static string getCellName(int p_Mode, int p_CS, int p_CD)
        {
            if (p_Mode > 0)
            {
                // TP cell names put the X (CD) line first, e.g. X03/Y05, while IC gives CS05/CD03
                // for the same cell.
                return getChannelName(p_Mode, false, p_CD) + "/" + getChannelName(p_Mode, true, p_CS);
            }
            return getChannelName(p_Mode, true, p_CS) + "/" + getChannelName(p_Mode, false, p_CD);
        }

        private uint getErrorCode()
        {
            // as PTool_Params numbers the items: 3000, 3001, 3100, 3101, 3200, 3201
            return 3000 + (m_SubType / 10) * 100 + (m_SubType % 10);
        }

        private void addFailLine(string p_Name, ushort p_Value, double p_Low, double p_High)
        {
            // Line format is name = value (low ~ high) FAIL, written to both the console and the
            // log.
            string l_Line = p_Name + " = " + p_Value + " (" + p_Low + " ~ " + p_High + ") FAIL";
            m_Console = m_Console + l_Line + Environment.NewLine;
            m_LogContent = m_LogContent + l_Line + Environment.NewLine;
        }

        private void addResultLine(string p_Tested, int p_Fails)
        {
            string l_Line = p_Tested + " tested, " + p_Fails + " failed";
            m_Console = m_Console + l_Line + Environment.NewLine;
            m_LogContent = m_LogContent + l_Line + Environment.NewLine;
        }

        // The cell values on the FullScreen grid (IC: CS across, TP: CD across), failed ones red; Esc closes it
        private void ShowResultMatrix(int p_Type, int p_Mode, bool[] p_FailCell)
        {
            int l_GridW, l_GridH, x, y, cs, cd;
            uint l_Start;
            Font l_Font;
            Module1.ConsoleShow("OpenShort::ShowResultMatrix()");

            m_FullScreen = new FullScreen(m_ScreenW, m_ScreenH);
            m_FullScreen.Owner = m_Owner;
            m_FullScreen.StartPosition = FormStartPosition.Manual;
            m_FullScreen.Location = new Point(0, 0);
            // TP mode transposes the grid, with CD running across and CS down, so the grid width
            // and height swap.
            l_GridW = (p_Mode > 0) ? m_Height : m_Width;
            l_GridH = (p_Mode > 0) ? m_Width : m_Height;
            m_FullScreen.touchPanelWidth = l_GridW;
            m_FullScreen.touchPanelHeight = l_GridH;
            m_FullScreen.GridMode = true;
            m_FullScreen.Show();
            m_FullScreen.BringToFront();
            Application.DoEvents();
            m_FullScreen.clearScreen();

            l_Font = new Font("Arial", 7);
            for (cd = 0; cd < m_Height; cd++)
            {
                for (cs = 0; cs < m_Width; cs++)
                {
                    x = (p_Mode > 0) ? cd : cs;
                    y = (p_Mode > 0) ? cs : cd;
                    // m_MsgXY and the position arrays are indexed [cs, cd] in both modes; only the
                    // screen position x, y is swapped. The text is the p_Type value of the cell.
                    m_FullScreen.m_MsgXY[cs, cd] = getCellValue(p_Type, cs, cd).ToString();
                    // Cell bounds split the window evenly: in a 1920-wide window with 40 columns,
                    // column 3 spans 144 to 192.
                    m_FullScreen.m_MsgPosX1[cs, cd] = x * m_FullScreen.TrackedTouches.Width / l_GridW;
                    m_FullScreen.m_MsgPosX2[cs, cd] = (x + 1) * m_FullScreen.TrackedTouches.Width / l_GridW;
                    m_FullScreen.m_MsgPosY1[cs, cd] = y * m_FullScreen.TrackedTouches.Height / l_GridH;
                    m_FullScreen.m_MsgPosY2[cs, cd] = (y + 1) * m_FullScreen.TrackedTouches.Height / l_GridH;
                    // Cells flagged in p_FailCell, including whole rows or columns of failed
                    // channels, are drawn red and the others lime.
                    m_FullScreen.trackedTouchesGfx.DrawString(m_FullScreen.m_MsgXY[cs, cd], l_Font, p_FailCell[cd * m_Width + cs] ? Brushes.Red : Brushes.Lime,
                        m_FullScreen.m_MsgPosX1[cs, cd] + 1, m_FullScreen.m_MsgPosY1[cs, cd] + 1);
                }
            }

            // until the operator presses Esc, at most 10 seconds
            l_Start = Module1.GetTickCount();
            // The loop also ends if the window is closed, and it pumps messages every 50 ms so Esc
            // can be seen.
            while (!m_FullScreen.IsDisposed && !m_FullScreen.m_PressEsc && (Module1.GetTickCount() - l_Start < 10000))
            {
                Application.DoEvents();
                Module1.Sleep(50);
            }
            if (!m_FullScreen.IsDisposed)
            {
                m_FullScreen.Close();
            }
            l_Font.Dispose();
        }
    }
}
