using System;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class DeviceParameters : Form
    {
        private ct_device.SelsatiaDevice m_SelsatiaDevice;
        private ct_device.RandomAccessParameter[] m_RandomAccessParameters;

        public DeviceParameters(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            m_SelsatiaDevice = p_SelsatiaDevice;
        }

        // the device's random access parameters, shown by this window
        public void readConfig()
        {
            Module1.ConsoleShow("DeviceParameters::readConfig()");
            m_RandomAccessParameters = m_SelsatiaDevice.RandomAccessParameters;
        }

        public void destroyConfig()
        {
            Module1.ConsoleShow("DeviceParameters::destroyConfig()");
            m_RandomAccessParameters = null;
        }
    }
}
