/*
 * Keeps the device object handed to the constructor; readConfig and destroyConfig only write their
 * own names to the debug output and do nothing else with it.
 */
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
            Module1.ConsoleShow("DeviceParameters::readConfig()");
        }

        public void destroyConfig()
        {
            Module1.ConsoleShow("DeviceParameters::destroyConfig()");
        }
    }
}
