using System;
using System.Runtime.InteropServices;

// The C runtime's FILE, as Flash's field names it.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _iobuf
{
    /// <summary>
    /// The layout is Sequential, so fields must keep this order and these types to match the native
    /// struct member by member.
    /// </summary>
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
        /// <summary>
        /// Members number from 0 and each following one adds 1, so inserting a member here shifts
        /// the values of the ones after it.
        /// </summary>
        OPCODE_RESTORE_PFLASH = 0,
        OPCODE_WRITE_PFLASH,
        OPCODE_WRITE_GD25Q
    }

    // Host to device flash packet, 32-bit addresses (sent as 266 bytes). The checksum covers
    // 8 header bytes from offset 5 and the reqByte|reqByte2 data bytes. The checksum request
    // carries the firmware size in value/value2/value3, where a write carries the address, and for firmware
    // types 2 and 3 the image's start offset (4096, 32768) as 3 data bytes.
    [StructLayout(LayoutKind.Explicit, Size = 269)]
    public unsafe struct stHost2DevFlashPacket
    {
        /// <summary>
        /// Offset 0 has no field; the header begins at byte 1.
        /// </summary>
        [FieldOffset(1)] public byte checksum;
        [FieldOffset(2)] public byte checksum_remain;
        [FieldOffset(3)] public byte opcode;
        [FieldOffset(4)] public byte length;
        [FieldOffset(5)] public byte reqByte;
        [FieldOffset(6)] public byte reqByte2;
        [FieldOffset(7)] public byte addrByte;
        [FieldOffset(8)] public byte addrByte2;
        [FieldOffset(9)] public byte addrByte3;
        /// <summary>
        /// value..value3 share offsets 7..9 with addrByte..addrByte3, so writing either set
        /// overwrites the other.
        /// </summary>
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
        [FieldOffset(9)] public byte value3;
        /// <summary>
        /// The 8 checksummed header bytes from offset 5 are offsets 5..12, so they include encrypt
        /// and bytes 11 and 12.
        /// </summary>
        [FieldOffset(10)] public byte encrypt;
        /// <summary>
        /// Data begins here and can run to the end of the struct: 269 - 13 = 256 bytes.
        /// </summary>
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
        /// <summary>
        /// value/value2 share offsets 7 and 8 with addrByte/addrByte2; the 6 checksummed header
        /// bytes are offsets 5..10.
        /// </summary>
        [FieldOffset(7)] public byte value;
        [FieldOffset(8)] public byte value2;
        /// <summary>
        /// Data begins here: 1035 - 11 = 1024 bytes fit.
        /// </summary>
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
        /// <summary>
        /// Data begins at offset 9, so 25 - 9 = 16 bytes fit, the 16-byte limit on the length; the
        /// 4 checksummed header bytes are offsets 5..8.
        /// </summary>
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
            // The feedback bit is the XOR of bits 15, 4, 2 and 1 of the old signature.
            uint feedback = ((signature >> 15) ^ (signature >> 4) ^ (signature >> 2) ^ (signature >> 1)) & 1u;
            // Example: signature 0x8000 with data 0 gives feedback 1, and (0x10000 | 1) masked to
            // 16 bits is 0x0001.
            return (((signature << 1) | feedback) ^ data) & 0xFFFFu;
        }

        // DSP command of the legacy firmware (feature report, marker 0x04): the image source around a legacy answer.
        public void ControllerSendCommand(UsbHid.usbHidCommunication hHidTouch, int p_Command, int p_Value)
        {
            Module1.ConsoleShow("Flash::ControllerSendCommand()");
            // The buffer is sized to the device's feature report, and its bytes not set below stay
            // 0.
            byte[] outBuf = new byte[hHidTouch.getFeatureByteLength()];
            fixed (byte* p = outBuf)
            {
                ct_device.DspCmdStruct* s = (ct_device.DspCmdStruct*)p;
                s->marker = 4;
                s->seq = 0x00FF;
                s->param = (byte)p_Command;
                // Only the low 8 bits of p_Command and p_Value reach the device.
                s->arg[0] = (sbyte)p_Value;
                s->arg[1] = unchecked((sbyte)0xFF);
            }
            hHidTouch.hid_set_feature(outBuf);
        }

        // Loads a firmware file into flashBuffer. A plain .bin is the image itself (m_fwType -1). A .bin that starts
        // with "STFW" has a 6 byte header (magic, [4] firmware type 0..3, [5] 1 = encrypted image), the image, and
        // the image's MISR signature (2 bytes, little endian) at its end. Returns 0, or 1 when the file is unreadable.
        public int LoadFirmware(string p_FileName)
        {
            Module1.ConsoleShow("Flash::LoadFirmware()");
            byte[] file;
            // The results are reset first, so every failure leaves size 0, type -1 and no
            // encryption.
            this.firmwareSize = 0;
            this.expectedChecksum = 0;
            this.fileChecksum = 0;
            this.m_fwType = -1;
            this.m_encrypt = 0;
            try
            {
                file = System.IO.File.ReadAllBytes(p_FileName);
            }
            catch (Exception)
            {
                return 1;
            }
            // An empty file, or one over 262144 bytes, is refused before anything is copied into
            // flashBuffer.
            if (file.Length == 0 || file.Length > 262144)
            {
                return 1;
            }
            uint start = 0;
            uint size = (uint)file.Length;
            // The length must be over 8 so that the 6 byte header and the 2 byte trailer leave at
            // least one image byte.
            if (file.Length > 8 && file[0] == 'S' && file[1] == 'T' && file[2] == 'F' && file[3] == 'W')
            {
                start = 6;
                // Example: a 1032 byte file holds 1024 image bytes, starting at offset 6.
                size = (uint)file.Length - 2U - 6U;
                // Little endian: trailer bytes 0x34, 0x12 give 0x1234.
                this.fileChecksum = (uint)(file[file.Length - 2] | (file[file.Length - 1] << 8));
            }
            fixed (byte* p = file)
            {
                // The whole file is copied, header included, so an STFW image sits at
                // flashBuffer[6].
                Module1.memcpy(this.flashBuffer, p, (uint)file.Length);
            }
            uint signature = 0;
            for (uint i = 0; i < size; i++)
            {
                signature = this.MISR(signature, this.flashBuffer[start + i]);
            }
            if (start != 0)
            {
                // On a mismatch flashBuffer already holds the file, but firmwareSize stays 0.
                if (signature != this.fileChecksum)
                {
                    return 1;
                }
                // The type and encrypt flag are taken only after the signature matches; a plain
                // .bin keeps -1 and 0.
                this.m_fwType = file[4];
                this.m_encrypt = file[5];
            }
            // This is the whole file length, header and trailer included, not the image size.
            this.firmwareSize = (uint)file.Length;
            this.expectedChecksum = signature;
            return 0;
        }
    }
}
