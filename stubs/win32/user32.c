/* Stand-in for user32.dll: the screen size from the X display. */
#include <X11/Xlib.h>
#include "win32.h"

int GetSystemMetrics(int index)
{
    static int width, height;
    if (width == 0)
    {
        Display *dpy = XOpenDisplay(NULL);
        if (!dpy)
            return 0;
        width = DisplayWidth(dpy, DefaultScreen(dpy));
        height = DisplayHeight(dpy, DefaultScreen(dpy));
        XCloseDisplay(dpy);
    }
    return index == 0 ? width : index == 1 ? height : 0;
}

/* ---- Messages: an X11 ClientMessage that Mono's message loop takes for a posted message;
 * device notifications and raw input over it. ---- */
#include <pthread.h>
#include <string.h>
#include "device_core.h"

#define WM_INPUT 0x00FF
#define WM_DEVICECHANGE 0x0219
#define RAW_SLOTS 64
#define RAW_HANDLE_BASE 0x7A000000u
#define MAX_NOTIFY 16

typedef struct
{
    uint16_t usUsagePage, usUsage;
    DWORD dwFlags;
    void *hwndTarget;
} RAWINPUTDEVICE;

typedef struct
{
    DWORD dbcc_size, dbcc_devicetype, dbcc_reserved;
} DEV_BROADCAST_HDR;

static pthread_mutex_t post_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *post_display;
static Atom post_atom;
static int post_failed;
static int (*x_error_handler)(Display *, XErrorEvent *);

static pthread_mutex_t user_lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned long notify_windows[MAX_NOTIFY];
static int notify_count;
static unsigned long raw_window;
static struct
{
    uint32_t id;
    int len;
    uint8_t data[64];
} raw_slots[RAW_SLOTS];
static uint32_t raw_next = 1;

/* Errors of this library's own connection (a window that is gone) are noted; others go on to the
 * handler that was there before (Mono's). */
static int post_error(Display *dpy, XErrorEvent *error)
{
    if (dpy == post_display)
    {
        post_failed = 1;
        return 0;
    }
    return x_error_handler ? x_error_handler(dpy, error) : 0;
}

/* Posts msg to the window; 0 when it is not there. */
static int post(unsigned long hwnd, long msg, long wparam, long lparam)
{
    XEvent event;
    int ok = 0;

    pthread_mutex_lock(&post_lock);
    if (!post_display)
    {
        XInitThreads();
        post_display = XOpenDisplay(NULL);
        if (post_display)
        {
            post_atom = XInternAtom(post_display, "_SWF_PostMessageAtom", False);
            x_error_handler = XSetErrorHandler(post_error);
        }
    }
    if (post_display && hwnd)
    {
        memset(&event, 0, sizeof event);
        event.xclient.type = ClientMessage;
        event.xclient.display = post_display;
        event.xclient.window = hwnd;
        event.xclient.message_type = post_atom;
        event.xclient.format = 32;
        event.xclient.data.l[0] = (long)hwnd;
        event.xclient.data.l[1] = msg;
        event.xclient.data.l[2] = wparam;
        event.xclient.data.l[3] = lparam;
        post_failed = 0;
        XSendEvent(post_display, hwnd, False, NoEventMask, &event);
        XSync(post_display, False);
        ok = !post_failed;
    }
    pthread_mutex_unlock(&post_lock);
    return ok;
}

void *RegisterDeviceNotificationW(void *hwnd, const DEV_BROADCAST_HDR *filter, DWORD flags)
{
    unsigned long window = (unsigned long)(uintptr_t)hwnd;
    int i;

    if (flags != 0 || !filter || filter->dbcc_devicetype != 5 || !window) /* window handle, interface class */
        return NULL;
    pthread_mutex_lock(&user_lock);
    for (i = 0; i < notify_count && notify_windows[i] != window; i++)
        ;
    if (i == notify_count)
    {
        if (notify_count == MAX_NOTIFY)
            memmove(notify_windows, notify_windows + 1, sizeof notify_windows[0] * --notify_count);
        notify_windows[notify_count++] = window;
    }
    pthread_mutex_unlock(&user_lock);
    return (void *)(uintptr_t)(0x4E000000u + (uint32_t)i);
}

