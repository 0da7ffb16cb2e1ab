// Numbers the test items share with the controller's firmware.
namespace VelvoTec
{
    /// <summary>
    /// Numbering starts at 1001 and each later member is one more, so enERROR_ENTRY_CANCEL is 1006.
    /// </summary>
    public enum eError
    {
        enERROR_DEVICE_OPEN = 1001,
        enERROR_INVALID_DEVICE,
        enERROR_RESET_TIMEOUT1,
        enERROR_RESET_TIMEOUT2,
        enERROR_CAL_BREAK,
        enERROR_ENTRY_CANCEL
    }

    public enum eConnectDevice
    {
        enDEVICE = 0,
        enCUSTOMER = 1
    }

    // Reboot handshake between the items and MainForm.WndProc; the watchdog command of the controller.
    public enum ctlDorvoliaPlatformBoot
    {
        enREBOOT_STATUS2_IDLE = 0,
        enREBOOT_STATUS2_WDT = 1,
        enREBOOT_STATUS2_ASK = 2,
        enREBOOT_STATUS2_WDT_END = 12,
        enREBOOT_STATUS2_ASK_END = 22,
        enREBOOT_STATUS2_ASK_ERR = 23,
        enCTSITRON_CMD_WDT = 0x0B,
        enCTSITRON_DATA_WDT = 0x5A
    }

    public enum ctlDorvoliaPlatformTouchInfo
    {
        /// <summary>
        /// Each value is its own bit, so they combine: Max|Std is 9.
        /// </summary>
        _details_mask_Max = 1,
        _details_mask_Min = 2,
        _details_mask_Avg = 4,
        _details_mask_Std = 8
    }

    public enum ctlDorvoliaPlatform2
    {
        /// <summary>
        /// DxDyEntry prints this next to the raw device DX/DY as the scale, 1/4096.
        /// </summary>
        USER_DEFINE_FACTOR_RANGE = 4096
    }
}

namespace ct_ccg_device
{
    public enum t_SetupConfig_Type
    {
        Flash = 0,
        Compare = 1,
        RAM = 2
    }

    public enum t_ErrorCode
    {
        /// <summary>
        /// ProgFlash reports this code when the device check fails before a run.
        /// </summary>
        ERROR_OPEN_DEVICE = 1001
    }
}

namespace ct_device
{
    // DSP commands of ControllerSendCommand (hid Usage Id 0x05), plain numbers as in the C++ header.
    public static class DSP_CMD
    {
        public const int DG_DSP_CTL_CMD = 6;
    }

    public enum DSP_DBG_CONTROL : ushort
    {
        DSP_DBG_CONTROL_DBGINTERFACE_OFF = 0,
        DSP_DBG_CONTROL_DBGINTERFACE_ON = 1
    }

    /// <summary>
    /// Pack = 1 leaves no padding: 1 + 2 + 1 + 2 bytes make 6, the size ControllerSendCommand
    /// copies into the feature buffer, with seq starting at byte 1.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DspCmdStruct
    {
        public byte marker;
        public short seq;
        public byte param;
        public fixed sbyte arg[2];
    }

    // One touch of a report: 16 bytes, the second names overlap the first.
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 16)]
    public struct OneTouch
    {
        public struct Position { public float x; public float y; }
        [System.Runtime.InteropServices.FieldOffset(0)] public Position position;
        /// <summary>
        /// dataX overlaps position.x, and dataY_1 below overlaps position.y.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)] public float dataX;
        [System.Runtime.InteropServices.FieldOffset(4)] public float dataY_1;
        [System.Runtime.InteropServices.FieldOffset(8)] public ushort echoID;
        /// <summary>
        /// ShowTouchData reads this field as the report's 16-bit scan timestamp.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(10)] public short data;
        [System.Runtime.InteropServices.FieldOffset(12)] public byte finger_id;
        [System.Runtime.InteropServices.FieldOffset(13)] public byte tipSwitch;
        /// <summary>
        /// isValid shares byte 13 with tipSwitch, so both names read the same byte.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(13)] public byte isValid;
    }
}
