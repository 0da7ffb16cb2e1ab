/*
 * Runs a full-screen touch drawing test. Execute reads the draw mode, the free-test flag and the
 * pen thickness from StrValue. DrawTest then lays out gray bars split into cells, subscribes
 * CatchTouch to the device's new-data event and pumps the UI until every cell is covered, the
 * window is closed or the time runs out. CatchTouch draws each touch in yellow and calls
 * CoverCell, which turns the cell under the point green and counts it. The grid size, the coverage
 * array and the per-contact last positions are shared state, and DrawTest resets them on each run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelvoTec;
using ct_device;
using BriteFen;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Each constructor runs SetupDesc inside try/finally; if SetupDesc throws, the base object
        /// is disposed before the exception leaves the constructor.
        /// </summary>
        public DrawBar(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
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
        public DrawBar(uint p_SubType, int p_Position, string p_TestName) :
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
        public DrawBar(uint p_SubType) :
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
            Module1.ConsoleShow("DrawBar::SetupDesc()");
            m_XML_TestType = "DrawBar";
            m_XML_TestName = "Draw Test";
            m_Type = m_XML_TestType + "\t: " + m_XML_TestName;
            m_Description = "Draw Test is intended to check the touch panel by drawing over the bars on the full screen";
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            m_LowLimit = 1;     // Test Finger: the number of bars
            m_HighLimit = 30;   // Test Time (sec)
        }

        public override void Execute()
        {
            string[] l_Values;
            Module1.ConsoleShow("DrawBar::Execute()");
            ResetProgress(1, 5);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            if (CheckDevice() == false)
            {
                m_ErrorCode = (uint)eError.enERROR_DEVICE_OPEN;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            // StrValue: Draw Type (0:Dot, 1:Paint); Free Test; Thickness
            l_Values = m_StrValue.Split(';');
            // Missing or non-numeric fields fall back to 0. For example, "1;0;5" selects paint
            // mode, bar test and thickness 5, while "abc" gives dot mode with the thickness forced
            // to 1 three lines below.
            if (l_Values.Length < 1 || !Int32.TryParse(l_Values[0], out m_DrawType)) m_DrawType = 0;
            if (l_Values.Length < 2 || !Int32.TryParse(l_Values[1], out m_FreeTest)) m_FreeTest = 0;
            if (l_Values.Length < 3 || !Int32.TryParse(l_Values[2], out m_Thickness)) m_Thickness = 0;
            if (m_Thickness <= 0) m_Thickness = 1;

            raise_EventStartRun(this, EventArgs.Empty);
            SetRichText("Draw Test ...", true);
            m_Result = DrawTest();
            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;
            m_Result = 0;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        // Draw Test: the bars are divided in cells, a touch covers the cell under it
        private int DrawTest()
        {
            int l_Result;
            TouchesContainer l_Old;
            int l_ScreenW = Module1.GetSystemMetrics(0);
            int l_ScreenH = Module1.GetSystemMetrics(1);
            Module1.ConsoleShow("DrawBar::DrawTest()");

            // LowLimit is the bar count. Free test uses no bars, so nothing can be covered and
            // only the window or the timer ends the run.
            m_Bars = (int)m_LowLimit;
            if (m_FreeTest > 0)
                m_Bars = 0;
            m_Cells = 0;
            if (m_Bars > 0)
                m_Cells = (int)Math.Ceiling(l_ScreenW * (2.0 * m_Bars + 1) / l_ScreenH);
            m_Covered = new bool[m_Bars, m_Cells];
            m_NbCovered = 0;
            // Last positions are kept for up to 10 contacts, the most that CatchTouch handles.
            m_LastX = new float[10];
            m_LastY = new float[10];
            m_LastValid = new bool[10];

            m_FullScreen = new FullScreen(l_ScreenW, l_ScreenH, m_DrawType > 0, m_Thickness);
            m_FullScreen.StartPosition = FormStartPosition.Manual;
            m_FullScreen.Location = new Point(0, 0);
            m_FullScreen.Show();
            m_FullScreen.BringToFront();
            // DoEvents processes pending window messages so the form is up before the gray cells
            // are drawn on its graphics.
            Application.DoEvents();
            for (int i = 0; i < m_Bars; i++)
            {
                for (int j = 0; j < m_Cells; j++)
                {
                    DrawCell(i, j, Brushes.DimGray);
                }
            }

            // the touches queued before are old: read them all first
            l_Old = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            while (m_SelsatiaDevice.ControllerGetTouches(l_Old)) { }
            l_Old.Dispose();
            // The handler is subscribed only after the drain, so stale contacts cannot cover
            // cells.
            m_SelsatiaDevice.m_HidTouch.EventNewData += new EventHandler(CatchTouch);
            int l_Start = Module1.clock();
            // HighLimit is in seconds, and clock units are treated as milliseconds, as the /
            // 1000.0 in the report line also assumes; the default 30 gives a deadline 30000 after
            // the start.
            int l_End = l_Start + (int)(m_HighLimit * 1000);
            // Touches arrive through the event, so this loop only pumps messages. It ends when the
            // operator closes the window, when all bars * cells are covered (which cannot happen
            // in free test), or at the deadline.
            while (!m_FullScreen.IsDisposed && (m_Bars == 0 || m_NbCovered < m_Bars * m_Cells) && Module1.clock() < l_End)
            {
                Application.DoEvents();
                Module1.Sleep(1);
            }
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added above.
            m_SelsatiaDevice.m_HidTouch.EventNewData -= new EventHandler(CatchTouch);

            m_Console = m_Console + "Covered cells=" + m_NbCovered + "/" + (m_Bars * m_Cells) + ", Time(sec)=" + ((Module1.clock() - l_Start) / 1000.0).ToString("F1") + Environment.NewLine;
            // Outcomes are checked in order. Full coverage passes with 100. Otherwise a closed
            // window counts as a cancel and an open one as a timeout, both returning 999. Free
            // test (no bars) passes with 100 in every case.
            if (m_Bars > 0 && m_NbCovered == m_Bars * m_Cells)
            {
                l_Result = 100;
            }
            else if (m_FullScreen.IsDisposed && m_Bars > 0)
            {
                m_Console = m_Console + "User cancel action, draw test is fail." + Environment.NewLine;
                l_Result = 999;
                m_ErrorCode = (uint)eError.enERROR_CAL_BREAK;
                m_ErrorMsg = "User Cancel Action";
            }
            else if (m_Bars > 0)
            {
                m_Console = m_Console + "Time out, the bars are not covered." + Environment.NewLine;
                l_Result = 999;
                m_ErrorCode = 1007;
                m_ErrorMsg = "Draw Test Timeout";
            }
            else
            {
                // Free Test ends on time or Esc
                l_Result = 100;
            }
            if (!m_FullScreen.IsDisposed)
            {
                m_FullScreen.Close();
            }
            // The whole console text, including any lines written before this run, is appended to
            // the log in one go.
            m_LogContent = m_LogContent + m_Console;
            return l_Result;
        }

        private void DrawCell(int p_Bar, int p_Cell, Brush p_Brush)
        {
            float l_W = m_FullScreen.TrackedTouches.Width;
            // Row height is the window height over 2 * bars + 1, and bar p_Bar sits in row 2 *
            // p_Bar + 1. Each cell is inset 1 pixel on both sides so neighbouring cells stay
            // visibly apart.
            float l_H = m_FullScreen.TrackedTouches.Height / (2.0f * m_Bars + 1);
            m_FullScreen.trackedTouchesGfx.FillRectangle(p_Brush, p_Cell * l_W / m_Cells + 1, (2 * p_Bar + 1) * l_H, l_W / m_Cells - 2, l_H);
        }

        // Marks the cell under a touch (x, y: 0..1 of the screen)
        private void CoverCell(float p_X, float p_Y)
        {
            // Example with 1 bar and 6 cells: a touch at (0.9, 0.5) gives row 1, which is bar 0,
            // and cell 5. A touch at y 0.2 gives row 0, a gap row, and covers nothing. Already
            // covered cells are skipped, so m_NbCovered counts each cell once.
            int l_Row = (int)(p_Y * (2 * m_Bars + 1));
            int l_Cell = (int)(p_X * m_Cells);
            if (l_Row % 2 == 1 && l_Row / 2 < m_Bars && l_Cell >= 0 && l_Cell < m_Cells && !m_Covered[l_Row / 2, l_Cell])
            {
                m_Covered[l_Row / 2, l_Cell] = true;
                m_NbCovered++;
                DrawCell(l_Row / 2, l_Cell, Brushes.Green);
            }
        }

        /// <summary>
        /// Handles the device's new-data event during DrawTest by reading one batch of touches; it
        /// returns early when the window is gone or no touches were read.
        /// </summary>
        public unsafe void CatchTouch(object Sender, EventArgs e)
        {
            TouchesContainer l_Touch = null;
            if (m_FullScreen.IsDisposed)
                return;
            Pen l_Pen = new Pen(Color.Yellow, m_Thickness);
            try
            {
                l_Touch = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
                if (!m_SelsatiaDevice.ControllerGetTouches(l_Touch))
                    return;
                // Slots past 10 are ignored because the last-position arrays hold 10 entries.
                for (int i = 0; i < l_Touch.nMax && i < 10; i++)
                {
                    OneTouch* l_One = l_Touch.touches + i;
                    // Only contacts with tipSwitch 1 are used; any other value clears that slot's
                    // last position, so the next stroke does not join the old point.
                    if (l_One->tipSwitch != 1)
                    {
                        m_LastValid[i] = false;
                        continue;
                    }
                    float l_X = l_One->position.x;
                    float l_Y = l_One->position.y;
                    float l_W = m_FullScreen.TrackedTouches.Width;
                    float l_H = m_FullScreen.TrackedTouches.Height;
                    if (m_DrawType > 0 && m_LastValid[i])
                    {
                        // Paint: the line from the last touch covers the cells it crosses
                        int l_Steps = (int)(Math.Max(Math.Abs(l_X - m_LastX[i]) * l_W, Math.Abs(l_Y - m_LastY[i]) * l_H) / 4) + 1;
                        for (int k = 1; k <= l_Steps; k++)
                        {
                            CoverCell(m_LastX[i] + (l_X - m_LastX[i]) * k / l_Steps, m_LastY[i] + (l_Y - m_LastY[i]) * k / l_Steps);
                        }
                        m_FullScreen.trackedTouchesGfx.DrawLine(l_Pen, m_LastX[i] * l_W, m_LastY[i] * l_H, l_X * l_W, l_Y * l_H);
                    }
                    else
                    {
                        // Dot mode, or the first point of a stroke, covers only the cell under the
                        // touch and draws a dot of the pen thickness centred on it.
                        CoverCell(l_X, l_Y);
                        m_FullScreen.trackedTouchesGfx.FillEllipse(Brushes.Yellow, l_X * l_W - m_Thickness / 2.0f, l_Y * l_H - m_Thickness / 2.0f, m_Thickness, m_Thickness);
                    }
                    m_LastX[i] = l_X;
                    m_LastY[i] = l_Y;
                    m_LastValid[i] = true;
                }
            }
            finally
            {
                // The container and the pen are released on every exit, including the early return
                // when no touches were read.
                if (l_Touch != null) l_Touch.Dispose();
                l_Pen.Dispose();
            }
        }

        public IntPtr WindowHandle;

        private FullScreen m_FullScreen;
        private int m_DrawType;
        private int m_FreeTest;
        private int m_Thickness;
        private int m_Bars;
        private int m_Cells;
        private bool[,] m_Covered;
        private int m_NbCovered;
        private float[] m_LastX;
        private float[] m_LastY;
        private bool[] m_LastValid;
    }
}