/* Windows that are gone leave the list. */
void post_device_change(int arrival)
{
    unsigned long windows[MAX_NOTIFY];
    int count, i, j;

    pthread_mutex_lock(&user_lock);
    count = notify_count;
    memcpy(windows, notify_windows, sizeof windows);
    pthread_mutex_unlock(&user_lock);
    for (i = 0; i < count; i++)
    {
        if (post(windows[i], WM_DEVICECHANGE, arrival ? 0x8000 : 0x8004, 0))
            continue;
        pthread_mutex_lock(&user_lock);
        for (j = 0; j < notify_count; j++)
            if (notify_windows[j] == windows[i])
            {
                memmove(notify_windows + j, notify_windows + j + 1, sizeof notify_windows[0] * (size_t)(notify_count - j - 1));
                notify_count--;
                break;
            }
        pthread_mutex_unlock(&user_lock);
    }
}

BOOL RegisterRawInputDevices(const RAWINPUTDEVICE *devices, uint32_t count, uint32_t size)
{
    uint32_t i;

    if (size != sizeof(RAWINPUTDEVICE))
        return 0;
    pthread_mutex_lock(&user_lock);
    for (i = 0; i < count; i++)
        if (devices[i].usUsagePage == 0x0D)
            raw_window = (unsigned long)(uintptr_t)devices[i].hwndTarget;
    pthread_mutex_unlock(&user_lock);
    return 1;
}

void post_raw_input(const uint8_t *report, int len)
{
    unsigned long window;
    uint32_t id;

    pthread_mutex_lock(&user_lock);
    window = raw_window;
    id = raw_next++;
    raw_slots[id % RAW_SLOTS].id = id;
    raw_slots[id % RAW_SLOTS].len = len < 64 ? len : 64;
    memcpy(raw_slots[id % RAW_SLOTS].data, report, (size_t)raw_slots[id % RAW_SLOTS].len);
    pthread_mutex_unlock(&user_lock);
    if (window && !post(window, WM_INPUT, 0, (long)(RAW_HANDLE_BASE + id % 0x1000000u)))
    {
        pthread_mutex_lock(&user_lock);
        if (raw_window == window)
            raw_window = 0;
        pthread_mutex_unlock(&user_lock);
    }
}

/* RAWINPUT (64-bit): header {dwType, dwSize, hDevice, wParam}, then RAWHID {dwSizeHid, dwCount, bRawData}. */
uint32_t GetRawInputData(void *raw, uint32_t command, void *data, uint32_t *size, uint32_t header_size)
{
    uint32_t id = (uint32_t)((uintptr_t)raw - RAW_HANDLE_BASE), total;
    uint8_t *out = data;
    int len;

    pthread_mutex_lock(&user_lock);
    if (header_size != 24 || (uintptr_t)raw < RAW_HANDLE_BASE || raw_slots[id % RAW_SLOTS].id % 0x1000000u != id
        || command != 0x10000003) /* RID_INPUT */
    {
        pthread_mutex_unlock(&user_lock);
        return (uint32_t)-1;
    }
    len = raw_slots[id % RAW_SLOTS].len;
    total = 24 + 8 + (uint32_t)len;
    if (!data)
        *size = total;
    else if (*size < total)
        total = (uint32_t)-1;
    else
    {
        memset(out, 0, total);
        *(DWORD *)out = 2; /* RIM_TYPEHID */
        *(DWORD *)(out + 4) = total;
        *(uintptr_t *)(out + 8) = 0x5E1D0000u; /* hDevice */
        *(DWORD *)(out + 24) = (uint32_t)len;
        *(DWORD *)(out + 28) = 1;
        memcpy(out + 32, raw_slots[id % RAW_SLOTS].data, (size_t)len);
    }
    pthread_mutex_unlock(&user_lock);
    return data ? total : 0;
}
