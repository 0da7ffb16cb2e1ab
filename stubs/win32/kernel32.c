/* Stand-in for kernel32.dll: sleep and INI files, doing the real work on Linux. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "win32.h"

void wide_to_utf8(const WCHAR *src, char *dst, int size)
{
    int n = 0;
    while (src && *src && n < size - 1)
        dst[n++] = (char)(*src++ & 0x7F);
    dst[n] = 0;
}

int utf8_to_wide(const char *src, WCHAR *dst, int size)
{
    int n = 0;
    while (*src && n < size - 1)
        dst[n++] = (unsigned char)*src++;
    dst[n] = 0;
    return n;
}

void Sleep(DWORD ms)
{
    usleep((useconds_t)ms * 1000);
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

/* Reads "key=value" of [section] from an INI file; the default when absent. The file name may
 * use Windows separators. */
DWORD GetPrivateProfileStringW(const WCHAR *app, const WCHAR *key, const WCHAR *def,
                               WCHAR *ret, DWORD size, const WCHAR *file)
{
    char section[256], name[256], path[1024], line[65536], value[65536];
    int in_section = 0;
    FILE *f;
    char *p;

    wide_to_utf8(app, section, sizeof section);
    wide_to_utf8(key, name, sizeof name);
    wide_to_utf8(file, path, sizeof path);
    wide_to_utf8(def, value, sizeof value);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "r");
    if (f)
    {
        while (fgets(line, sizeof line, f))
        {
            char *s = trim(line), *eq;
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close)
                    *close = 0;
                in_section = strcasecmp(trim(s + 1), section) == 0;
                continue;
            }
            eq = strchr(s, '=');
            if (!in_section || !eq)
                continue;
            *eq = 0;
            if (strcasecmp(trim(s), name) == 0)
            {
                snprintf(value, sizeof value, "%s", trim(eq + 1));
                break;
            }
        }
        fclose(f);
    }
    return (DWORD)utf8_to_wide(value, ret, (int)size);
}
