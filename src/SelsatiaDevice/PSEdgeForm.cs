using System;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class PSEdgeForm : Form
    {
        public bool m_PressEsc;
        public float DX0, DX1, DX2, DX3, DY0, DY1, DY2, DY3;

        public PSEdgeForm(string p_StrValue)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
