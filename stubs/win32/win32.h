/* Stand-in for the Windows DLLs that SelsaTia GUI calls (kernel32, user32, setupapi, hid):
 * one Linux library, libwin32stub.so, that Mono loads through the dllmaps of App.config.
 * Shared declarations of its parts. */
#ifndef WIN32STUB_H
#define WIN32STUB_H

#include <stdint.h>

typedef uint16_t WCHAR;
typedef int32_t BOOL;
typedef uint32_t DWORD;

/* UTF-16 <-> UTF-8 for the wide-character entry points (ASCII is all the program passes). */
void wide_to_utf8(const WCHAR *src, char *dst, int size);
int utf8_to_wide(const char *src, WCHAR *dst, int size);

/* ---- the device stand-in (device.c) ---- */

/* A value of device.ini's [device] section, or the default. */
const char *dev_ini(const char *key, const char *def);
int dev_ini_int(const char *key, int def);

/* Parameter memory behind report 0xF3 and its flash copy (PFlash). */
extern uint8_t dev_ram[65536];
extern uint8_t dev_pflash[65536];

/* Queues an input report of the custom interface (read by ReadFile). */
void dev_queue_input(const uint8_t *report, int len);
/* Delivers a touch report as raw input (WM_INPUT) to the registered window. */
void dev_raw_input(const uint8_t *report, int len);
/* Takes the device away and brings it back after ms milliseconds (reboot). */
void dev_reboot(int ms);

/* Hooks of the parts, called by the core: an output report of the custom interface, a DSP command. */
int flash_output_report(const uint8_t *report, int len);
void adc_command(int command, int value);
void touch_command(int command, int value);

#endif
