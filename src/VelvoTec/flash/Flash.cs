/*
 * Drives a firmware update over two USB HID handles. Packets are built in heap buffers owned by
 * the instance, sent on the custom interface, and their replies are read back from it; the touch
 * interface is used only for the legacy mode's controller commands. Three packet layouts exist,
 * chosen on every call by m_isLegacy and m_16not32: legacy, 16-bit and 32-bit. Each operation
 * follows the same order: SetDefaultTxPacket resets the outgoing buffer, the operation fills in
 * the opcode and fields, TxPacket checksums and sends it, and RxPacket polls for a reply with a
 * matching command id. Results are 0 for success, 6 for a failed send, 7 for no valid reply and 8
 * for a reply with a nonzero status.
 */
namespace flash
{
using System;
using System.Runtime.InteropServices;

public unsafe partial class Flash : IDisposable
{
    /// <summary>
    /// Set to 1 by the first FlashInit call, so the legacy init sequence is sent at most once per
    /// instance.
    /// </summary>
    int flashInit;
    /// <summary>
    /// Holds the image that WriteFlash sends. The constructor allocates 262145 bytes but sets only
    /// the first four to 0xFF.
    /// </summary>
    byte* flashBuffer;  // allocated on heap

    stHost2DevFlashPacketLegacy* sHost2DevLegacy; // Dedicated structure to legacy mode
    stDev2HostFlashPacketLegacy* sDev2HostLegacy; // Dedicated structure to legacy mode

    stHost2DevFlashPacket* sHost2Dev; //Heap: new
    stHost2DevFlashPacket16* sHost2Dev16;
    stDev2HostFlashPacket* sDev2Host; //Heap: new
    uint expectedChecksum;
    uint fileChecksum;
    /// <summary>
    /// Image length in bytes. It bounds the WriteFlash loops and, reduced by 8 when a firmware type
    /// is known, becomes the length sent in checksum requests.
    /// </summary>
    uint firmwareSize;

    _iobuf* SetupConfigFile;

    bool m_isLegacy;

    bool m_16not32;
    /// <summary>
    /// When 1, WriteFlash marks the first 32-bit data packet with encrypt value 1 and each later
    /// one with 2; any other value sends 0.
    /// </summary>
    int m_encrypt;

    /// <summary>
    /// Any value other than -1 makes WriteFlash skip 6 leading and 2 trailing image bytes.
    /// ChecksumFlashRequest does the same only for 0 to 3, and 2 and 3 also add a start offset.
    /// </summary>
    int m_fwType;   // firmware type, -1 when not detected

    /* Type-specific member functions */
    public Flash()
    {
        this.flashBuffer = (byte *)Module1.malloc(262145u);
        Module1.memset(this.flashBuffer, 255, 4);
        this.expectedChecksum = 0;
        this.firmwareSize = 0;
        this.flashInit = 0;
        // Buffer sizes follow the layouts: 25 and 41 bytes for replies, 269 for 32-bit requests
        // and 1035 for legacy and 16-bit requests. TxPacket sends only 266 or 1032 of them.
        this.sDev2Host = (stDev2HostFlashPacket *)Module1.@new(25);
        this.sHost2Dev = (stHost2DevFlashPacket *)Module1.@new(269);
        this.sDev2HostLegacy = (stDev2HostFlashPacketLegacy *)Module1.@new(41);
        this.sHost2DevLegacy = (stHost2DevFlashPacketLegacy *)Module1.@new(1035);
        this.sHost2Dev16 = (stHost2DevFlashPacket16 *)Module1.@new(1035);
        this.m_isLegacy = false;
        this.m_16not32 = false;
        this.m_encrypt = 0;
        this.m_fwType = -1;
    }

