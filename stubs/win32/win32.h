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

#endif
