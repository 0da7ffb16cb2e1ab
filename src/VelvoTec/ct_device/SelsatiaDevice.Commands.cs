using System;
using UsbHid;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        public void ControllerSendCommand(usbHidCommunication p_Hid, int p_Command, int p_Value) { throw new NotImplementedException("issue 3"); }
        public bool rx_usb() { throw new NotImplementedException("issue 3"); }
        public void ResizeArrays() { throw new NotImplementedException("issue 3"); }
        private bool updateImageData() { throw new NotImplementedException("issue 3"); }
    }
}
