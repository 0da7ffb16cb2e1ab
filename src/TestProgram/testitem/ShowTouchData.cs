using System;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class ShowTouchData : Form
    {
        public bool m_Display;
        public int m_ShowData;
        public int m_ShowType;
        public int m_ShowRange;
        public double m_reg_max, m_reg_min, m_reg_mean, m_reg_std;
        public int[] m_finger_X_End, m_finger_Y_End;
        public uint m_TimeStamp16_End, m_TimeStamp32_End;
        public double m_TimeStampSec_End;

        public ShowTouchData(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            throw new NotImplementedException("issue 7");
        }

        public void PreSetEnv()
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
