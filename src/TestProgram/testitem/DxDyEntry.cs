using System;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class DxDyEntry : Form
    {
        public double Max_Width, Max_Height, Min_Width, Min_Height;
        public double Input_Width, Input_Height;

        public DxDyEntry(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