    /// <summary>
    /// Frees the image buffer and the five packet buffers, skipping any that are null. The fields
    /// keep their old values afterwards, so the instance must not be used once this has run.
    /// </summary>
    private void ReleaseBuffers()
    {
        if (flashBuffer != null)
        {
            Module1.delete(flashBuffer);
        }
        if (sDev2Host != null)
        {
            Module1.delete(sDev2Host);
        }
        if (sHost2Dev != null)
        {
            Module1.delete(sHost2Dev);
        }
        if (sDev2HostLegacy != null)
        {
            Module1.delete(sDev2HostLegacy);
        }
        if (sHost2DevLegacy != null)
        {
            Module1.delete(sHost2DevLegacy);
        }
        if (sHost2Dev16 != null)
        {
            Module1.delete(sHost2Dev16);
        }
    }

    /// <summary>
    /// Sends opcode 1 and waits for the device to confirm it. In legacy mode it runs FlashInit,
    /// sends once, then sleeps eleven times 300 ms (3.3 s) without reading a reply, and returns
    /// only the send result.
    /// </summary>
    public int EraseFlash(UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch)
    {
        int num = 0;
        int num2 = 0;
        int num3;
        int result;
        if (this.m_isLegacy)
        {
			this.FlashInit(hHidCustom);
            this.SetDefaultTxPacket();
            this.sHost2DevLegacy->opcode = 1;
            this.sHost2DevLegacy->length = 0;

            num = this.TxPacket(hHidCustom);
            num3 = 0;
            while (num3 <= 10)
            {
                Module1.Sleep(300U);
                num3++;
            }

            result = num;
        }
        else
        {
            // Runs up to 30 iterations, but the request is rebuilt and sent only when num2 is 0,
            // 10 or 20. After a failed step num stays nonzero, so the iterations until the next
            // resend do nothing; in effect there are at most three send-and-read attempts.
            do
            {
                if (num2 % 10 == 0)
                {
                    // The packet is rebuilt here because RxPacket overwrites the outgoing buffer
                    // with its own opcode-4 poll.
                    this.SetDefaultTxPacket();

                    if (this.m_16not32)
                    {
                        this.sHost2Dev16->opcode = 1;
                        this.sHost2Dev16->length = 0;
                    }
                    else
                    {
                        this.sHost2Dev->opcode = 1;
                        this.sHost2Dev->length = 0;
                    }

                    num = this.TxPacket(hHidCustom);
                }

                if (num == 0)
                {
                    num = 7;
                    Module1.Sleep(500U);
                    this.SetDefaultRxPacket();
                    // Expected command id 1 matches the opcode sent. RxPacket returns 7 when no
                    // reply arrives that matches and has a valid checksum.
                    num = this.RxPacket(hHidCustom, hHidTouch, 1U);

                    if (num == 0)
                    {
                        // Status is the value and value2 bytes read as a little-endian word. Any
                        // nonzero status gives 8; for example, bytes 0x02, 0x00 give status 2.
                        ushort status = (ushort)((this.sDev2Host->value & 255) | ((this.sDev2Host->value2 & 255) << 8));
                        if (status == 0)
                        {
                            num = 0;
                        }
                        else
                        {
                            num = 8;
                        }
                    }
                }
                num2++;
            }
            while
                (num != 0 && num2 < 30);

            Module1.Sleep(500U);
            result = num;
        }
        return result;
    }

