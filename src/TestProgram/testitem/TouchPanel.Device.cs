using System;

namespace testprogram.testitem
{
    public partial class TouchPanel
    {
        private int GetXYData() { throw new NotImplementedException("issue 7"); }
        private int Ctrl_AutoCal(bool p_Flash) { throw new NotImplementedException("issue 7"); }
        private int Ctrl_DxDy(short p_Dx, short p_Dy) { throw new NotImplementedException("issue 7"); }
    }
}
