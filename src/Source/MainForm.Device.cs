using System;

namespace BriteFen
{
    public partial class MainForm
    {
        private bool connectDevice(bool p_ShowMessage) { throw new NotImplementedException("issue 3"); }
        private void function_GetXMLID() { throw new NotImplementedException("issue 3"); }
    }
}