    /// <summary>
    /// Streams the image to the device in packets of up to 240 bytes, each carrying its byte count
    /// and its image address, with a 12 ms pause after every packet. The loop ends after the last
    /// chunk or at the first failed send; after a failure num2 is 1 and the result is 6.
    /// </summary>
    public int WriteFlash(UsbHid.usbHidCommunication hHidCustom)
    {
        uint flashAddress;
        byte* ptr;
        uint num;
        byte* ptr2;
        int num2;
        int num3;
        int result;
        if (this.m_isLegacy)
        {
			this.FlashInit(hHidCustom);
            this.SetDefaultTxPacket();
            this.sHost2DevLegacy->opcode = 2;
            this.sHost2DevLegacy->length = 0;
            num2 = 0;
            flashAddress = 0;
            ptr2 = this.flashBuffer;
            do
            {
                // num is the end of this chunk. With firmwareSize 500 the chunks are 0-240,
                // 240-480 and 480-500, and the last one reports 20 bytes.
                num = ((flashAddress + 240 > this.firmwareSize) ? this.firmwareSize : (flashAddress + 240));

                // Count and address are split low byte first, and the legacy layout carries only
                // 16 address bits.
                this.sHost2DevLegacy->reqByte = (byte)((int)((num - flashAddress) & 255));
                this.sHost2DevLegacy->reqByte2 = (byte)((int)(num - flashAddress >> 8 & 255));
                this.sHost2DevLegacy->addrByte = (byte)((int)(flashAddress & 255));
                this.sHost2DevLegacy->addrByte2 = (byte)((int)(flashAddress >> 8 & 255));
                ptr = &this.sHost2DevLegacy->reqDataByte1;
                // Legacy data carries a zero byte after each image byte, so 240 image bytes fill
                // 480 bytes of the packet.
                while (flashAddress < num)
                {
                    *ptr = *ptr2;
                    ptr++;
                    ptr2++;
                    *ptr = 0;
                    ptr++;
                    flashAddress += 1U;
                }
                num3 = this.TxPacket(hHidCustom);
                if (num3 != 0)
                {
                    num2++;
                }
                Module1.Sleep(12U);
            }
            while (num < this.firmwareSize && num3 == 0);

            if (num2 != 0)
            {
                result = 6;
            }
            else
            {
                result = 0;
            }
        }
        else
        {
            this.SetDefaultTxPacket();
            if (this.is16not32)
            {
                this.sHost2Dev16->opcode = 2;
                this.sHost2Dev16->length = 0;
            }
            else
            {
                this.sHost2Dev->opcode = 2;
                this.sHost2Dev->length = 0;
            }
            uint start;
            uint size;
            // With a detected type the image is sent from byte 6 and its last 2 bytes are left
            // out. For firmwareSize 1000 this sends bytes 6 to 997, 992 in all, with addresses
            // counted from 0 at byte 6.
            if (m_fwType == -1)
            {
                start = 0;
                size = this.firmwareSize;
            }
            else
            {
                start = 6;
                size = this.firmwareSize - 2U - start;
            }
            int encrypt;
            if (m_encrypt == 1)
            {
                encrypt = 1;
            }
            else
            {
                encrypt = 0;
            }

            num2 = 0;
            flashAddress = 0;
            ptr2 = this.flashBuffer + start;
            do
            {
                num = ((flashAddress + 240 > size) ? size : (flashAddress + 240));
                if (this.is16not32)
                {
                    // The 16-bit layout has only two address bytes and no encrypt field.
                    this.sHost2Dev16->reqByte = (byte)((int)((num - flashAddress) & 255));
                    this.sHost2Dev16->reqByte2 = (byte)((int)(num - flashAddress >> 8 & 255));
                    this.sHost2Dev16->addrByte = (byte)((int)(flashAddress & 255));
                    this.sHost2Dev16->addrByte2 = (byte)((int)(flashAddress >> 8 & 255));
                    ptr = &this.sHost2Dev16->reqDataByte1;
                }
                else
                {
                    this.sHost2Dev->reqByte = (byte)((int)((num - flashAddress) & 255));
                    this.sHost2Dev->reqByte2 = (byte)((int)(num - flashAddress >> 8 & 255));
                    this.sHost2Dev->addrByte = (byte)((int)(flashAddress & 255));
                    this.sHost2Dev->addrByte2 = (byte)((int)(flashAddress >> 8 & 255));
                    this.sHost2Dev->addrByte3 = (byte)((int)(flashAddress >> 16 & 255));
                    this.sHost2Dev->encrypt = (byte)encrypt;
                    ptr = &this.sHost2Dev->reqDataByte1;
                }
                // Once the first packet has been built, later packets carry 2 instead of 1.
                if (encrypt == 1)
                {
                    encrypt = 2;
                }

                while (flashAddress < num)
                {
                    *ptr = *ptr2;
                    ptr++;
                    ptr2++;
                    flashAddress += 1U;
                }
                num3 = this.TxPacket(hHidCustom);
                if (num3 != 0)
                {
                    num2++;
                }
                Module1.Sleep(12U);
            }
            while (num < size && num3 == 0);
            if (num2 != 0)
            {
                result = 6;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }


    /// <summary>
    /// Asks the device for a 16-bit checksum of the flashed image and stores it through pChecksum,
    /// which is zeroed first so that any failure leaves 0. The legacy path sends opcode 5 with
    /// firmwareLength and ignores that send's result. It then waits 500 ms, sends opcode 4 and
    /// reads the checksum from the reply's value bytes.
    /// </summary>
    public int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch, ushort currentImgSrc)
    {
        int num = 0;
        *(int*)pChecksum = 0;
        int result;
        if (this.m_isLegacy)
        {
			this.FlashInit(hHidCustom);
			this.SetDefaultTxPacket();
            this.sHost2DevLegacy->opcode = 5;
            this.sHost2DevLegacy->length = 0;
            this.sHost2DevLegacy->reqByte = (byte)((int)(firmwareLength & 255));
            this.sHost2DevLegacy->reqByte2 = (byte)((int)(firmwareLength >> 8 & 255));
            this.TxPacket(hHidCustom);
            Module1.Sleep(500U);
            this.SetDefaultTxPacket();
            this.sHost2DevLegacy->opcode = 4;
            this.sHost2DevLegacy->length = 0;
            num = this.TxPacket(hHidCustom);
            if (num == 0)
            {
                this.SetDefaultRxPacket();
                // currentImgSrc is passed on so that RxPacket sends it back on the touch handle
                // after polling.
                num = this.RxPacket(hHidCustom, hHidTouch, 4U, currentImgSrc);
                if (num == 0)
                {
                    *(int*)pChecksum = (this.sDev2HostLegacy->value & 255) | ((this.sDev2HostLegacy->value2 & 255) << 8);
                }
                else
                {
                    *(int*)pChecksum = 0;
                }
            }
            result = num;
        }
        else
        {
            uint startOffset;
            uint cs_fsize;

			// firmware length without the crc and firmware type segments
			switch (m_fwType)
			{
				case -1:
					startOffset = 0;
					cs_fsize = this.firmwareSize;
					break;

				case 0:
				case 1:
					startOffset = 0;
					cs_fsize = this.firmwareSize - 2U - 6U;
					break;

				// Types 2 and 3 also ask for the checksum to start at offset 4096 or 32768; the
				// length is still firmwareSize minus 8.
				case 2:
					startOffset = 4096;
					cs_fsize = this.firmwareSize - 2U - 6U;
					break;

				case 3:
					startOffset = 32768;
					cs_fsize = this.firmwareSize - 2U - 6U;
					break;

				default:
					startOffset = 0;
					cs_fsize = this.firmwareSize;
					break;
			}


            // Runs up to 15 iterations and resends the request at 0, 5 and 10. As in EraseFlash, a
            // failure leaves num nonzero, so the iterations between resends are idle.
            int num3 = 0;
            do
            {
                if (num3 % 5 == 0)
                {
                    this.SetDefaultTxPacket();
                    if (this.is16not32)
                    {
                        this.sHost2Dev16->opcode = 5;
                        this.sHost2Dev16->length = 0;
                        // The length is sent low byte first, and the 16-bit layout carries only
                        // its lower 16 bits.
                        this.sHost2Dev16->value = (byte)(cs_fsize & 255U);
                        this.sHost2Dev16->value2 = (byte)(cs_fsize >> 8 & 255U);
                    }
                    else
                    {
                        this.sHost2Dev->opcode = 5;
                        this.sHost2Dev->length = 0;
                        this.sHost2Dev->value = (byte)(cs_fsize & 255U);
                        this.sHost2Dev->value2 = (byte)(cs_fsize >> 8 & 255U);
                        this.sHost2Dev->value3 = (byte)(cs_fsize >> 16 & 255U);
                        // the start offset, after the packet's reset
                        if (startOffset != 0U)
                        {
                            // reqByte 3 declares three data bytes that hold the offset low byte
                            // first; for example, 32768 gives 0x00, 0x80, 0x00.
                            this.sHost2Dev->reqByte = 3;
                            this.sHost2Dev->reqByte2 = 0;
                            (&this.sHost2Dev->reqDataByte1)[0] = (byte)(startOffset & 255U);
                            (&this.sHost2Dev->reqDataByte1)[1] = (byte)(startOffset >> 8 & 255U);
                            (&this.sHost2Dev->reqDataByte1)[2] = (byte)(startOffset >> 16 & 255U);
                        }
                    }
                    num = this.TxPacket(hHidCustom);
                }

                if (num == 0)
                {
                    num = 7;
                    Module1.Sleep(1000U);
                    this.SetDefaultRxPacket();
                    num = this.RxPacket(hHidCustom, hHidTouch, 5U);
                    if (num == 0)
                    {
                        // On status 0 the checksum is the reply's reqByte and reqByte2, low byte
                        // first.
                        ushort status = (ushort)((this.sDev2Host->value & 255) | ((this.sDev2Host->value2 & 255) << 8));
                        if (status == 0)
                        {
                            *(int*)pChecksum = (this.sDev2Host->reqByte & 255) | ((this.sDev2Host->reqByte2 & 255) << 8);
                            num = 0;
                        }
                        else
                        {
                            num = 8;
                        }
                    }
                }
                num3++;
            }
            while
                (num != 0 && num3 < 15);
            Module1.Sleep(1000U);
            result = num;
        }
        return result;
    }

    /// <summary>
    /// Same as the five-argument overload with currentImgSrc 0, which legacy RxPacket then sends
    /// back on the touch handle.
    /// </summary>
    public int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch)
    {
        int result = this.ChecksumFlashRequest(firmwareLength, pChecksum, hHidCustom, hHidTouch, 0);
        return result;
    }

