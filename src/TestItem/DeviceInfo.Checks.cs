using System;

namespace testprogram.testitem
{
    public partial class DeviceInfo
    {
        private int Check_FWID(uint p_SubType) { throw new NotImplementedException("issue 4"); }
        private int Get_HWSN(uint p_SubType) { throw new NotImplementedException("issue 4"); }
    }
}
