using System;
using System.Runtime.InteropServices;

namespace UsbHid
{
    public partial class usbHidCommunication
    {
        private unsafe void initClass()
        {
            deviceAttached = false;
            deviceAttachedButBroken = false;
            WriteHandle = (void*)-1;
            ReadHandle = (void*)-1;
            outputBuffer = new byte[outBufLen];
            inputBuffer = new byte[inBufLen];
            threadRunning = false;
            workerThreadState = eWorkerThreadState.idle;
        }

        private static void Sleep(int milliseconds) { Module1.Sleep((uint)milliseconds); }
        private unsafe static void CancelIo(void* handle) { throw new NotImplementedException("issue 3"); }
        private unsafe static void CloseHandle(void* handle) { throw new NotImplementedException("issue 3"); }
        private unsafe static void WaitForSingleObject(void* handle, uint milliseconds) { throw new NotImplementedException("issue 3"); }
        private unsafe static void delete(void* block) { Module1.delete(block); }
        private void usbHidCommunication_Dispose() { AbordThread(); detachUsbDevice(); }
        private void usbWorkerThread() { throw new NotImplementedException("issue 3"); }
        public unsafe void GetIF0Data(void* rawInput) { throw new NotImplementedException("issue 3"); }
        public void RegisterIF0(IntPtr hwnd) { throw new NotImplementedException("issue 3"); }
        public void WakeUp_Device() { throw new NotImplementedException("issue 3"); }
        public unsafe bool read_bytes(byte* buffer, ushort length) { throw new NotImplementedException("issue 3"); }
        public unsafe bool send_bytes_synchronous(byte* buffer, int length) { throw new NotImplementedException("issue 3"); }
        public byte[] hid_get_feature(byte reportId) { throw new NotImplementedException("issue 3"); }
        public bool hid_set_feature(byte[] report) { throw new NotImplementedException("issue 3"); }
        public int getFeatureByteLength() { throw new NotImplementedException("issue 3"); }
    }
}