    public int ReadFlash(uint address, uint length, UsbHid.usbHidCommunication hHidCustom)
    {
        int num = 0;
        if (this.m_isLegacy)
        {
            this.FlashInit(hHidCustom);
        }
        int result = num;
        return result;
    }

    /// <summary>
    /// Sends a single command whose opcode comes from p_Operation: 8 for OPCODE_WRITE_PFLASH, 7 for
    /// OPCODE_WRITE_GD25Q and 9 for any other value. It then waits for a reply with that command id
    /// and zero status. It follows the EraseFlash retry pattern: 30 iterations with resends at 0,
    /// 10 and 20, 150 ms before each read, and 100 ms pauses before and after the whole exchange.
    /// </summary>
    public int PFlashOperation(SetupConfigOpCode p_Operation, UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch)
    {
        int num = 0;
        ushort opcode;
        int num3 = 0;
        int status;
        opcode = 9;


        switch (p_Operation)
        {
            case SetupConfigOpCode.OPCODE_WRITE_PFLASH:
                opcode = 8;
                break;
            case SetupConfigOpCode.OPCODE_WRITE_GD25Q:
                opcode = 7;
                break;
            default:
                    break;
        }

        Module1.Sleep(100U);
        do
        {
            if (num3 % 10 == 0)
            {
                this.SetDefaultTxPacket();
                if (this.is16not32)
                {
                    // The opcode word is split over the opcode and length bytes; for 7, 8 and 9
                    // the length byte is 0.
                    this.sHost2Dev16->opcode = (byte)(opcode & 255);
                    this.sHost2Dev16->length = (byte)(opcode >> 8 & 255);
                }
                else
                {
                    this.sHost2Dev->opcode = (byte)(opcode & 255);
                    this.sHost2Dev->length = (byte)(opcode >> 8 & 255);
                }
                num = this.TxPacket(hHidCustom);
            }

            if (num == 0)
            {
                num = 7;
                Module1.Sleep(150U);
                this.SetDefaultRxPacket();
                num = this.RxPacket(hHidCustom, hHidTouch, (uint)opcode);

                if (num == 0)
                {
                    status = (this.sDev2Host->value & 255) | ((this.sDev2Host->value2 & 255) << 8);
                    if (status == 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num = 8;
                    }

                }
            }
            num3++;
        }
        while
            (num != 0 && num3 < 30);


        Module1.Sleep(100U);
        int result = num;

        return result;
    }

