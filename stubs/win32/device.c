/* Stand-in of the SelsaTia touch controller (a device, not the product): a plain simulated USB HID
 * controller behind the setupapi / hid.dll / kernel32 file functions of this library. Its identity,
 * attachment and panel come from device.ini (path: $SELSATIA_DEVICE_INI, else device.ini beside
 * this library, else stubs/win32/device.ini); what the program writes stays in its memory.
 *
 * ==== Protocol (decided here once; the C# side speaks the same) ====
 *
 * Enumeration. One device, VID/PID from its parameter flash (initially device.ini vid/pid), and,
 * while the debug firmware runs, PID_DBG. It has two HID interfaces (collections), listed by
 * SetupDiEnumDeviceInterfaces in this order with paths
 *   \\?\hid#vid_VVVV&pid_PPPP&mi_0N#selsatia#{4d1e55b2-f16f-11cf-88cb-001111000030}   (N = 0, 1)
 * HidD_GetAttributes gives VID/PID. iInterface 0 = touch interface, 1 = custom interface.
 *   touch interface : input 54 bytes (touch report 0x01, delivered as raw input only),
 *                     output 8, feature 258 bytes.
 *   custom interface: input 65 bytes (ReadFile), output 1032 bytes (WriteFile), feature 258.
 * HidD_GetFeature/SetFeature buffers are the feature length; byte 0 is the report id.
 *
 * Feature reports of the touch interface:
 *   0xF2 get: [1..4] firmware id, [5..8] hardware id, [9..12] serial (little endian),
 *             [13] touches per report (10), [14] bytes per touch (5), [15] CS channels (frame
 *             width, <= 96), [16] CD channels (frame height, <= 54).
 *   0x44 get: [1] max touches, [2..257] hardware signature.
 *   DSP command (marker 0xF1, or 0x04 for firmware ids below 0x13140000), set: the DspCmdStruct
 *             [0] marker, [1..2] seq, [3] command, [4] value, [5] arg1. Commands:
 *             0 reset streaming count, 1 stop, 2 start auto-calibration, 5 image readout on(1)/off(0),
 *             6 debug interface on(1)/off(0), 0x10 image source, 0x0B with value 0x5A: watchdog reset
 *             (the device goes away, as an unplug, and comes back about 3 s later).
 *   0xF3 random access to the parameter memory (64 KiB RAM, address big endian in 4 bytes):
 *     set [0xF3, n+4 (n <= 56), addr, data(n)]            write n bytes at addr
 *     set [0xF3, 4, addr] then [0xF3, 0x40|len, data(len)]  write a long value, packet after packet
 *     set [0xF3, 0x80|n, addr] then get 0xF3 -> [0xF3, n, addr, data(n)]   read n (<= 56) bytes
 *   Parameters at fixed addresses: 0x0010 VID, 0x0012 PID, 0x0014 PID_DBG (16 bit, big endian),
 *   0x0020 XMLS_ID1, 0x0024 XMLS_ID2 (32 bit, big endian). The parameter flash (PFlash) keeps a
 *   copy: PFlash write (opcode 8, or 7 GD25Q) stores RAM to PFlash, opcode 9 restores RAM from it;
 *   at power-up RAM = PFlash, and the device enumerates with the VID/PID found there.
 *
 * Input reports of the custom interface (ReadFile, 65 bytes, [0] = 0):
 *   image samples while image readout is on: [1] 0xAD, [2] frame counter, [3..4] first sample
 *     index (little endian), [5] n (<= 29), [6..] n samples, 16 bit little endian. A frame is
 *     width x height samples, index = cd * width + cs.
 *   flash answers: see Flash below.
 *
 * Touch reports (raw input, WM_INPUT to the window given to RegisterRawInputDevices):
 *   [0] 0x01, then 10 touches of 5 bytes: [(n << 3) | tip] (n = touch number 1..10, 0 = none),
 *   x low, x high (7 bits), y low, y high (7 bits), x and y 0..32767; then 2 bytes scan time,
 *   then the number of valid touches.
 *
 * == Flash (custom interface output reports, flash.Flash's packets) ==
 *   (issue 5 fills)
 *
 * == ADC frames (Open/Short and Noise) ==
 *   (issue 6 fills)
 *
 * == Touch, calibration and panel shift ==
 *   (issue 7 fills)
 */
#include "win32.h"

/* Parts of the stand-in that other files fill; these weak defaults do nothing. */
__attribute__((weak)) int flash_output_report(const uint8_t *report, int len) { (void)report; (void)len; return 0; }
__attribute__((weak)) void adc_command(int command, int value) { (void)command; (void)value; }
__attribute__((weak)) void touch_command(int command, int value) { (void)command; (void)value; }
