using System;

namespace testprogram.testitem
{
    public partial class SetupPIDVID
    {
        private int UpdatePidVid() { throw new NotImplementedException("issue 4"); }
        private int ComparePidVid() { throw new NotImplementedException("issue 4"); }
    }
}