    /// <summary>
    /// Sends the current outgoing packet on hHidCustom and returns 0, or 6 if the send reports
    /// failure. Legacy packets go out as built, 1032 bytes with the fixed checksum bytes from
    /// SetDefaultTxPacket. Other packets get a fresh checksum first, so every field must be set
    /// before this call.
    /// </summary>
    public int TxPacket(UsbHid.usbHidCommunication hHidCustom)
    {
        int num = 6;
        int result;
        if (this.m_isLegacy)
        {
            bool flag =
                hHidCustom.send_bytes_synchronous((byte*) this.sHost2DevLegacy,
                                                  1032);

            if (flag)
            {
                num = 0;
            }
            result = num;
        }
        else
        {
            if (is16not32)
            {
                // Only the low 16 bits of the checksum fit in the packet. The 16-bit layout sends
                // 1032 bytes and the 32-bit layout sends 266.
                uint checksum = CalcChecksumPkt(sHost2Dev16);
                sHost2Dev16->checksum = (byte)(checksum & 255);
                sHost2Dev16->checksum_remain = (byte)(checksum >> 8 & 255);
                if (hHidCustom.send_bytes_synchronous((byte*)sHost2Dev16, 1032))
                {
                    num = 0;
                }
            }
            else
            {
                uint checksum = CalcChecksumPkt(sHost2Dev);
                sHost2Dev->checksum = (byte)(checksum & 255);
                sHost2Dev->checksum_remain = (byte)(checksum >> 8 & 255);
                if (hHidCustom.send_bytes_synchronous((byte*)sHost2Dev, 266))
                {
                    num = 0;
                }
            }

            result = num;
        }
        return result;
    }

