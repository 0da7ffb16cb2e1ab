using System;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class DeviceParameters : Form
    {
        private ct_device.SelsatiaDevice m_SelsatiaDevice;

        public DeviceParameters(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            m_SelsatiaDevice = p_SelsatiaDevice;
        }

        public void readConfig()
        {
            throw new NotImplementedException("issue 3");
        }

        public void destroyConfig()
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
