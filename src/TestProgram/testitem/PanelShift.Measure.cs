/*
 * Measures where the touch panel reports touches on a set of target spots, derives an affine
 * correction from them and writes it into the device's calibration parameters; it also reports how
 * far the stored calibration shifts the four screen corners. MeasureSpot picks the spot set
 * through getPoint and getSpots and, unless the corner set is chosen, turns the device's
 * calibration off and shows a full screen target form. It then runs one startSequence per spot and
 * averages the returned touches into m_AveragedXY. computeCoefficients fills the Affine and Offset
 * members, which are scaled to 4096 = 1.0, written with writeParameter and optionally stored to
 * flash. InverseEdge reads the same parameter block back and inverts it, and both methods return
 * 100 on success and 999 with m_ErrorCode set on failure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ct_device;
using BriteFen;

namespace testprogram.testitem
{
    public partial class PanelShift
    {
        // Parameter memory of the calibration: CALIBRATION_A[3], CALIBRATION_B[3] (16 bit: [0], [1]
        // factors, 4096 = 1.0, [2] offset in 0..32767 units), and CALIBRATION_EN (0: not applied)
        private const ushort CALIBRATION_A = 0x0210;
        /// <summary>
        /// CALIBRATION_B starts right after the three 2-byte words of CALIBRATION_A (0x0210 + 6),
        /// and CALIBRATION_EN right after those of CALIBRATION_B, so InverseEdge can read all seven
        /// words as one 14-byte block.
        /// </summary>
        private const ushort CALIBRATION_B = 0x0216;
        private const ushort CALIBRATION_EN = 0x021C;

        // Spots as l_Point gives them (0: 3, 1: 5, 2: 9, 4: the four edge corners), in 0..32767 units
        private Point[] getSpots(UInt16 p_Point)
        {
            // 3277, 16384 and 29490 lie at about one tenth, one half and nine tenths of the
            // 0..32768 range, so the 3, 5 and 9 spot sets keep a margin from the panel edges; any
            // p_Point other than 1, 2 or 4, including 0, gives the 3 spot set.
            int l_Lo = 3277, l_Mid = 16384, l_Hi = 29490;
            if (p_Point == 1)
                return new Point[] { new Point(l_Lo, l_Lo), new Point(l_Hi, l_Lo), new Point(l_Hi, l_Hi), new Point(l_Lo, l_Hi), new Point(l_Mid, l_Mid) };
            if (p_Point == 2)
                return new Point[] { new Point(l_Lo, l_Lo), new Point(l_Mid, l_Lo), new Point(l_Hi, l_Lo), new Point(l_Lo, l_Mid), new Point(l_Mid, l_Mid), new Point(l_Hi, l_Mid), new Point(l_Lo, l_Hi), new Point(l_Mid, l_Hi), new Point(l_Hi, l_Hi) };
            // The corner set has no margin and comes in the order (0,0), (32767,0), (32767,32767),
            // (0,32767); the index table in InverseEdge relies on that order.
            if (p_Point == 4)
                return new Point[] { new Point(0, 0), new Point(32767, 0), new Point(32767, 32767), new Point(0, 32767) };
            return new Point[] { new Point(l_Lo, l_Lo), new Point(l_Hi, l_Lo), new Point(l_Mid, l_Hi) };
        }

        /// <summary>
        /// With m_SubType 0 the spot set is the number held in m_StrValue, and an empty m_StrValue
        /// gives 0, the 3 spot set; every other sub type uses the corner set 4.
        /// </summary>
        private UInt16 getPoint()
        {
            UInt16 l_Point = 0;
            if (m_SubType == 0)
            {
                if (m_StrValue.Length > 0)
                    l_Point = (UInt16)Convert.ToInt16(m_StrValue);
            }
            else
            {
                l_Point = 4;
            }
            return l_Point;
        }

        /// <summary>
        /// Writes one 2-byte parameter. p_Value is cast to UInt16 before being written as 4 hex
        /// digits, so a negative factor is stored in two's complement: -23 becomes 0xFFE9, which
        /// InverseEdge reads back as a signed short. Returns the device's write result.
        /// </summary>
        private bool writeParameter(string p_Name, ushort p_Address, int p_Value)
        {
            RandomAccessParameter l_Param = new RandomAccessParameter(p_Name, p_Name, "Calibration", "", p_Address, 1, 2, "0x" + ((UInt16)p_Value).ToString("X4"));
            return m_SelsatiaDevice.writeRandomAccessParameter(l_Param);
        }

        private int MeasureSpot()
        {
            UInt16 l_Point;
            TouchesContainer l_Old;
            int l_Count;
            double l_SumX, l_SumY;
            int l_FactorA1, l_FactorB0;
            Byte[] l_Enable = null;    // CALIBRATION_EN as the measure found it, put back when it fails
            string strMsg = null;

            Module1.ConsoleShow("PanelShift::MeasureSpot()");

            l_Point = getPoint();
            // GetSystemMetrics 0 and 1 give the primary screen's width and height in pixels; they
            // are kept in fields because the factor scaling after the measure needs them.
            m_TP_Width = Module1.GetSystemMetrics(0);
            m_TP_Height = Module1.GetSystemMetrics(1);
            m_TargetedXY = getSpots(l_Point);
            // One buffer of m_NbOfTouchPerSpot points is reused for every spot, while m_AveragedXY
            // keeps one X, Y row per target spot.
            m_ReceivedXY = new Point[m_NbOfTouchPerSpot];
            m_AveragedXY = new double[m_TargetedXY.Length, 2];
            m_TestCanceled = false;
            m_SelsatiaDevice.openRandomAccessParameters();

            // With the corner set the calibration is not turned off and no form is shown, so
            // l_Enable stays null and the failure exits below have nothing to restore.
            if (l_Point != 4)
            {
                // the touches are measured without the calibration of the device
                l_Enable = new Byte[2];
                // The two bytes are the big-endian word of CALIBRATION_EN. They are put back as
                // (l_Enable[0] << 8) | l_Enable[1] on cancel, on a spot without touches and when
                // the coefficients cannot be computed.
                m_SelsatiaDevice.readRandomAccessParameter(CALIBRATION_EN, l_Enable);
                if (!writeParameter("CALIBRATION_EN", CALIBRATION_EN, 0))
                {
                    m_Console += "Write to device RAM fail." + Environment.NewLine;
                    m_ErrorCode = 1008;
                    m_ErrorMsg = "Write RAM Error";
                    return 999;
                }
                // The form covers the whole screen from (0,0), and Esc on it calls stopSequence;
                // DoEvents lets it paint before the queued touches are drained.
                m_FullScreen = new FullScreen(m_TP_Width, m_TP_Height, true);
                m_FullScreen.StartPosition = FormStartPosition.Manual;
                m_FullScreen.Location = new Point(0, 0);
                m_FullScreen.EventCatchEsc += new EventHandler(stopSequence);
                m_FullScreen.Show();
                m_FullScreen.BringToFront();
                Application.DoEvents();
                // the touches queued before are old: read them all first
                l_Old = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
                // ControllerGetTouches is called until it returns false and its touches are thrown
                // away, so touches made before the form appeared do not count for the first spot.
                while (m_SelsatiaDevice.ControllerGetTouches(l_Old)) { }
                l_Old.Dispose();
            }

            // m_SpotIndex is a field, and its value after the loop tells whether every spot was
            // measured: a break leaves it below m_TargetedXY.Length.
            for (m_SpotIndex = 0; m_SpotIndex < m_TargetedXY.Length; m_SpotIndex++)
            {
                m_SequenceFinished = false;
                // The lines after this call read m_TestCanceled, m_TouchesReceived and
                // m_ReceivedXY, so the sequence of this spot has to be over when startSequence
                // returns.
                startSequence(m_SpotIndex);
                if (m_TestCanceled)
                    break;
                // m_TouchesReceived can exceed the buffer, so only the first m_ReceivedXY.Length
                // touches are averaged; zero touches stops the measure, which is reported below as
                // error 1009.
                l_Count = Math.Min((int)m_TouchesReceived, m_ReceivedXY.Length);
                if (l_Count == 0)
                {
                    break;
                }
                l_SumX = 0;
                l_SumY = 0;
                for (int i = 0; i < l_Count; i++)
                {
                    l_SumX += m_ReceivedXY[i].X;
                    l_SumY += m_ReceivedXY[i].Y;
                }
                // A plain mean of the touches: X values 100, 110 and 120 give 110.0.
                m_AveragedXY[m_SpotIndex, 0] = l_SumX / l_Count;
                m_AveragedXY[m_SpotIndex, 1] = l_SumY / l_Count;
                strMsg = "Spot[" + (m_SpotIndex + 1) + "]: Target=(" + m_TargetedXY[m_SpotIndex].X + ", " + m_TargetedXY[m_SpotIndex].Y + "), Touch=(" + m_AveragedXY[m_SpotIndex, 0].ToString("F1") + ", " + m_AveragedXY[m_SpotIndex, 1].ToString("F1") + "), Touches=" + m_TouchesReceived + Environment.NewLine;
                m_Console += strMsg;
                m_LogContent += strMsg;
                SetProgress(1, 0);
            }

            // The form is closed on every path out of the loop, before any result is judged; with
            // the corner set none was created here, so m_FullScreen may be null.
            if (m_FullScreen != null && !m_FullScreen.IsDisposed)
            {
                m_FullScreen.Close();
            }

            // Cancel is tested before the spot count because a cancel also leaves m_SpotIndex
            // short of the number of spots.
            if (m_TestCanceled)
            {
                m_Console += "User cancel action, panel shift is fail." + Environment.NewLine;
                m_ErrorCode = (uint)VelvoTec.eError.enERROR_CAL_BREAK;
                m_ErrorMsg = "User Cancel Action";
                if (l_Enable != null) writeParameter("CALIBRATION_EN", CALIBRATION_EN, (l_Enable[0] << 8) | l_Enable[1]);
                return 999;
            }
            if (m_SpotIndex < m_TargetedXY.Length)
            {
                m_Console += "No touch received on spot " + (m_SpotIndex + 1) + "." + Environment.NewLine;
                m_ErrorCode = 1009;
                m_ErrorMsg = "No Touch Received";
                if (l_Enable != null) writeParameter("CALIBRATION_EN", CALIBRATION_EN, (l_Enable[0] << 8) | l_Enable[1]);
                return 999;
            }
            if (!computeCoefficients())
            {
                m_Console += "The coefficients can not be computed." + Environment.NewLine;
                m_ErrorCode = 1010;
                m_ErrorMsg = "Compute Coefficients Error";
                if (l_Enable != null) writeParameter("CALIBRATION_EN", CALIBRATION_EN, (l_Enable[0] << 8) | l_Enable[1]);
                return 999;
            }

            strMsg = "AffineA00=" + AffineA00.ToString("F4") + ", AffineA01=" + AffineA01.ToString("F4") + ", AffineA10=" + AffineA10.ToString("F4") + ", AffineA11=" + AffineA11.ToString("F4") + Environment.NewLine
                   + "OffsetX=" + OffsetX + ", OffsetY=" + OffsetY + ", Angle=" + m_Angle.ToString("F3") + Environment.NewLine;
            m_Console += strMsg;
            m_LogContent += strMsg;

            // factors in 0..32767 units of both axes
            l_FactorA1 = (int)Math.Round(AffineA01 * m_TP_Height / m_TP_Width * 4096);
            l_FactorB0 = (int)Math.Round(AffineA10 * m_TP_Width / m_TP_Height * 4096);
            // The || chain stops at the first failed write, and CALIBRATION_EN is set to 1 last,
            // so the calibration is enabled only after all six factors and offsets have been
            // written.
            if (!writeParameter("CALIBRATION_A[0]", CALIBRATION_A, (int)Math.Round(AffineA00 * 4096))
                || !writeParameter("CALIBRATION_A[1]", CALIBRATION_A + 2, l_FactorA1)
                || !writeParameter("CALIBRATION_A[2]", CALIBRATION_A + 4, OffsetX)
                || !writeParameter("CALIBRATION_B[0]", CALIBRATION_B, l_FactorB0)
                || !writeParameter("CALIBRATION_B[1]", CALIBRATION_B + 2, (int)Math.Round(AffineA11 * 4096))
                || !writeParameter("CALIBRATION_B[2]", CALIBRATION_B + 4, OffsetY)
                || !writeParameter("CALIBRATION_EN", CALIBRATION_EN, 1))
            {
                m_Console += "Write to device RAM fail." + Environment.NewLine;
                m_ErrorCode = 1008;
                m_ErrorMsg = "Write RAM Error";
                return 999;
            }
            // Only sub type 3 stores the RAM parameters to flash; with the other sub types the new
            // calibration is written to RAM only.
            if (m_SubType == 3)
            {
                if (m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.OPCODE_WRITE_PFLASH) != 0)
                {
                    m_Console += "Write to flash fail." + Environment.NewLine;
                    m_ErrorCode = 1011;
                    m_ErrorMsg = "Write Flash Error";
                    return 999;
                }
            }
            return 100;
        }

        /// <summary>
        /// Reads the stored calibration and, for each screen corner, works out which raw touch the
        /// calibration moves onto that corner, logging the distance as DX and DY in pixels; it
        /// writes nothing to the device.
        /// </summary>
        private int InverseEdge()
        {
            short[] l_A = new short[3];
            short[] l_B = new short[3];
            short l_Enable;
            // 0x021C + 2 - 0x0210 = 14 bytes: A[0..2] in bytes 0..5, B[0..2] in bytes 6..11 and
            // CALIBRATION_EN in bytes 12..13, all as big-endian words.
            Byte[] l_Data = new Byte[CALIBRATION_EN + 2 - CALIBRATION_A];
            double a0, a1, b0, b1, l_Det;
            Point[] l_Corners;
            int[] l_Index = { 0, 1, 3, 2 };    // DX0..DX3 of PSEdgeForm: spots 0, 1, 3, 2
            string strMsg = null;

            Module1.ConsoleShow("PanelShift::InverseEdge()");

            m_TP_Width = Module1.GetSystemMetrics(0);
            m_TP_Height = Module1.GetSystemMetrics(1);
            m_SelsatiaDevice.openRandomAccessParameters();
            if (!m_SelsatiaDevice.readRandomAccessParameter(CALIBRATION_A, l_Data))
            {
                m_Console += "Read device RAM fail." + Environment.NewLine;
                m_ErrorCode = 1008;
                m_ErrorMsg = "Read RAM Error";
                return 999;
            }
            for (int i = 0; i < 3; i++)
            {
                // Each word is cast to short, so 0xFFE9 reads as -23, which undoes the UInt16 cast
                // in writeParameter.
                l_A[i] = (short)((l_Data[2 * i] << 8) | l_Data[2 * i + 1]);
                l_B[i] = (short)((l_Data[6 + 2 * i] << 8) | l_Data[6 + 2 * i + 1]);
            }
            l_Enable = (short)((l_Data[12] << 8) | l_Data[13]);
            // A disabled calibration is treated as the identity with 4096 = 1.0, so every DX and
            // DY comes out as 0.
            if (l_Enable == 0)
            {
                // no calibration: the identity
                l_A[0] = 4096; l_A[1] = 0; l_A[2] = 0;
                l_B[0] = 0; l_B[1] = 4096; l_B[2] = 0;
            }
            strMsg = "CALIBRATION_A[0]=" + l_A[0] + ", CALIBRATION_A[1]=" + l_A[1] + ", CALIBRATION_A[2]=" + l_A[2] + Environment.NewLine
                   + "CALIBRATION_B[0]=" + l_B[0] + ", CALIBRATION_B[1]=" + l_B[1] + ", CALIBRATION_B[2]=" + l_B[2] + Environment.NewLine;
            m_Console += strMsg;
            m_LogContent += strMsg;

            a0 = l_A[0] / 4096.0; a1 = l_A[1] / 4096.0;
            b0 = l_B[0] / 4096.0; b1 = l_B[1] / 4096.0;
            l_Det = a0 * b1 - a1 * b0;
            // The 2 × 2 factor matrix is inverted through its determinant; a determinant below
            // 1e-9, with the factors taken as fractions of 4096, has no usable inverse.
            if (Math.Abs(l_Det) < 0.000000001)
            {
                m_Console += "The coefficients can not be inversed." + Environment.NewLine;
                m_ErrorCode = 1010;
                m_ErrorMsg = "Compute Coefficients Error";
                return 999;
            }
            // the touch (R) that the calibration moves onto each corner (T): DX = R - T in pixels
            l_Corners = getSpots(4);
            for (int i = 0; i < 4; i++)
            {
                Point l_T = l_Corners[l_Index[i]];
                // The calibration maps R to T = M·R + offset, so R = M⁻¹(T − offset). The offset
                // is taken off first, and then the inverse (b1, −a1; −b0, a0) / det is applied.
                double l_TX = l_T.X - l_A[2];
                double l_TY = l_T.Y - l_B[2];
                double l_RX = (b1 * l_TX - a1 * l_TY) / l_Det;
                double l_RY = (-b0 * l_TX + a0 * l_TY) / l_Det;
                // The shift R − T is turned from 0..32768 units into pixels of each axis. With A =
                // (4096, 0, 100), B = (0, 4096, 0) and corner (32767, 0), R.X = 32667, so on a
                // 1920 pixel wide screen DX = −100 × 1920 / 32768 ≈ −5.86.
                strMsg = "DX" + i + "=" + ((l_RX - l_T.X) * m_TP_Width / 32768.0).ToString("F2") + ", DY" + i + "=" + ((l_RY - l_T.Y) * m_TP_Height / 32768.0).ToString("F2") + Environment.NewLine;
                m_Console += strMsg;
                m_LogContent += strMsg;
            }
            // Returns 100 whatever the size of the shifts, since the DX and DY values are only
            // logged.
            return 100;
        }
    }
}