    /// <summary>
    /// Waits for a reply whose command id equals expectedCmdId and copies it into the reply buffer,
    /// returning 0; otherwise it zeroes that buffer and returns 7. Each read goes into a block
    /// sized to the input report length, which is freed before returning.
    /// </summary>
    public int RxPacket(UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch, uint expectedCmdId, ushort currentImgSrc)
    {
        int result;
        if (this.m_isLegacy)
        {
			// Legacy polling is bracketed by controller commands on the touch handle: 0x10 with
			// 0xfe before, and 0x10 with currentImgSrc after.
			this.ControllerSendCommand(hHidTouch, 0x10, 0xfe);
            byte* ptr = (byte*)Module1.AllocateBlock((uint)hHidCustom.getInBufLen());

            stDev2HostFlashPacketLegacy* answer = (stDev2HostFlashPacketLegacy*)ptr;
            int num = 0;
            uint status;
            uint cmdId;
            // Reads every 10 ms for up to 400 tries and stops early once status is not 0xFFFE or
            // cmdId matches. Only a stop within the first 399 reads counts as success.
            do
            {
                Module1.AdvSleep(10U, 1);
                hHidCustom.read_bytes(ptr, (ushort)hHidCustom.getInBufLen());
                status = (uint)((answer->stat & 255) | ((answer->stat2 & 255) << 8)); //Bytes 3 and 4

                cmdId = (uint)((answer->statcmdid & 255) | ((answer->statcmdid2 & 255) << 8)); //Bytes 5 and 6

                num++;
            }
            while
                (status == 0xFFFE && cmdId != expectedCmdId && num < 400);
            int num4;
            if (num < 400)
            {
                Module1.memcpy((void*)this.sDev2HostLegacy, (void*)ptr, 41u);
                num4 = 0;
            }
            else
            {
                Module1.memset((void*)this.sDev2HostLegacy, 0, 41);
                num4 = 7;
            }
            Module1.FreeMemoryBlock((void*) ptr);
			this.ControllerSendCommand(hHidTouch, 0x10, (byte)currentImgSrc);

            result = num4;
        }
        else
        {
            byte* ptr = (byte*)Module1.AllocateBlock((uint)hHidCustom.getInBufLen());
            stDev2HostFlashPacket *sDev2HostFlashPacket = (stDev2HostFlashPacket*)ptr;

            int num = 0;
            int num4;
            // Each of up to 10 tries sends an opcode-4 request, waits 80 ms and reads one report.
            // A reply counts only if its computed checksum equals the one it carries and its stat
            // bytes equal expectedCmdId. Because this overwrites the outgoing packet, callers must
            // rebuild it before sending again.
            do
            {
                this.SetDefaultTxPacket();
                if (is16not32)	// 16bit firmware
                {
                    this.sHost2Dev16->opcode = 4;
                    this.sHost2Dev16->length = 0;
                }
                else
                {
                    this.sHost2Dev->opcode = 4;
                    this.sHost2Dev->length = 0;
                }

                num4 = this.TxPacket(hHidCustom);
                if (num4 == 0)
                {
                    num4 = 7;
                    Module1.AdvSleep(80U, 1);
                    hHidCustom.read_bytes(ptr,  (ushort)hHidCustom.getInBufLen());
                    uint checksum = this.CalcChecksumPkt(sDev2HostFlashPacket);

                    // From Firmware
                    uint firmwareChecksum = (uint)((sDev2HostFlashPacket->checksum & 255) | ((sDev2HostFlashPacket->checksum_remain & 255) << 8));

                    if (checksum == firmwareChecksum)
                    {
                        uint cmdId = (uint)((sDev2HostFlashPacket->stat & 255) | ((sDev2HostFlashPacket->stat2 & 255) << 8));

                        if (cmdId == expectedCmdId)
                        {
                            num4 = 0;
                        }
                    }
                }

                num++;
            }
            while
                (num4 != 0 && num < 10);

            if (num4 == 0)
            {
                Module1.memcpy(this.sDev2Host, ptr, 25);
                num4 = 0;
            }
            else
            {
                Module1.memset(this.sDev2Host, 0, 25);
                num4 = 7;
            }
            Module1.FreeMemoryBlock(ptr);
            result = num4;
        }
        return result;
    }

