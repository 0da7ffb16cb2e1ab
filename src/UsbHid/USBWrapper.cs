/*
 * Manages one USB HID connection through read and write handles, with fixed-length input and
 * output buffers, and can optionally stream data on a background worker thread. The deviceAttached
 * and deviceAttachedButBroken flags gate the thread-start methods and the detach methods.
 * workerThreadState is shared with the worker, and the wait helper polls it. A device is expected
 * to be attached before streaming is started. Detaching cancels pending I/O, closes both handles
 * and resets them to -1, and the broken variant also sets the broken flag. That flag blocks
 * enableStreaming.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace UsbHid
{
    public partial class usbHidCommunication : IDisposable
    {
        /// <summary>
        /// idle is the only state that waitForTheWorkerThreadToBeIdle treats as finished.
        /// </summary>
        enum eWorkerThreadState { write = 1, writeRead = 2, idle = 0 };

        /// <summary>
        /// Windows device-change message and the wParam event codes that handleDeviceChangeMessages
        /// accepts.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVEPENDING = 0x8003;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_CONFIGCHANGED = 0x0018;

        private int nInterface;
        private int iInterface;
        private bool deviceAttached;
        private bool deviceAttachedButBroken;
        /// <summary>
        /// Raw native handles. The detach methods set both to -1 after closing them.
        /// </summary>
        private unsafe void* WriteHandle;
        private unsafe void* ReadHandle;
        private int outBufLen;
        private int inBufLen;
        private byte[] outputBuffer;
        private byte[] inputBuffer;
        private Thread the_usbWorkerThread;
        private bool threadRunning;
        private uint threadPeriod;
        private eWorkerThreadState workerThreadState;
        /// <summary>
        /// Non-zero means data has arrived since the last reset, and isActive reports on that.
        /// </summary>
        private uint m_bytesRead;
        private bool RidRunning;
        public String Real_PID;
        /// <summary>
        /// Native buffer that detachUsbDevice frees when it is non-null.
        /// </summary>
        private unsafe _SP_DEVICE_INTERFACE_DETAIL_DATA_W* DetailedInterfaceDataStructure;
        

        public usbHidCommunication(int iInterface, int nInterface, int outBufLen, int inBufLen, int threadPeriod)
        {
            this.nInterface = nInterface;
            this.iInterface = iInterface;
            this.outBufLen = outBufLen;
            this.inBufLen = inBufLen;
            this.threadPeriod = (uint)threadPeriod;
            m_bytesRead = 0;
            initClass();
        }

        public usbHidCommunication(int iInterface, int nInterface, int outBufLen, int inBufLen)
        {
            this.nInterface = nInterface;
            this.iInterface = iInterface;
            this.outBufLen = outBufLen;
            this.inBufLen = inBufLen;
            this.threadPeriod = 0;
            m_bytesRead = 0;
            initClass();
        }

        /// <summary>
        /// Defaults are interface 0 of 1, 65-byte buffers and a thread period of 0.
        /// </summary>
        public usbHidCommunication()
        {
            this.nInterface = 1;
            this.iInterface = 0;
            this.outBufLen = 65;
            this.inBufLen = 65;
            this.threadPeriod = 0;
            m_bytesRead = 0;
            initClass();
        }

        public Boolean handleDeviceChangeMessages(ref Message m, UInt16 vid, UInt16 pid)
        {
            // Only the message id and wParam decide the result. Any of the four arrival, removal
            // or config-change codes returns true, and every other message returns false.
            if ((m.Msg == WM_DEVICECHANGE) &&
   ((((int)m.WParam == DBT_DEVICEARRIVAL) || ((int)m.WParam == DBT_DEVICEREMOVEPENDING) || ((int)m.WParam == DBT_DEVICEREMOVECOMPLETE) || ((int)m.WParam == DBT_CONFIGCHANGED))))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        public void startRxThread()
        {
            // Does nothing when no device is attached, so the thread is never started against
            // closed handles.
            if (deviceAttached == false)
            {
                return;
            }
            the_usbWorkerThread.Start();
        }

        public event EventHandler EventNewData;

        protected void raise_EventNewData(Object sender, EventArgs e)
        {
            // Copies the delegate to a local first, so a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler EventNewData = this.EventNewData;
            if ((EventNewData != null))
            {
                EventNewData(sender, e);
            }
        }

        public Boolean isActive()
        {
            return this.isActive(false);
        }
     

        public Boolean isActive(Boolean p_Reset)
        {
            if (m_bytesRead > 0)
            {
              
                // With a reset, the next call returns false until more bytes are read.
                if (p_Reset == true)
                {
                    m_bytesRead = 0;
                }
                return true;
            }
            return false;
        }

        public Boolean isDeviceAttached()
        {
            return deviceAttached;
        }
        public Boolean isDeviceBroken()
        {
            return deviceAttachedButBroken;
        }
      
        private Boolean waitForTheWorkerThreadToBeIdle()
        {
            int timeoutCounter = 0;
            // Polls every 5 ms for up to 600 tries, which is about 3 seconds. After that the
            // device is treated as broken.
            while ((workerThreadState != eWorkerThreadState.idle) && timeoutCounter < 600)
            {
                Sleep(5);
                timeoutCounter++;
            }

            if ((workerThreadState != eWorkerThreadState.idle) && timeoutCounter >= 600)
            {
                detachBrokenUsbDevice();
                return false;
            }
            return true;
        }


        public void setInBufLen(int len)
        {
            inBufLen = len;
            // Array.Resize keeps existing bytes up to the new length and zero-fills any growth. A
            // null buffer becomes a new array.
            Array.Resize(ref inputBuffer, len);
        }

        public void setOutBufLen(int len)
        {
            outBufLen = len;
            Array.Resize(ref outputBuffer, len);
        }

        public int getInBufLen()
        {
            return (inBufLen);
        }

        public int getOutBufLen(int len)
        {
            return (outBufLen);
        }

        private void detachBrokenUsbDevice()
        {
            // The guard makes repeated calls no-ops once the device is marked detached.
            if (deviceAttached == true)
            {
                deviceAttached = false;
                // Setting the broken flag stops enableStreaming from restarting the thread until
                // the flag is cleared.
                deviceAttachedButBroken = true;

                unsafe
                {
                    CancelIo(WriteHandle);
                    CancelIo(ReadHandle);

                    // close the handles
                    CloseHandle(WriteHandle); WriteHandle = (void*)-1;
                    CloseHandle(ReadHandle); ReadHandle = (void*)-1;
                }
            }
        }

        public void detachUsbDevice()
        {
            if (deviceAttached == true)
            {
                deviceAttached = false;
                deviceAttachedButBroken = false;

                unsafe
                {
                    CancelIo(WriteHandle);
                    CancelIo(ReadHandle);
                    // Waits up to 100 ms on each handle after cancelling, before the handles are
                    // closed.
                    WaitForSingleObject((ReadHandle), 100);
                    WaitForSingleObject((WriteHandle), 100);

                    // close the handles
                    CloseHandle(WriteHandle); WriteHandle = (void*)-1;
                    CloseHandle(ReadHandle); ReadHandle = (void*)-1;
                    if (DetailedInterfaceDataStructure != null)
                    {
                        delete(DetailedInterfaceDataStructure);
                    }
                }
            }
        }
        public void stopRxThread()
        {
            unsafe
            {
                // Only cancels pending reads and pauses 10 ms; threadRunning is left unchanged.
                CancelIo(ReadHandle);
            }
            System.Threading.Thread.Sleep(10);
        }
      

#region IDisposable Members

        public uint ThreadPeriod
        {
            get { return this.threadPeriod; }
            set { threadPeriod = value; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup runs only on the explicit Dispose path, not from a finalizer.
                usbHidCommunication_Dispose();
            }

        }

        public void AbortThread()
        {
            if (threadRunning == true)
            {
                // Clears the flag first, so enableStreaming can later create a fresh thread.
                threadRunning = false;
                the_usbWorkerThread.Abort();
            }
        }
        public void enableStreaming()
        {
            if ((threadRunning == false) && (deviceAttached == true) && (deviceAttachedButBroken == false))
            {
                threadRunning = true;
                // A new Thread object is created each time because a started thread cannot be
                // started again.
                the_usbWorkerThread = new Thread(usbWorkerThread);
                the_usbWorkerThread.Start();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

      
#endregion
    }
}
