using System;
using System.Runtime.InteropServices;

// The C runtime's FILE, as Flash's field names it.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _iobuf
{
    public sbyte* _ptr;
    public int _cnt;
    public sbyte* _base;
    public int _flag;
    public int _file;
    public int _charbuf;
    public int _bufsiz;
    public sbyte* _tmpfname;
}

namespace flash
{
    // PFlash operations (opcode 8 write, 7 GD25Q, 9 otherwise: restore).
    public enum SetupConfigOpCode
    {
        OPCODE_RESTORE_PFLASH = 0,
        OPCODE_WRTIE_PFLASH,
        OPCODE_WRITE_GD25Q
    }

    // Host to device flash packet, 32-bit addresses (sent as 266 bytes). The checksum covers
    // 8 header bytes from offset 5 and the reqByte|reqByte2 data bytes. The checksum request
    // carries the firmware size in value/value2/value3, where a write carries the address.
    [StructLayout(LayoutKind.Explicit, Size = 269)]
    public unsafe struct stHost2DevFlashPacket
    {
        [FieldOffset(1)] public byte checksum;
        [FieldOffset(2)] public byte checksum_remain;
        [FieldOffset(3)] public byte opcode;
        [FieldOffset(4)] public byte length;
        [FieldOffset(5)] public byte reqByte;
        [FieldOffset(6)] public byte reqByte2;
        [FieldOffset(7)] public byte addrByte;
        [FieldOffset(8)] public byte addrByte2;
        [FieldOffset(9)] public byte addrByte3;
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
        [FieldOffset(9)] public byte value3;
        [FieldOffset(10)] public byte encrypt;
        [FieldOffset(13)] public byte reqDataByte1;
    }

    // Host to device flash packet, 16-bit addresses (sent as 1032 bytes); checksum: 6 header bytes from offset 5 and the data.
    [StructLayout(LayoutKind.Explicit, Size = 1035)]
    public unsafe struct stHost2DevFlashPacket16
    {
        [FieldOffset(1)] public byte checksum;
        [FieldOffset(2)] public byte checksum_remain;
        [FieldOffset(3)] public byte opcode;
        [FieldOffset(4)] public byte length;
        [FieldOffset(5)] public byte reqByte;
        [FieldOffset(6)] public byte reqByte2;
        [FieldOffset(7)] public byte addrByte;
        [FieldOffset(8)] public byte addrByte2;
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
        [FieldOffset(11)] public byte reqDataByte1;
    }

    // Host to device flash packet of the legacy firmware: 1024 data bytes, each byte followed by 0.
    [StructLayout(LayoutKind.Explicit, Size = 1035)]
    public unsafe struct stHost2DevFlashPacketLegacy
    {
        [FieldOffset(1)] public byte checksum;
        [FieldOffset(2)] public byte checksum_remain;
        [FieldOffset(3)] public byte opcode;
        [FieldOffset(4)] public byte length;
        [FieldOffset(5)] public byte reqByte;
        [FieldOffset(6)] public byte reqByte2;
        [FieldOffset(7)] public byte addrByte;
        [FieldOffset(8)] public byte addrByte2;
        [FieldOffset(11)] public byte reqDataByte1;
    }

    // Device to host answer: stat|stat2 echoes the command, paras[0]|paras[1] is the data length (at most 16),
    // value|value2 the status (0 = done), reqByte|reqByte2 the first data word (the checksum).
    // The checksum covers 4 bytes from offset 5 and the data.
    [StructLayout(LayoutKind.Explicit, Size = 25)]
    public unsafe struct stDev2HostFlashPacket
    {
        [FieldOffset(1)] public byte checksum;
        [FieldOffset(2)] public byte checksum_remain;
        [FieldOffset(3)] public byte stat;
        [FieldOffset(4)] public byte stat2;
        [FieldOffset(5)] public fixed byte paras[2];
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
        [FieldOffset(9)] public byte reqByte;
        [FieldOffset(10)] public byte reqByte2;
    }

    // Device to host answer of the legacy firmware: bytes 3 and 4 the status, 5 and 6 the command id.
    [StructLayout(LayoutKind.Explicit, Size = 41)]
    public unsafe struct stDev2HostFlashPacketLegacy
    {
        [FieldOffset(3)] public byte stat;
        [FieldOffset(4)] public byte stat2;
        [FieldOffset(5)] public byte statcmdid;
        [FieldOffset(6)] public byte statcmdid2;
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
    }

    public unsafe partial class Flash
    {
        // One step of the 16-bit multiple input signature register that both sides compute.
        public uint MISR(uint signature, uint data)
        {
            uint feedback = ((signature >> 15) ^ (signature >> 4) ^ (signature >> 2) ^ (signature >> 1)) & 1u;
            return (((signature << 1) | feedback) ^ data) & 0xFFFFu;
        }

        public void ControllerSendCommand(UsbHid.usbHidCommunication hHidTouch, int p_Command, int p_Value) { throw new NotImplementedException("issue 5"); }
    }
}
