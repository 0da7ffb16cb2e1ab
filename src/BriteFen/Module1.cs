/*
 * Gives C-style runtime services to code written in the style of the C++/CLI program. It declares
 * Win32 and HID structure layouts used by the P/Invokes, and an ordered enum of device types. It
 * holds static flags that the forms share, such as g_UpdateConfig, which MainForm sets and
 * consumes. It also provides the Main entry point, debug console output, unmanaged memory helpers,
 * and two millisecond clocks. The memory helpers all use the HGlobal heap, so any block they
 * return is released with FreeMemoryBlock or delete.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

// Win32 structures named by Module1's P/Invokes, with their Windows layouts.
[StructLayout(LayoutKind.Sequential)]
public struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public unsafe fixed byte Data4[8];
}

[StructLayout(LayoutKind.Sequential)]
public struct _SP_DEVINFO_DATA
{
    public uint cbSize;
    public _GUID ClassGuid;
    public uint DevInst;
    /// <summary>
    /// Pointer-sized, so the structure and the cbSize it needs differ between 32-bit and 64-bit
    /// processes.
    /// </summary>
    public UIntPtr Reserved;
}

[StructLayout(LayoutKind.Sequential)]
public struct _SP_DEVICE_INTERFACE_DATA
{
    public uint cbSize;
    public _GUID InterfaceClassGuid;
    public uint Flags;
    public UIntPtr Reserved;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct _SP_DEVICE_INTERFACE_DETAIL_DATA_W
{
    public uint cbSize;
    /// <summary>
    /// Only the first path character is declared, so callers must allocate room for the full detail
    /// data.
    /// </summary>
    public char DevicePath;
}

public struct HWND__
{
    public int unused;
}

public struct HRAWINPUT__
{
    public int unused;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagRAWINPUTDEVICE
{
    public ushort usUsagePage;
    public ushort usUsage;
    public uint dwFlags;
    public IntPtr hwndTarget;
}

[StructLayout(LayoutKind.Explicit)]
public struct _LARGE_INTEGER
{
    /// <summary>
    /// All three fields overlay the same 8 bytes. QuadPart 0x100000002 reads as HighPart 1 and
    /// LowPart 2.
    /// </summary>
    [FieldOffset(0)] public uint LowPart;
    [FieldOffset(4)] public int HighPart;
    [FieldOffset(0)] public long QuadPart;
}

namespace UsbHid
{
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDP_CAPS
    {
        public ushort Usage;
        public ushort UsagePage;
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        /// <summary>
        /// The reserved block pads the layout so the counts that follow sit at their Windows
        /// offsets.
        /// </summary>
        public unsafe fixed ushort Reserved[17];
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }
}

// The runtime of the C++/CLI program: console, memory blocks, clock and the globals.
unsafe internal partial class Module1
{
    // Order matters: START is enabled from DUT_E_P20 up.
    internal enum E_DUT
    {
        /// <summary>
        /// Values run from 0 to 8, so DUT_E_P20 is 4, and a check for "from P20 up" also admits
        /// T30X through the last entry.
        /// </summary>
        DUT_E_UNKNOW = 0,
        DUT_E_P12_NOT_SUPPORT,
        DUT_E_P13,
        DUT_E_P14,
        DUT_E_P20,
        DUT_E_T30X,
        DUT_E_T90X,
        DUT_E_S20XX,
        DUT_UNKNOW_0x0a45_0x7660_0x7661
    }

    /// <summary>
    /// These statics are process-wide and shared by all forms. The MainForm constructor sets
    /// DSP_Stopped back to true.
    /// </summary>
    internal static bool DSP_Stopped = true;
    internal static bool g_ProcessGoing = false;
    internal static int g_Input_RebootDevice = 0;
    internal static int g_Output_RebootDevice = 0;
    internal static bool g_UpdateConfig = false;
    internal static bool p_RunBatchFile = false;
    internal static bool p_RunBatch_NoStop = false;
    internal static float p_CpuSpeed = 1.0f;

    [STAThread]
    internal static int Main(string[] args) { return main(args); }

    internal static void ConsoleShow(string text)
    {
        // Debug.WriteLine is compiled in only for DEBUG builds, so release builds log nothing
        // here.
        Debug.WriteLine(text);
    }

    internal static void* AllocateBlock(uint size)
    {
        // Unlike malloc, the block comes back zero-filled.
        void* block = Marshal.AllocHGlobal((int)size).ToPointer();
        memset(block, 0, (int)size);
        return block;
    }

    internal static void FreeMemoryBlock(void* block)
    {
        // Accepts only blocks from AllocateBlock, malloc or @new, since all of them come from
        // AllocHGlobal.
        Marshal.FreeHGlobal((IntPtr)block);
    }

    internal static void* malloc(uint size) { return Marshal.AllocHGlobal((int)size).ToPointer(); }

    internal static void* @new(uint size) { return AllocateBlock(size); }

    internal static void delete(void* block) { FreeMemoryBlock(block); }

    internal static void* memset(void* dst, int value, int count)
    {
        byte* p = (byte*)dst;
        for (int i = 0; i < count; i++)
            p[i] = (byte)value;
        return dst;
    }

    internal static void* memcpy(void* dst, void* src, uint count)
    {
        Buffer.MemoryCopy(src, dst, count, count);
        return dst;
    }

    // Milliseconds since the program started, as clock() on Windows.
    static readonly Stopwatch s_Clock = Stopwatch.StartNew();
    /// <summary>
    /// The int cast wraps negative after about 24.8 days, at int.MaxValue milliseconds.
    /// </summary>
    internal static int clock() { return (int)s_Clock.ElapsedMilliseconds; }

    /// <summary>
    /// Environment.TickCount goes negative after about 24.9 days of uptime. Casting to uint keeps
    /// its bits, so this wraps like Win32 GetTickCount, after about 49.7 days.
    /// </summary>
    internal static uint GetTickCount() { return (uint)Environment.TickCount; }

    /// <summary>
    /// In custom formats, "/" and ":" become the current culture's separators. The second parameter
    /// is ignored.
    /// </summary>
    internal static string GetTimeNow(bool withDate, int unused) { return DateTime.Now.ToString(withDate ? "yyyy/MM/dd HH:mm:ss" : "HH:mm:ss"); }
}
