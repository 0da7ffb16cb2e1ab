using System;

namespace testprogram.testitem
{
    public partial class PanelShift
    {
        private int MeasureSpot() { throw new NotImplementedException("issue 7"); }
        private int InverseEdge() { throw new NotImplementedException("issue 7"); }
    }
}
