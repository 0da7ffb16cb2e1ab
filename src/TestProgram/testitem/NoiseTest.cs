/*
 * Checks the ADC noise level of each CS channel of the panel. ReadLevels turns the device's image
 * readout on, reads NOISE_SAMPLES frames and keeps, for every CS channel, the lowest and highest
 * value seen in any of its CD cells. Execute compares the Min or the Max row, chosen by the
 * SubType's last digit, with fixed limits, or, for SubType 10 and up, with margins around golden
 * values from the golden file. NoiseGolden records the same levels as golden values, which
 * get_CS_Golden exposes.
 */
using System;
using BriteFen;
using VelvoTec;

namespace testprogram.testitem
{
    public partial class NoiseTest : TestItem
    {
        // ADC frames: CS channels (frame width) x CD channels (frame height), index cd * width + cs
        private const int MAX_CS = 96;
        private const int MAX_CD = 54;
        private const int NOISE_SAMPLES = 16;

        // [0: Min, 1: Max, CS channel]
        private ushort[,] m_CS_Golden;
        /// <summary>
        /// m_CS_Level has the same [Min/Max, CS] layout and is filled by ReadLevels; m_Width and
        /// m_Height are the frame size it last read.
        /// </summary>
        private ushort[,] m_CS_Level;
        private int m_Width;
        private int m_Height;

