/*
 * Connects to the device and reads its identity fields. connectDevice starts from default VID/PIDs
 * and overrides them from the test program when it defines a VID or a PID, or else from the
 * preferences file. It stores the chosen IDs in the device parameters and registers the window for
 * HID interface notifications the first time only. It then searches both HID interfaces and
 * reports success only when both are attached. function_GetXMLID opens random-access parameters,
 * reads two 4-byte values, and fills or clears the four text boxes. It closes the parameters again
 * on both the success and the failure path.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class MainForm
    {
        #region connectDevice
        // Opens the touch and custom interfaces of the device whose VID/PID the test program
        // ("Customer PID/VID"), the preferences file or the defaults give.
        private unsafe bool connectDevice(bool p_ShowMessage)
        {
            ushort usbvid;
            ushort usbpid;
            ushort usbpid_DBG;
            string filePath = null;
            StreamReader streamReader = null;

            Module1.ConsoleShow("MainForm::connectDevice()");

            // DUT_UNKNOW_0x0a45_0x7660_0x7661
            usbvid = 0x0A45;
            // These defaults stay in use when the test program defines no IDs and the preferences
            // file is absent. The preferences file never changes the debug PID.
            usbpid = 0x7660;
            usbpid_DBG = 0x7661;

            this.m_TestProgram.getPIDVID();
            // One nonzero value is enough to take all three IDs from the test program, each cast
            // to ushort. For example, VID 0 with PID 0x1234 yields usbvid 0.
            if (this.m_TestProgram.m_DefinedVID != 0 || this.m_TestProgram.m_DefinedPID != 0)
            {
                usbvid = (ushort)this.m_TestProgram.m_DefinedVID;
                usbpid = (ushort)this.m_TestProgram.m_DefinedPID;
                usbpid_DBG = (ushort)this.m_TestProgram.m_DefinedPID_DBG;
            }
            else
            {
                // the file writePidVidToFile writes: PID, then VID
                string commonApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // The file sits under the all-users application data folder, in two nested
                // subfolders.
                commonApplicationData += "\\AlraVel";
                commonApplicationData += "\\SelsaTia GUI";
                filePath = commonApplicationData + "\\my_preferences";

                if (File.Exists(filePath))
                {
                    streamReader = new StreamReader(filePath);
                    // Each line is parsed as a decimal number and then cast to ushort, so "30304"
                    // gives 0x7660 and 65537 truncates to 1. A missing line reads as null, which
                    // Convert.ToUInt32 turns into 0.
                    usbpid = (ushort)Convert.ToUInt32(streamReader.ReadLine());
                    usbvid = (ushort)Convert.ToUInt32(streamReader.ReadLine());
                    streamReader.Close();
                }
            }

            // The IDs are stored in the device parameters before either interface is searched
            // below.
            this.m_SelsatiaDevice.m_Parameters.setMyUsbVid(usbvid);
            this.m_SelsatiaDevice.m_Parameters.setMyUsbPid(usbpid);
            this.m_SelsatiaDevice.m_Parameters.setMyUsbPid_DBG(usbpid_DBG);

            // arrival and removal of HID interfaces come as WM_DEVICECHANGE
            if (this.connect_first_time)
            {
                _DEV_BROADCAST_DEVICEINTERFACE_W notificationFilter;
                // The size counts the managed struct with a single name character, which suits a
                // filter whose name is empty.
                notificationFilter.dbcc_size = (uint)sizeof(_DEV_BROADCAST_DEVICEINTERFACE_W);
                notificationFilter.dbcc_devicetype = 5;    // DBT_DEVTYP_DEVICEINTERFACE
                notificationFilter.dbcc_reserved = 0;
                notificationFilter.dbcc_name = '\0';
                // The HID class GUID limits the notifications to HID device interfaces.
                Module1.HidD_GetHidGuid(&notificationFilter.dbcc_classguid);
                // The returned notification handle is not kept. Flag 0 means the first argument is
                // a window handle.
                Module1.RegisterDeviceNotificationUM(this.Handle.ToPointer(), &notificationFilter, 0);    // DEVICE_NOTIFY_WINDOW_HANDLE
                this.connect_first_time = false;
            }

            // Both interfaces are searched with the same three IDs.
            this.m_SelsatiaDevice.m_HidTouch.findTargetDevice(usbvid, usbpid, usbpid_DBG);
            this.m_SelsatiaDevice.m_HidCustom.findTargetDevice(usbvid, usbpid, usbpid_DBG);

            // One attached interface alone still counts as not connected.
            if (this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached() &&
                this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached())
            {
                return true;
            }

            if (p_ShowMessage)
            {
                // The message shows the VID and the normal PID as four hex digits, but not the
                // debug PID.
                MessageBox.Show("No SelsaTia device connected (VID=0x" + usbvid.ToString("X4") + ", PID=0x" + usbpid.ToString("X4") + ") !", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return false;
        }
        #endregion

        #region function_GetXMLID
        // the IDs of the device: SN and HW (identity), XMLS_ID1 and XMLS_ID2 (parameters, random access)
        private void function_GetXMLID()
        {
            byte[] xmlsId1 = new byte[4];
            byte[] xmlsId2 = new byte[4];

            Module1.ConsoleShow("MainForm::function_GetXMLID()");

            // Opened before the reads and closed at the end of the method on both branches.
            this.m_SelsatiaDevice.openRandomAccessParameters();

            // The two IDs are 4 bytes each, at addresses 0x20 and 0x24. If the first read fails,
            // the second is skipped.
            if (this.m_SelsatiaDevice.readRandomAccessParameter(0x0020, xmlsId1) &&
                this.m_SelsatiaDevice.readRandomAccessParameter(0x0024, xmlsId2))
            {
                // The serial number and hardware ID come from the device object, and are shown
                // only when both reads succeed.
                this.m_SerialNumber = this.m_SelsatiaDevice.serialNo.ToString("X8");
                this.m_HardwareId = (int)this.m_SelsatiaDevice.hardwareId;
                this.textBox_SN.Text = this.m_SerialNumber;
                this.textBox_HWID.Text = this.m_HardwareId.ToString("X8");
                // 32 bit, big endian
                this.textBox_XmlID1.Text = ((uint)(xmlsId1[0] << 24 | xmlsId1[1] << 16 | xmlsId1[2] << 8 | xmlsId1[3])).ToString("X8");
                // The same byte order applies to the second ID: bytes 0x12 0x34 0x56 0x78 give
                // "12345678".
                this.textBox_XmlID2.Text = ((uint)(xmlsId2[0] << 24 | xmlsId2[1] << 16 | xmlsId2[2] << 8 | xmlsId2[3])).ToString("X8");
            }
            else
            {
                // Clearing all four boxes keeps values from an earlier device from staying on
                // screen.
                this.textBox_SN.Text = "";
                this.textBox_HWID.Text = "";
                this.textBox_XmlID1.Text = "";
                this.textBox_XmlID2.Text = "";
            }
            // Refresh repaints each box at once rather than waiting for the next paint message.
            this.textBox_SN.Refresh();
            this.textBox_HWID.Refresh();
            this.textBox_XmlID1.Refresh();
            this.textBox_XmlID2.Refresh();

            this.m_SelsatiaDevice.closeRandomAccessParameters();
        }
        #endregion
    }
}
