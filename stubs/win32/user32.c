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
