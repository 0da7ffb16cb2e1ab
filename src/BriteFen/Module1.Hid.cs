/*
 * Declares the HID attribute and device-interface broadcast structures in their Windows layouts.
 * Also declares raw-pointer imports from hid.dll and kernel32 that open, read, write, cancel, wait
 * on and close device handles. Every import takes or returns unmanaged pointers, so callers need
 * an unsafe context and memory that does not move during the call. Results come back as plain
 * integers or handles, and no call here throws on failure.
 */
using System;
using System.Runtime.InteropServices;

// Win32 structures of the HID transport, with their Windows layouts.
[StructLayout(LayoutKind.Sequential)]
public struct _HIDD_ATTRIBUTES
{
    /// <summary>
    /// By Windows convention, Size must hold the structure size before HidD_GetAttributes is
    /// called.
    /// </summary>
    public uint Size;
    public ushort VendorID;
    public ushort ProductID;
    public ushort VersionNumber;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct _DEV_BROADCAST_DEVICEINTERFACE_W
{
    public uint dbcc_size;
    public uint dbcc_devicetype;
    public uint dbcc_reserved;
    public _GUID dbcc_classguid;
    /// <summary>
    /// Only the first character of the variable-length interface name fits in this field.
    /// </summary>
    public char dbcc_name;
}

// The kernel32 file functions and hid.dll calls of the HID transport (usbHidCommunication).
unsafe internal partial class Module1
{
        [DllImport("hid.dll", EntryPoint = "HidD_GetHidGuid", CharSet = CharSet.Unicode)]
        public static extern void HidD_GetHidGuid(
                _GUID* HidGuid
                );

        /// <summary>
        /// Returns the Windows BOOLEAN as a byte, where 0 means the attributes were not read.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetAttributes", CharSet = CharSet.Unicode)]
        public static extern byte HidD_GetAttributes(
                void* HidDeviceObject,
                _HIDD_ATTRIBUTES* Attributes
                );

        /// <summary>
        /// With CharSet.Unicode the runtime binds this to CreateFileW. The name must be a
        /// zero-terminated UTF-16 path, and failure returns INVALID_HANDLE_VALUE (all bits set).
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode)]
        public static extern void* CreateFile(
                char* lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                void* lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                void* hTemplateFile
                );

        /// <summary>
        /// Returns nonzero on success. With an OVERLAPPED pointer the read may still be pending
        /// when this returns.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "ReadFile", CharSet = CharSet.Unicode)]
        public static extern int ReadFile(
                void* hFile,
                void* lpBuffer,
                uint nNumberOfBytesToRead,
                uint* lpNumberOfBytesRead,
                void* lpOverlapped
                );

        [DllImport("kernel32.dll", EntryPoint = "WriteFile", CharSet = CharSet.Unicode)]
        public static extern int WriteFile(
                void* hFile,
                void* lpBuffer,
                uint nNumberOfBytesToWrite,
                uint* lpNumberOfBytesWritten,
                void* lpOverlapped
                );

        /// <summary>
        /// Cancels the I/O that the calling thread has pending on the handle.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CancelIo", CharSet = CharSet.Unicode)]
        public static extern int CancelIo(
                void* hFile
                );

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode)]
        public static extern int CloseHandle(
                void* hObject
                );

        /// <summary>
        /// Returns 0 when the object is signalled, and 0x102 when the timeout elapses first.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Unicode)]
        public static extern uint WaitForSingleObject(
                void* hHandle,
                uint dwMilliseconds
                );
}