    public int RxPacket(UsbHid.usbHidCommunication hHidCustom, UsbHid.usbHidCommunication hHidTouch, uint expectedCmdId)
    {
        int result = this.RxPacket(hHidCustom, hHidTouch, expectedCmdId, 0);
        return result;
    }


    /// <summary>
    /// Feeds the packet bytes through MISR one at a time, starting at byte offset 5 and covering 4
    /// header bytes plus the data length read from paras[0] and paras[1]. A null packet or a length
    /// above 16 returns 0. For example, length 16 covers 20 bytes, offsets 5 to 24, which is the
    /// end of the 25-byte reply.
    /// </summary>
    public unsafe uint CalcChecksumPkt(stDev2HostFlashPacket* p)
    {
        uint num;
        uint num5 = 0;
        uint result;
        if (p == null)
        {
            result = 0;
        }
        else
        {
            uint num2 = ((uint)p->paras[0] & 255u) | (((uint)p->paras[1] & 255u) << 8);
            if (num2 > 16)
            {
                result = 0;
            }
            else
            {
                byte* ptr2 = (byte*)p + 5;
                uint num3 = 4;
                num3 = num3 + num2;
                num = 0;
                while (num < num3)
                {
                    num5 = this.MISR(num5, (uint)*ptr2);
                    ptr2++;
                    num++;
                }
                result = num5;
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the same scheme for the 16-bit request: 6 bytes plus the reqByte/reqByte2 count,
    /// starting at offset 5, with counts above 256 giving 0. A 240-byte chunk covers 246 bytes.
    /// </summary>
    public unsafe uint CalcChecksumPkt(stHost2DevFlashPacket16* p)
    {
        uint num;
        uint num5 = 0;
        uint result;
        if (p == null)
        {
            result = 0;
        }
        else
        {
            uint num2 = ((uint)p->reqByte & 255u) | (((uint)p->reqByte2 & 255u) << 8);
            if (num2 > 256)
            {
                result = 0;
            }
            else
            {
                byte* ptr2 = (byte*)p + 5;
                uint num3 = 6;
                num3 = num3 + num2;
                num = 0;
                while (num < num3)
                {
                    num5 = this.MISR(num5, (uint)*ptr2);
                    ptr2++;
                    num++;
                }
                result = num5;
            }
        }
        return result;
    }

    /// <summary>
    /// For the 32-bit request the range is 8 bytes plus the count. A 240-byte chunk covers offsets
    /// 5 to 252, and the largest count, 256, ends at offset 268, the last byte of the 269-byte
    /// buffer.
    /// </summary>
    public unsafe uint CalcChecksumPkt(stHost2DevFlashPacket* p)
    {
        uint num;
        uint num5 = 0;
        uint result;
        if (p == null)
        {
            result = 0;
        }
        else
        {
            uint num2 = ((uint)p->reqByte & 255u) | (((uint)p->reqByte2 & 255u) << 8);
            if (num2 > 256)
            {
                result = 0;
            }
            else
            {
				byte* ptr2 = (byte*)p + 5;
				uint num3 = 8;
				num3 = num3 + num2;
                num = 0;
                while (num < num3)
                {
                    num5 = this.MISR(num5, (uint)*ptr2);
                    ptr2++;
                    num++;
                }
                result = num5;
            }
        }
        return result;
    }

    public uint XorWords(uint i1, uint i2)
    {
        uint result = i1 ^ i2;
        return result;
    }

    /// <summary>
    /// Resets the outgoing packet of the active layout to zeros, so no field from a previous
    /// command carries into the next one or its checksum. Legacy packets instead get 0xFF in all
    /// 1024 data bytes and fixed checksum bytes 254 and 255, which TxPacket sends unchanged.
    /// </summary>
    public unsafe void SetDefaultTxPacket()
    {
        if (this.m_isLegacy)
        {
            Module1.memset(this.sHost2DevLegacy, 0, 1035);
            Module1.memset(&this.sHost2DevLegacy->reqDataByte1, 255, 1024);
            this.sHost2DevLegacy->checksum = 254;
            this.sHost2DevLegacy->checksum_remain = 255;
        }
        else if (this.is16not32)
        {
            Module1.memset(this.sHost2Dev16, 0, 1035);
        }
        else
        {
            Module1.memset(this.sHost2Dev, 0, 269);
        }
    }

    /// <summary>
    /// Zeroes the reply buffer of the active mode: 41 bytes for legacy and 25 otherwise.
    /// </summary>
    public unsafe void SetDefaultRxPacket()
    {
        if (this.m_isLegacy)
        {
            Module1.memset(this.sDev2HostLegacy, 0, 41);
            return;
        }
        Module1.memset(this.sDev2Host, 0, 25);
    }

    public uint GetFirmwareSize()
    {
        return this.firmwareSize;
    }

    public uint GetExpectedChecksum()
    {
        return this.expectedChecksum;
    }


    /// <summary>
    /// The first call sends the opcode-6 legacy packet four times and returns the last send's
    /// result; later calls return 0 without sending. Because it fills and resets the legacy buffer,
    /// legacy callers run it before SetDefaultTxPacket and build their own packet afterwards.
    /// </summary>
    public int FlashInit(UsbHid.usbHidCommunication hHidCustom)
    {
        int num = 0;
        if (this.flashInit == 0)
        {
            this.flashInit = 1;
            this.SetDefaultTxPacket();
            this.sHost2DevLegacy->opcode = 6;
            this.sHost2DevLegacy->length = 0;
            num = this.TxPacket(hHidCustom);
            num = this.TxPacket(hHidCustom);
            num = this.TxPacket(hHidCustom);
            num = this.TxPacket(hHidCustom);
        }
        int result = num;
        return result;
    }

    /// <summary>
    /// Chooses the legacy layout for every later call; MarshalAs U1 marshals the value as a
    /// one-byte bool.
    /// </summary>
    public bool isLegacy
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this.m_isLegacy;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            this.m_isLegacy = value;
        }
    }

    /// <summary>
    /// When true, non-legacy calls use the 16-bit layout, with shorter address and length fields,
    /// instead of the 32-bit one.
    /// </summary>
    public bool is16not32
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this.m_16not32;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            this.m_16not32 = value;
        }
    }

    /// <summary>
    /// Frees the unmanaged buffers only when called with true; with false it does nothing.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.ReleaseBuffers();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
}
