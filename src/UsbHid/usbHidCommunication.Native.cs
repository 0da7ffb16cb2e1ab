/*
 * Talks to one interface of a HID device through the Windows SetupAPI, HID and raw input
 * functions. findTargetDevice enumerates the present HID interfaces, picks the matching one and
 * opens ReadHandle and WriteHandle; the other device members check deviceAttached first. Input
 * reports reach a bounded queue from two producers: usbWorkerThread, which reads ReadHandle, and
 * GetIF0Data, which handles WM_INPUT. read_bytes takes reports oldest first. The queue is locked
 * on itself, and the Pulse in queueInputReport wakes a reader waiting in read_bytes. Output
 * reports go out through WriteFile and feature reports through HidD_GetFeature and
 * HidD_SetFeature, all on WriteHandle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace UsbHid
{
    public partial class usbHidCommunication
    {
        /// <summary>
        /// These SetupDiGetClassDevs flags list only present devices, enumerated by interface
        /// class.
        /// </summary>
        private const uint DIGCF_PRESENT = 0x00000002;
        private const uint DIGCF_DEVICEINTERFACE = 0x00000010;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// RID_INPUT asks GetRawInputData for the header and the data. RIM_TYPEHID is the header's
        /// dwType for HID input. RIDEV_INPUTSINK delivers input even when the target window is not
        /// in the foreground.
        /// </summary>
        private const uint RID_INPUT = 0x10000003;
        private const uint RIM_TYPEHID = 2;
        private const uint RIDEV_INPUTSINK = 0x00000100;
        /// <summary>
        /// The sizes add up as 4 + 4 + 8 + 8 bytes, and the RAWHID part of a raw input block starts
        /// at this offset.
        /// </summary>
        private const uint RAWINPUTHEADER_SIZE = 24;   // 64-bit RAWINPUTHEADER {dwType, dwSize, hDevice, wParam}
        private const int INPUT_REPORTS_MAX = 512;     // as the HID driver's ring buffer
        /// <summary>
        /// The number of milliseconds read_bytes waits for a report when the queue is empty.
        /// </summary>
        private const int READ_TIMEOUT = 100;

        /// <summary>
        /// Stays zero until a device is attached; while it is zero, hid_get_feature returns its
        /// 2-byte failure array.
        /// </summary>
        private int featureBufLen;
        private Queue<byte[]> m_InputReports;

        private unsafe void initClass()
        {
            deviceAttached = false;
            deviceAttachedButBroken = false;
            // -1 is the invalid handle value and marks a handle that is not open.
            WriteHandle = (void*)-1;
            ReadHandle = (void*)-1;
            outputBuffer = new byte[outBufLen];
            inputBuffer = new byte[inBufLen];
            threadRunning = false;
            workerThreadState = eWorkerThreadState.idle;
            featureBufLen = 0;
            m_InputReports = new Queue<byte[]>();
        }

        private static void Sleep(int milliseconds) { Module1.Sleep((uint)milliseconds); }
        private unsafe static void CancelIo(void* handle) { Module1.CancelIo(handle); }
        private unsafe static void CloseHandle(void* handle) { Module1.CloseHandle(handle); }
        private unsafe static void WaitForSingleObject(void* handle, uint milliseconds) { Module1.WaitForSingleObject(handle, milliseconds); }
        private unsafe static void delete(void* block) { Module1.delete(block); }
        /// <summary>
        /// The worker thread, which reads from ReadHandle, is stopped before the device is
        /// detached.
        /// </summary>
        private void usbHidCommunication_Dispose() { AbortThread(); detachUsbDevice(); }

        #region Attach
        // Finds interface iInterface (of the nInterface ones) of the device with this VID and PID (or debug PID),
        // opens it for reading and writing and takes its report lengths.
        public unsafe Boolean findTargetDevice(UInt16 p_Vid, UInt16 p_Pid, UInt16 p_Pid_DBG)
        {
            _GUID hidGuid;
            void* deviceInfoSet;
            _SP_DEVICE_INTERFACE_DATA deviceInterfaceData;
            _HIDD_ATTRIBUTES attributes;
            uint requiredSize = 0;
            uint memberIndex = 0;
            int matching = 0;
            uint* preparsedData = null;
            HIDP_CAPS caps;

            Module1.ConsoleShow("usbHidCommunication::findTargetDevice()");

            // An attached device is kept, so a second call opens nothing.
            if (deviceAttached == true)
            {
                return true;
            }

            Module1.HidD_GetHidGuid(&hidGuid);
            deviceInfoSet = Module1.SetupDiGetClassDevsUM(&hidGuid, null, null, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if (deviceInfoSet == (void*)-1)
            {
                return false;
            }

            // cbSize must hold the structure's size before enumeration fills it.
            deviceInterfaceData.cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DATA);
            // The loop ends as soon as an interface is attached, or when enumeration reports no
            // more interfaces.
            while (deviceAttached == false &&
                   Module1.SetupDiEnumDeviceInterfacesUM(deviceInfoSet, null, &hidGuid, memberIndex, &deviceInterfaceData) != 0)
            {
                memberIndex++;

                // This first call, made with no buffer, only yields requiredSize for the detail
                // data.
                Module1.SetupDiGetDeviceInterfaceDetailUM(deviceInfoSet, &deviceInterfaceData, null, 0, &requiredSize, null);
                DetailedInterfaceDataStructure = (_SP_DEVICE_INTERFACE_DETAIL_DATA_W*)Module1.@new(requiredSize);
                // cbSize takes the size of the fixed structure, not requiredSize, as
                // SetupDiGetDeviceInterfaceDetail expects.
                DetailedInterfaceDataStructure->cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DETAIL_DATA_W);

                if (Module1.SetupDiGetDeviceInterfaceDetailUM(deviceInfoSet, &deviceInterfaceData, DetailedInterfaceDataStructure, requiredSize, null, null) != 0)
                {
                    char* devicePath = &DetailedInterfaceDataStructure->DevicePath;

                    // ReadHandle is opened first only to read the attributes, and it is closed
                    // again below unless this interface is attached.
                    ReadHandle = Module1.CreateFile(devicePath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, null, OPEN_EXISTING, 0, null);
                    if (ReadHandle != (void*)-1)
                    {
                        attributes.Size = (uint)sizeof(_HIDD_ATTRIBUTES);
                        if (Module1.HidD_GetAttributes(ReadHandle, &attributes) != 0 && attributes.VendorID == p_Vid &&
                            (attributes.ProductID == p_Pid || attributes.ProductID == p_Pid_DBG))
                        {
                            // the device's interfaces come nInterface at a time
                            if ((matching % nInterface) == iInterface)
                            {
                                // matching counts the interfaces with the wanted VID and PID, so
                                // with nInterface 3 and iInterface 1 the second match (matching 1)
                                // is taken. WriteHandle is a second handle on the same path, used
                                // for output and feature reports.
                                WriteHandle = Module1.CreateFile(devicePath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, null, OPEN_EXISTING, 0, null);
                                if (WriteHandle != (void*)-1 && Module1.HidD_GetPreparsedDataUM(WriteHandle, &preparsedData) != 0)
                                {
                                    // The report lengths are taken from the caps before the
                                    // preparsed data is freed.
                                    Module1.HidP_GetCapsUM(preparsedData, &caps);
                                    Module1.HidD_FreePreparsedData((uint**)preparsedData);

                                    setInBufLen(caps.InputReportByteLength);
                                    setOutBufLen(caps.OutputReportByteLength);
                                    featureBufLen = caps.FeatureReportByteLength;

                                    // Reports left over from an earlier attachment are dropped.
                                    lock (m_InputReports)
                                    {
                                        m_InputReports.Clear();
                                    }
                                    deviceAttached = true;
                                    deviceAttachedButBroken = false;
                                    // continue skips closing ReadHandle and freeing
                                    // DetailedInterfaceDataStructure, which stays assigned; the
                                    // loop then ends because deviceAttached is true.
                                    continue;
                                }
                                // When opening fails here, the interface still counts in matching,
                                // its ReadHandle is closed and the search goes on.
                                CloseHandle(WriteHandle); WriteHandle = (void*)-1;
                            }
                            matching++;
                        }
                        CloseHandle(ReadHandle); ReadHandle = (void*)-1;
                    }
                }

                // The detail buffer is freed for each interface that was not attached.
                delete(DetailedInterfaceDataStructure);
                DetailedInterfaceDataStructure = null;
            }

            // The device information list is destroyed whether or not a device was found.
            Module1.SetupDiDestroyDeviceInfoListUM(deviceInfoSet);

            return deviceAttached;
        }
        #endregion

        #region Input reports
        // the input reports are kept in order, the oldest dropped when full
        private void queueInputReport(byte[] report)
        {
            lock (m_InputReports)
            {
                // With 512 reports queued, the 513th evicts the oldest, so a slow reader loses the
                // earliest reports, not the newest.
                if (m_InputReports.Count >= INPUT_REPORTS_MAX)
                {
                    m_InputReports.Dequeue();
                }
                m_InputReports.Enqueue(report);
                // Wakes one reader waiting in read_bytes.
                Monitor.Pulse(m_InputReports);
            }
        }

        // reads the input reports of the interface while streaming
        private unsafe void usbWorkerThread()
        {
            uint bytesRead = 0;
            int success;

            Module1.ConsoleShow("usbHidCommunication::usbWorkerThread()");

            while (threadRunning == true)
            {
                // inputBuffer stays pinned during the synchronous ReadFile, which has no
                // OVERLAPPED structure and so blocks until a report arrives or the read fails.
                fixed (byte* buffer = inputBuffer)
                {
                    success = Module1.ReadFile(ReadHandle, buffer, (uint)inBufLen, &bytesRead, null);
                }

                // A failed or empty read is not queued, and the 10 ms sleep keeps a failing handle
                // from spinning the loop.
                if (success != 0 && bytesRead > 0)
                {
                    // A copy is queued because the next ReadFile reuses inputBuffer.
                    byte[] report = new byte[bytesRead];
                    Array.Copy(inputBuffer, report, (int)bytesRead);
                    queueInputReport(report);
                    m_bytesRead += bytesRead;
                    raise_EventNewData(this, EventArgs.Empty);
                }
                else
                {
                    Sleep(10);
                }

                // threadPeriod adds a fixed pause after every read, which limits the read rate.
                if (threadPeriod > 0)
                {
                    Sleep((int)threadPeriod);
                }
            }
        }

        // WM_INPUT: the touch reports of the raw input
        public unsafe void GetIF0Data(void* rawInput)
        {
            uint size = 0;
            byte* rawData;

            // This first call, made with no buffer, only reports the needed size in size.
            Module1.GetRawInputDataUM((HRAWINPUT__*)rawInput, RID_INPUT, null, &size, RAWINPUTHEADER_SIZE);
            if (size == 0)
            {
                return;
            }

            rawData = (byte*)Module1.@new(size);

            // The data is used only when the whole block was copied and its header marks HID
            // input.
            if (Module1.GetRawInputDataUM((HRAWINPUT__*)rawInput, RID_INPUT, rawData, &size, RAWINPUTHEADER_SIZE) == size &&
                *(uint*)rawData == RIM_TYPEHID)
            {
                // RAWHID: dwSizeHid, dwCount, bRawData
                uint sizeHid = *(uint*)(rawData + RAWINPUTHEADER_SIZE);
                uint count = *(uint*)(rawData + RAWINPUTHEADER_SIZE + 4);

                for (uint i = 0; i < count; i++)
                {
                    byte[] report = new byte[sizeHid];
                    // Report i starts after the 24-byte header and the two 4-byte counts: with
                    // sizeHid 64, report 2 starts at 24 + 8 + 128 = 160.
                    Marshal.Copy((IntPtr)(rawData + RAWINPUTHEADER_SIZE + 8 + i * sizeHid), report, 0, (int)sizeHid);
                    queueInputReport(report);
                    m_bytesRead += sizeHid;
                }
                // One event is raised per WM_INPUT, however many reports it carried.
                raise_EventNewData(this, EventArgs.Empty);
            }

            // The buffer is freed whether or not the data was used.
            delete(rawData);
        }

        // the touch reports come as raw input (WM_INPUT) to this window
        public unsafe void RegisterIF0(IntPtr hwnd)
        {
            tagRAWINPUTDEVICE rawInputDevice;

            Module1.ConsoleShow("usbHidCommunication::RegisterIF0()");

            rawInputDevice.usUsagePage = 0x0D;    // digitizer
            rawInputDevice.usUsage = 0x04;        // touch screen
            rawInputDevice.dwFlags = RIDEV_INPUTSINK;
            rawInputDevice.hwndTarget = hwnd;

            // Registers the single entry for the touch screen usage, so WM_INPUT messages for it
            // reach hwnd.
            Module1.RegisterRawInputDevicesUM(&rawInputDevice, 1, (uint)sizeof(tagRAWINPUTDEVICE));
        }

        // takes the oldest input report
        public unsafe bool read_bytes(byte* buffer, ushort length)
        {
            byte[] report = null;

            if (deviceAttached == false)
            {
                return false;
            }

            lock (m_InputReports)
            {
                // Monitor.Wait releases the lock while it waits up to READ_TIMEOUT. Count is
                // checked again afterwards, because the wait may end by timeout with nothing
                // queued.
                if (m_InputReports.Count == 0)
                {
                    Monitor.Wait(m_InputReports, READ_TIMEOUT);
                }
                if (m_InputReports.Count > 0)
                {
                    report = m_InputReports.Dequeue();
                }
            }

            if (report == null)
            {
                return false;
            }

            fixed (byte* p = report)
            {
                // A longer report is cut to length, and a shorter one leaves the rest of buffer
                // untouched.
                Module1.memcpy(buffer, p, (uint)Math.Min(length, report.Length));
            }
            return true;
        }
        #endregion

        #region Output and feature reports
        public unsafe void WakeUp_Device()
        {
            byte wakeUp = 0;

            Module1.ConsoleShow("usbHidCommunication::WakeUp_Device()");

            if (deviceAttached == true)
            {
                // The wake-up is one zero byte, padded with zeros to the output report length.
                send_bytes_synchronous(&wakeUp, 1);
            }
        }

        // one output report, padded to the output length; its answer is read after it: what was
        // queued before (e.g. image samples) is dropped
        public unsafe bool send_bytes_synchronous(byte* buffer, int length)
        {
            uint bytesWritten = 0;
            int success;

            if (deviceAttached == false)
            {
                return false;
            }

            lock (m_InputReports)
            {
                // Clearing the queue before the write means a following read_bytes sees only
                // reports queued after this write.
                m_InputReports.Clear();
            }

            // Zeros pad the report past length, and a longer length is cut to outBufLen.
            Array.Clear(outputBuffer, 0, outBufLen);
            Marshal.Copy((IntPtr)buffer, outputBuffer, 0, Math.Min(length, outBufLen));

            fixed (byte* p = outputBuffer)
            {
                success = Module1.WriteFile(WriteHandle, p, (uint)outBufLen, &bytesWritten, null);
            }

            // Success needs the whole padded report to be written.
            return (success != 0 && bytesWritten == outBufLen);
        }

        // the whole feature report, or 2 bytes when the device does not answer
        public unsafe byte[] hid_get_feature(byte reportId)
        {
            byte[] report;

            if (deviceAttached == true && featureBufLen > 0)
            {
                report = new byte[featureBufLen];
                // HidD_GetFeature takes the report id in the first byte of the buffer.
                report[0] = reportId;

                fixed (byte* p = report)
                {
                    if (Module1.HidD_GetFeature(WriteHandle, p, (uint)featureBufLen) != 0)
                    {
                        return report;
                    }
                }
            }

            // Callers treat a returned length of 2 as failure.
            return new byte[2];
        }

        public unsafe bool hid_set_feature(byte[] report)
        {
            if (deviceAttached == false)
            {
                return false;
            }

            fixed (byte* p = report)
            {
                // The report goes out with its own length; callers size it with
                // getFeatureByteLength.
                return (Module1.HidD_SetFeature(WriteHandle, p, (uint)report.Length) != 0);
            }
        }

        public int getFeatureByteLength()
        {
            return featureBufLen;
        }
        #endregion
    }
}
