/*
 * Runs a panel-shift test item that measures the offset between the display and the touch panel
 * and derives an affine correction for it. Execute checks the device and firmware, opens the
 * controller debug interface for the run, then chooses InverseEdge or MeasureSpot by m_SubType and
 * turns a result of 100 into a pass. startSequence collects data for one spot, either from offsets
 * typed into a PSEdgeForm dialog or from live touches that CatchTouch stores in m_ReceivedXY while
 * a wait loop pumps messages. computeCoefficients fits the averaged touches to the targets by
 * least squares, using inverseMatrix, and fills the Affine, Offset and angle fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using testprogram.datalog;
using BriteFen;
using ct_device;

namespace testprogram.testitem
{
    public partial class PanelShift : TestItem
    {
        #region Public variables

        /// <summary>
        /// Spot targets on the 0..32767 scale that computeCoefficients divides by 32767 to get
        /// pixels, indexed by spot number.
        /// </summary>
        public Point[] m_TargetedXY;
        /// <summary>
        /// Sample buffer: CatchTouch writes it as a ring that wraps on its length, while the edge
        /// path writes only element 0.
        /// </summary>
        public Point[] m_ReceivedXY;
        /// <summary>
        /// Averages per spot, column 0 holding X and column 1 holding Y, on the same 0..32767 scale
        /// as m_TargetedXY.
        /// </summary>
        public double[,] m_AveragedXY;

        /// <summary>
        /// Linear part of the fitted map from measured to targeted pixel positions; the translation
        /// part goes to OffsetX and OffsetY.
        /// </summary>
        public float AffineA00;
        public float AffineA01;
        public float AffineA10;
        public float AffineA11;
        public short OffsetX;
        public short OffsetY;
        public float m_Angle;
        public UInt16 m_TouchesReceived;
        public UInt16 m_SpotIndex;
        /// <summary>
        /// Samples wanted per spot; startSequence waits for six times this count, which is 900 at
        /// the default.
        /// </summary>
        public UInt16 m_NbOfTouchPerSpot = 150;

        #endregion

        #region Private variables

        private FullScreen m_FullScreen;
        private PSEdgeForm m_PSEdgeForm;
        /// <summary>
        /// Either flag ends the wait loop in startSequence; stopSequence sets m_TestCanceled.
        /// </summary>
        private bool m_SequenceFinished = false;
        private bool m_TestCanceled = false;
        private string m_Message;
        private IntPtr m_WindowHandle;
        /// <summary>
        /// Panel size in pixels, used to convert between the 32767 scale and pixels.
        /// </summary>
        private int m_TP_Width;
        private int m_TP_Height;

        #endregion

        #region Constructors

        public PanelShift(TestItem p_TestItem)
            : base(p_TestItem)
        {
            SetupDesc(p_TestItem.SubType);
        }

        public PanelShift(UInt32 p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            SetupDesc(p_SubType);
        }
        /// <summary>
        /// This is the only constructor that stores a window handle; the others leave it zero until
        /// WindowHandle is set.
        /// </summary>
        public PanelShift(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            m_WindowHandle = p_WindowHandle;
            SetupDesc(p_SubType);
        }

        public PanelShift(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
        }

        public PanelShift(UInt32 p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public PanelShift(UInt32 p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            SetupDesc(p_SubType);
        }

        public PanelShift(UInt32 p_SubType)
            : base(p_SubType)
        {
            SetupDesc(p_SubType);
        }

        #endregion

        #region Public properties

        public IntPtr WindowHandle
        {
            get
            {
                return m_WindowHandle;
            }
            set
            {
                m_WindowHandle = value;
            }
        }


        #endregion

        #region Private methods

        private void ReleaseFullScreen()
        {
            if (m_FullScreen != null)
            {
                m_FullScreen.Dispose();
            }
        }

        #endregion

        #region Public methods

        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("PanelShift::SetupDesc()");

            this.m_XML_TestType = "PanelShift";
            if (p_SubType == 0)
            {
                this.m_XML_TestName = "Measure Spots";
                this.m_Type = "Panel Shift\t: Measure Spots";
                this.m_Description = "Measure Spots test is intended to measure a possible shift between the display panel and the touch panel. Results will be displayed, and written to the device RAM.";
            }
            else if (p_SubType == 1)
            {
                this.m_XML_TestName = "Measure Edge Corner";
                this.m_Type = "Panel Shift\t: Measure Edge Corner";
                this.m_Description = "Measure Edge Corner test is intended to compute four edge corner between the display panel and the touch panel. Results will be displayed, and written to the device RAM.";
            }
            else if (p_SubType == 2)
            {
                this.m_XML_TestName = "Inverse Edge Corner";
                this.m_Type = "Panel Shift\t: Inverse Edge Corner";
                this.m_Description = "Inverse Edge Corner test is intended to inverse CALIBRATION_A[n], CALIBRATION_B[n] to four edge corner values.";
            }
            else
            {
                this.m_XML_TestName = "Panel Shift";
                this.m_Type = "Panel Shift\t: Measure, apply, and write to flash";
                this.m_Description = "Panel Shift test is intended to measure a possible shift between the display panel and the touch panel. Results will be displayed, written to the device RAM, and in the flash.";
            }
            // Resetting m_StrValue to "0" makes subtype 0 read point mode 0 later, which
            // computeCoefficients turns into three spots.
            this.m_StrValue = "0";
            this.m_SubType = p_SubType;
            this.m_enConsole = true;
            this.m_enLog = true;
            m_NbOfTouchPerSpot = 150;
        }

        public override void Execute()
        {
            Module1.ConsoleShow("PanelShift::Execute()");

            ResetProgress(1, 14);
            m_ErrorCode = 0;
            m_ErrorMsg = "";

            SetProgress(1, 100);

            // A failed device check ends the run at full progress without raising the start or
            // stop events.
            if (!CheckDevice())
            {
                m_ErrorCode = (uint)VelvoTec.eError.enERROR_DEVICE_OPEN;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }
            // A device whose firmwareId is below this threshold is rejected with result 999 and
            // error 1002 before the debug interface is used.
            if (this.m_SelsatiaDevice.firmwareId < 321917122)
            {
                m_Console += "Warning: This feature is not supported in this version. Please upgrade your firmware to 1.3.30 r194 or greater." + Environment.NewLine;
                m_Result = 999;
                m_ErrorCode = 1002;
                m_ErrorMsg = "Not support legacy model";
                FullProgress();
                return;
            }

            // The earlier debug-interface state is saved so the run closes the interface only if
            // it was the one that opened it.
            bool openState = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.ControllerStartDebugInterface();
            this.raise_EventStartRun(this, EventArgs.Empty);
            Module1.Sleep(200);

            if (m_SubType == 2)
            {
                SetRichText("Inverse Edge Corner from Flash ...", true);
                m_Result = InverseEdge();
            }
            else
            {
                if (m_SubType == 1)
                    SetRichText("Compute Edge Corner and Write to Flash ...", true);
                else
                    SetRichText("Measure spot and Write to Flash ...", true);

                m_Result = MeasureSpot();
            }

            // Only an exact 100 counts as a pass; the numeric result is then cleared to 0, so only
            // m_TestState carries the outcome.
            if (m_Result == 100)
                m_TestState = t_TState.end_pass;
            else
                m_TestState = t_TState.end_fail;
            m_Result = 0.0;

            if (!openState)
                m_SelsatiaDevice.ControllerStopDebugInterface();

            FullProgress();
            this.raise_EventStopRun(this, EventArgs.Empty);
        }

        private void startSequence(UInt16 p_SpotIndex)
        {
            UInt16 l_Point;

            Module1.ConsoleShow("PanelShift::startSequence()");

            l_Point = 0;
            // Only subtype 0 reads the point mode from m_StrValue, and every other subtype forces
            // mode 4, the edge-offset path; a non-numeric or out-of-range string makes
            // Convert.ToInt16 throw.
            if (m_SubType == 0)
            {
                if (m_StrValue.Length > 0)
                    l_Point = (UInt16)Convert.ToInt16(m_StrValue);
            }
            else
            {
                l_Point = 4;
            }

            if (l_Point == 4)
            {

                // The dialog appears only for spot 0, and later spots read the offsets the form
                // already holds.
                if (p_SpotIndex == 0)
                {
                    m_PSEdgeForm = new PSEdgeForm(m_StrValue);
                    if (m_PSEdgeForm.ShowDialog() == DialogResult.Cancel)
                    {
                        m_TestCanceled = true;
                    }

                    if (m_PSEdgeForm != null) m_PSEdgeForm.Dispose();
                    Application.DoEvents();
                }

                if (!m_PSEdgeForm.m_PressEsc)
                {
                    // A single entry counts as the whole sample set for this spot.
                    m_TouchesReceived = 1;
                    float DX, DY;

                    // The spot index selects a dialog offset pair, and any index other than 0, 1
                    // or 3 uses DX3/DY3.
                    if (p_SpotIndex == 0)
                    {
                        DX = m_PSEdgeForm.DX0;
                        DY = m_PSEdgeForm.DY0;
                    }
                    else if (p_SpotIndex == 1)
                    {
                        DX = m_PSEdgeForm.DX1;
                        DY = m_PSEdgeForm.DY1;
                    }
                    else if (p_SpotIndex == 3)
                    {
                        DX = m_PSEdgeForm.DX2;
                        DY = m_PSEdgeForm.DY2;
                    }
                    else
                    {
                        DX = m_PSEdgeForm.DX3;
                        DY = m_PSEdgeForm.DY3;
                    }

                    try
                    {
                        // Pixel offsets are scaled to the 32768 range and added to the target: DX
                        // 10 on an 800-pixel width gives 409.6, which Convert.ToInt32 rounds to
                        // 410. A zero width gives an infinite or NaN float, so Convert.ToInt32
                        // throws and the catch keeps the target unchanged.
                        DX = (float)(DX * 32768.0 / ((float)m_TP_Width));
                        DY = (float)(DY * 32768.0 / ((float)m_TP_Height));
                        m_ReceivedXY[0].X = m_TargetedXY[p_SpotIndex].X + Convert.ToInt32(DX);
                        m_ReceivedXY[0].Y = m_TargetedXY[p_SpotIndex].Y + Convert.ToInt32(DY);
                    }
                    catch (Exception)
                    {
                        m_ReceivedXY[0].X = m_TargetedXY[p_SpotIndex].X;
                        m_ReceivedXY[0].Y = m_TargetedXY[p_SpotIndex].Y;
                    }
                }
                else
                {
                    m_TestCanceled = true;
                }
            }
            else
            {
                // On the live path the old dots are cleared and a cross is drawn at the target
                // before CatchTouch is hooked to the new-data event.
                m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);
                Application.DoEvents();
                m_FullScreen.drawCross(m_TargetedXY[p_SpotIndex]);
                m_TouchesReceived = 0;
                m_SelsatiaDevice.m_HidTouch.EventNewData += new System.EventHandler(CatchTouch);
                // The wait ends on cancel, on m_SequenceFinished, or once Module1.clock passes its
                // start value plus 10000, and Application.DoEvents keeps the form responsive in
                // the meantime.
                int l_Loop = Module1.clock() + 10000;

                while (!m_TestCanceled && !m_SequenceFinished && (Module1.clock() < l_Loop))
                {
                    if (m_TouchesReceived >= m_NbOfTouchPerSpot * 6)
                    {
                        m_SequenceFinished = true;
                    }
                    Application.DoEvents();
                }
                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal, so CatchTouch stops receiving samples.
                m_SelsatiaDevice.m_HidTouch.EventNewData -= new System.EventHandler(CatchTouch);
            }
        }

        private void stopSequence(object sender, EventArgs e)
        {
            Module1.ConsoleShow("PanelShift::stopSequence()");
            m_TestCanceled = true;
        }

        private bool checkAveragedTouches()
        {
            Module1.ConsoleShow("PanelShift::checkAveragedTouches()");
            return false;
        }

        /// <summary>
        /// Solves the normal equations of a least-squares fit, target ≈ C·[measuredX, measuredY,
        /// 1]. The 3×3 matrix AᵀA is built and inverted, then applied to the target coordinates to
        /// get the 2×3 coefficients C, all in pixel units.
        /// </summary>
        private bool computeCoefficients()
        {
            Module1.ConsoleShow("PanelShift::computeCoefficients()");

            UInt16 l_NbOfSpots =0;
            UInt16 l_Point;
            double[] l_x;
            double[,] l_a;
            double[] l_b;
            double[] l_y;
            double[,] l_at;
            int i, j;
            int k, m;

            bool l_Result = false;

            double[] l_invb = null;
            double[,] l_coef = null;

            l_Point = 0;
            if (m_SubType == 0)
            {
                if (m_StrValue.Length > 0)
                    l_Point = (UInt16)Convert.ToInt16(m_StrValue);
            }
            else
            {
                l_Point = 4;
            }

            // Point modes 0, 1, 2 and 4 give 3, 5, 9 and 4 spots. Any other value leaves zero
            // spots, so l_b stays all zero, inverseMatrix fails and the method returns false.
            if (l_Point == 0)
            {
                l_NbOfSpots = 3;
            }
            else
            {
                if (l_Point == 1)
                {
                    l_NbOfSpots = 5;
                }
                else
                {
                    if (l_Point == 2)
                    {
                        l_NbOfSpots = 9;
                    }
                    else
                    {
                        if (l_Point == 4)
                        {
                            l_NbOfSpots = 4;
                        }
                    }
                }
            }
            // l_a gets 3N rows, but only the first N rows are filled and read.
            l_x = new double[(l_NbOfSpots * 2)];
            l_y = new double[(l_NbOfSpots * 3)];
            l_a = new double[(l_NbOfSpots * 3), 3];
            l_at = new Double[3, (l_NbOfSpots * 3)];
            l_b = new double[9];
            l_invb = new Double[9];
            l_coef = new double[2, 3];

            m = 0;
            while (m < l_NbOfSpots)
            {
                // Targets are turned into pixels: X 16384 on an 800-pixel width gives about 400.0.
                // X values fill the first half of l_x and Y values fill the second half.
                l_x[m] = (Convert.ToDouble(this.m_TargetedXY[m].X) / 32767 * this.m_TP_Width);
                l_x[l_NbOfSpots + m] = (Convert.ToDouble(this.m_TargetedXY[m].Y) / 32767 * this.m_TP_Height);
                m++;
            }
            m = 0;
            while (m < l_NbOfSpots)
            {
                l_y[m] = (m_AveragedXY[m, 0] / 32767 * m_TP_Width);
                l_y[(m + l_NbOfSpots)] = (m_AveragedXY[m, 1] / 32767 * m_TP_Height);
                // The constant 1 adds the translation term to the fit.
                l_y[(m + (l_NbOfSpots * 2))] = 1;

                m++;
            }

            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < l_NbOfSpots; j++)
                {
                    // l_a becomes the N×3 design matrix whose columns are measured X, measured Y
                    // and 1.
                    l_a[j, i] = l_y[(i * l_NbOfSpots + j)];
                }
            }
            for (j = 0; j < 3; j++)
            {
                for (i = 0; i < 3; i++)
                {
                    // l_b is AᵀA stored flat at i + j*3; because it is symmetric, the order of the
                    // indices does not change the values.
                    l_b[(i + j * 3)] = 0;
                    for (k = 0; k < l_NbOfSpots; k++)
                    {
                        l_b[(i + j * 3)] = (l_b[(i + j * 3)] + (l_y[(k + j * l_NbOfSpots)] * l_a[k, i]));
                    }
                }
            }
            if (!inverseMatrix(l_b, l_invb, 3))
            {
                l_Result = false;
            }
            else
            {
                // l_at holds B⁻¹Aᵀ, the least-squares pseudo-inverse, with one column per spot.
                for (j = 0; j < l_NbOfSpots; j++)
                {
                    for (i = 0; i < 3; i++)
                    {
                        l_at[i, j] = 0;
                        for (k = 0; k < 3; k++)
                        {
                            l_at[i, j] = (l_at[i, j] + (l_a[j, k] * l_invb[(i + k * 3)]));
                        }
                    }
                }
                // Row j of the coefficients is the pseudo-inverse applied to the target X
                // coordinates when j is 0 and to the Y coordinates when j is 1.
                for (j = 0; j < 2; j++)
                {
                    for (i = 0; i < 3; i++)
                    {
                        l_coef[j, i] = 0;
                        for (k = 0; k < l_NbOfSpots; k++)
                        {
                            l_coef[j, i] = (l_coef[j, i] + (l_x[(k + (j * l_NbOfSpots))] * l_at[i, k]));
                        }
                    }
                }

                this.AffineA00 = Convert.ToSingle(l_coef[0, 0]);
                this.AffineA01 = Convert.ToSingle(l_coef[0, 1]);
                this.AffineA10 = Convert.ToSingle(l_coef[1, 0]);
                this.AffineA11 = Convert.ToSingle(l_coef[1, 1]);
                // The translation goes back from pixels to the 32767 scale: 5 pixels on an
                // 800-pixel width gives 204.79, which rounds to 205. Values past the Int16 limits
                // are pinned to 32767 or -32768 before Convert.ToInt16 runs.
                l_coef[0, 2] = Convert.ToInt32(((l_coef[0, 2] * 32767) / this.m_TP_Width));
                if (l_coef[0, 2] > 32767)
                {
                    this.OffsetX = 32767;
                }
                else
                {
                    if (l_coef[0, 2] < -32768)
                    {
                        this.OffsetX = -32768;
                    }
                    else
                    {
                        this.OffsetX = Convert.ToInt16(l_coef[0, 2]);
                    }
                }
                l_coef[1, 2] = Convert.ToInt32((l_coef[1, 2] * 32767) / this.m_TP_Height);
                if (l_coef[1, 2] > 32767)
                {
                    this.OffsetY = 32767;
                }
                else
                {
                    if (l_coef[1, 2] < -32768)
                    {
                        this.OffsetY = -32768;
                    }
                    else
                    {
                        this.OffsetY = Convert.ToInt16(l_coef[1, 2]);
                    }
                }
                // The rotation angle in degrees is the arctangent of A10/A11 times the
                // radians-to-degrees factor; when A11 is zero and A10 is not, the ratio is
                // infinite and the angle comes out as ±90.
                this.m_Angle = Convert.ToSingle(57.29577951308232 * Math.Atan((double)this.AffineA10 / (double)this.AffineA11));
                l_Result = true;
            }

            return l_Result;
        }

        /// <summary>
        /// Gauss-Jordan inversion of a matrix stored flat, where the value at m + j*dim is row m,
        /// column j. p_Mat2 starts as the identity and receives every row operation applied to
        /// p_Mat1, so it ends as the inverse, while p_Mat1 is reduced in place and the caller's
        /// array is overwritten.
        /// </summary>
        private bool inverseMatrix(double[] p_Mat1, double[] p_Mat2, int dim)
        {
            Module1.ConsoleShow("PanelShift::inverseMatrix()");

            double[] l_Mat1 = p_Mat1;
            int j, k, m, l;
            double l_a = 0;
            double l_b = 0;

            l = 0;
            for (k = 0; k < dim; k++)
            {
                for (j = 0; j < dim; j++)
                {
                    if (k == j)
                    {
                        p_Mat2[k + j * dim] = 1;
                    }
                    else
                    {
                        p_Mat2[k + j * dim] = 0;
                    }
                }
            }
            for (m = 0; m < dim; m++)
            {
                l_a = l_Mat1[m + m * dim];
                l = 0;
                // A pivot below 1e-9 is repaired by adding the following rows to row m one at a
                // time; if it is still that small, the matrix counts as singular and false is
                // returned.
                while ((Math.Abs(l_a) < 0.000000001) && (m + l + 1 < l_Mat1.Length))
                {
                    l++;
                    for (j = 0; ((j < dim) && (m + l + j * dim < l_Mat1.Length)); j++)
                    {
                        l_Mat1[m + j * dim] = (l_Mat1[m + j * dim] + l_Mat1[m + l + j * dim]);
                        p_Mat2[m + j * dim] = (p_Mat2[m + j * dim] + p_Mat2[m + l + j * dim]);
                    }
                    l_a = l_Mat1[m + m * dim];
                }
                if (Math.Abs(l_a) < 0.000000001)
                {
                    return false;
                }
                // Dividing row m by the pivot makes its diagonal value 1.
                for (j = 0; j < dim; j++)
                {
                    l_Mat1[m + j * dim] = (l_Mat1[m + j * dim] / l_a);
                    p_Mat2[m + j * dim] = (p_Mat2[m + j * dim] / l_a);
                }
                // Each other row k then has l_b times row m subtracted from it, which clears
                // column m everywhere except on the diagonal.
                for (k = 0; k < dim; k++)
                {
                    l_b = l_Mat1[k + m * dim];
                    if (k != m)
                    {
                        for (j = 0; j < dim; j++)
                        {
                            l_Mat1[k + j * dim] = (l_Mat1[k + j * dim] - (l_b * l_Mat1[m + j * dim]));
                            p_Mat2[k + j * dim] = (p_Mat2[k + j * dim] - (l_b * p_Mat2[m + j * dim]));
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles one new-data event: it reads the current touches into a new container and, when
        /// the first touch is valid, records it and draws it.
        /// </summary>
        public unsafe void CatchTouch(object Sender, EventArgs e)
        {
            Module1.ConsoleShow("PanelShift::CatchTouch()");

            TouchesContainer l_Touch = null;
            try
            {
                Brush l_Brush = null;

                l_Touch = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
                m_SelsatiaDevice.ControllerGetTouches(l_Touch);

                l_Brush = new SolidBrush(Color.Yellow);
                if (l_Touch.touches->isValid == 1)
                {
                    // Normalized coordinates are scaled by 32767 and rounded by Convert.ToUInt16:
                    // 0.5 gives 16383.5, which rounds to the even value 16384. The slot index
                    // wraps on the buffer length, so older samples are overwritten.
                    m_ReceivedXY[(m_TouchesReceived % m_ReceivedXY.Length)].X = Convert.ToUInt16((l_Touch.touches->dataX * 32767));
                    m_ReceivedXY[(m_TouchesReceived % m_ReceivedXY.Length)].Y = Convert.ToUInt16((l_Touch.touches->dataY_1 * 32767));
                    m_TouchesReceived++;
                    // A 3×3 yellow dot is drawn at the touch position in panel pixels.
                    m_FullScreen.trackedTouchesGfx.FillRectangle(l_Brush, l_Touch.touches->dataX * m_FullScreen.TrackedTouches.Width - 1, l_Touch.touches->dataY_1 * m_FullScreen.TrackedTouches.Height - 1, 3, 3);
                }
                l_Brush.Dispose();
            }
            finally
            {
                // The finally block disposes the container even when reading the touches throws.
                if (l_Touch != null) l_Touch.Dispose();
            }
        }

        #endregion

        protected override void Dispose(bool p_Disposing)
        {
            if (p_Disposing)
            {
                try
                {
                    ReleaseFullScreen();
                }
                finally
                {
                    // base.Dispose sits in finally so the base cleanup still runs if disposing the
                    // full-screen form throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