        /// <summary>
        /// Each constructor runs SetupDesc inside try/finally and disposes the base object if
        /// SetupDesc throws.
        /// </summary>
        public NoiseTest(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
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
        public NoiseTest(uint p_SubType, int p_Position, string p_TestName) :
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
        public NoiseTest(uint p_SubType) :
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
            Module1.ConsoleShow("NoiseTest::SetupDesc()");
            // The tens digit of the SubType selects the Advanced (golden) variant and the last
            // digit Min or Max: 11 gives NoiseTest_Adv / ADC Level - Max.
            if (p_SubType >= 10)
            {
                m_XML_TestType = "NoiseTest_Adv";
                m_Description = "Noise Test Advanced is intended to check the ADC level of each CS channel against the golden file (Low Limit below the golden Min, High Limit above the golden Max).";
            }
            else
            {
                m_XML_TestType = "NoiseTest";
                m_Description = "Noise Test is intended to check the ADC level of each CS channel: Min not below Low Limit, Max not above High Limit.";
            }
            if ((p_SubType % 10) == 0)
            {
                m_XML_TestName = "ADC Level - Min";
            }
            else
            {
                m_XML_TestName = "ADC Level - Max";
            }
            m_Type = m_XML_TestType + "\t: " + m_XML_TestName;
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        public override void Execute()
        {
            int l_Mode, l_Type, cs;
            int l_Fails = 0;
            ushort l_Level;
            string[] l_Golden;
            string l_Line;

            Module1.ConsoleShow("NoiseTest::Execute()");

            // StrValue: Channel Mode (0:IC, 1:TP)
            l_Mode = Module1.SafeParseInt(m_StrValue, 0);
            // 0: Min, 1: Max
            l_Type = (int)(m_SubType % 10);

            // The progress steps are one at the start, one per frame in ReadLevels and one after
            // the comparison, which makes NOISE_SAMPLES + 2.
            ResetProgress(1, NOISE_SAMPLES + 2);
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

            SetRichText(m_XML_TestType + " / " + m_XML_TestName + " : Channel Mode " + ((l_Mode > 0) ? "TP" : "IC"), true);

            // m_CS_Golden is allocated on every run, so golden values from an earlier NoiseGolden
            // are replaced here.
            m_CS_Golden = new ushort[2, MAX_CS];
            if (m_SubType >= 10)
            {
                // Only the row for the checked type is loaded, from key CS_MIN or CS_MAX of
                // section NOISE, and the other row stays zero. Channels past the list's end keep
                // 0, and values past MAX_CS are ignored.
                l_Golden = OpenShort.getGoldenValues("NOISE", (l_Type == 0) ? "CS_MIN" : "CS_MAX");
                if (l_Golden == null)
                {
                    m_Console = m_Console + "No golden file: " + Module1.AppendCurrentPath("ptool_golden_limit.ini") + Environment.NewLine;
                    m_ErrorCode = getErrorCode();
                    m_ErrorMsg = "Golden File Not Found";
                    m_TestState = t_TState.FAIL;
                    FullProgress();
                    raise_EventStopRun(this, EventArgs.Empty);
                    return;
                }
                for (cs = 0; (cs < MAX_CS) && (cs < l_Golden.Length); cs++)
                    m_CS_Golden[l_Type, cs] = (ushort)Module1.SafeParseInt(l_Golden[cs], 0);
            }

            // ReadLevels returns false when any frame was missed; the test then fails before any
            // channel is checked.
            if (!ReadLevels(true))
            {
                m_Console = m_Console + "No frame received from the device." + Environment.NewLine;
                m_ErrorCode = getErrorCode();
                m_ErrorMsg = "Read Image Error";
                m_TestState = t_TState.FAIL;
                FullProgress();
                raise_EventStopRun(this, EventArgs.Empty);
                return;
            }

            for (cs = 0; cs < m_Width; cs++)
            {
                l_Level = m_CS_Level[l_Type, cs];
                if (l_Type == 0)
                {
                    // Min: not below Low Limit (Adv: not below golden Min - Low Limit)
                    double l_Low = (m_SubType >= 10) ? m_CS_Golden[0, cs] - m_LowLimit : m_LowLimit;
                    if (l_Level < l_Low)
                    {
                        l_Fails++;
                        l_Line = OpenShort.getChannelName(l_Mode, true, cs) + " Min = " + l_Level + " (< " + l_Low + ") FAIL";
                        m_Console = m_Console + l_Line + Environment.NewLine;
                        m_LogContent = m_LogContent + l_Line + Environment.NewLine;
                    }
                }
                else
                {
                    // Max: not above High Limit (Adv: not above golden Max + High Limit)
                    double l_High = (m_SubType >= 10) ? m_CS_Golden[1, cs] + m_HighLimit : m_HighLimit;
                    if (l_Level > l_High)
                    {
                        l_Fails++;
                        l_Line = OpenShort.getChannelName(l_Mode, true, cs) + " Max = " + l_Level + " (> " + l_High + ") FAIL";
                        m_Console = m_Console + l_Line + Environment.NewLine;
                        m_LogContent = m_LogContent + l_Line + Environment.NewLine;
                    }
                }
            }
            l_Line = m_Width + " channels tested, " + l_Fails + " failed";
            m_Console = m_Console + l_Line + Environment.NewLine;
            m_LogContent = m_LogContent + l_Line + Environment.NewLine;
            SetProgress(1, 0);

            // m_Result holds the failure count, with 0 meaning pass.
            m_Result = l_Fails;
            if (l_Fails == 0)
            {
                m_TestState = t_TState.PASS;
            }
            else
            {
                m_ErrorCode = getErrorCode();
                m_ErrorMsg = "ADC Level Out Of Limit";
                m_TestState = t_TState.FAIL;
            }
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        // Golden values: Min and Max ADC level of every CS channel over NOISE_SAMPLES frames
        public bool NoiseGolden()
        {
            Module1.ConsoleShow("NoiseTest::NoiseGolden()");

            if (!ReadLevels(false))
                return false;
            // The array itself becomes the golden, with both the Min and Max rows filled. The next
            // ReadLevels allocates a new m_CS_Level, so this golden is not overwritten by later
            // reads.
            m_CS_Golden = m_CS_Level;
            m_Console = m_Console + "Noise golden : " + NOISE_SAMPLES + " frames of CS " + m_Width + " x CD " + m_Height + Environment.NewLine;
            return true;
        }
        /// <summary>
        /// m_CS_Golden is null until NoiseGolden or Execute has allocated it.
        /// </summary>
        public ushort get_CS_Golden(int p_Type, int p_Index) { return m_CS_Golden[p_Type, p_Index]; }

        // Min and Max ADC level of every CS channel (all its CD cells) over NOISE_SAMPLES frames, read with the image readout on;
        // false when a frame did not come
        private bool ReadLevels(bool p_Progress)
        {
            ushort[] l_Image = new ushort[MAX_CS * MAX_CD];
            int n, cs, cd;
            ushort l_Value;
            bool l_Came = true;
            Module1.ConsoleShow("NoiseTest::ReadLevels()");

            m_Width = m_SelsatiaDevice.FrameWidth;
            m_Height = m_SelsatiaDevice.FrameHeight;
            // The Min row starts at 65535 so the first sample replaces it; the Max row starts at 0
            // from the new array.
            m_CS_Level = new ushort[2, MAX_CS];
            for (cs = 0; cs < m_Width; cs++)
                m_CS_Level[0, cs] = 65535;

            // Command 5 is sent with 1 before the frames and with 0 after them, bracketing the
            // readout; the 0 is sent even when frames were missed.
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 1);
            for (n = 0; n < NOISE_SAMPLES; n++)
            {
                // ControllerGetImg is called before the && so every frame is still requested after
                // one fails, and the result is false if any frame failed.
                l_Came = m_SelsatiaDevice.ControllerGetImg(l_Image) && l_Came;
                for (cd = 0; cd < m_Height; cd++)
                {
                    for (cs = 0; cs < m_Width; cs++)
                    {
                        // Frames are stored row by row: cell (cs, cd) sits at cd * width + cs,
                        // e.g. cs 2, cd 1 of a 40-wide frame is index 42.
                        l_Value = l_Image[cd * m_Width + cs];
                        if (l_Value < m_CS_Level[0, cs]) m_CS_Level[0, cs] = l_Value;
                        if (l_Value > m_CS_Level[1, cs]) m_CS_Level[1, cs] = l_Value;
                    }
                }
                if (p_Progress)
                {
                    SetProgress(1, 0);
                }
            }
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 0);
            return l_Came;
        }

        private uint getErrorCode()
        {
            // as PTool_Params numbers the items: 4000, 4001, 4100, 4101
            return 4000 + (m_SubType / 10) * 100 + (m_SubType % 10);
        }
    }
}
