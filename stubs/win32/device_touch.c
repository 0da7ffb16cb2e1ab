/* Touch part of the device stand-in (see "Touch, calibration and panel shift" in device.c): the X
 * pointer is the touch panel, button 1 held is a finger on it. A thread with its own X connection
 * polls the pointer every 10 ms and sends touch reports through dev_raw_input, after applying the
 * panel-shift calibration and DX/DY that the program wrote into the parameter memory. */
#include <pthread.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include "win32.h"
#include "device_core.h"

#define RAM_X0 0x0200          /* X0, XN, Y0, YN: the edges as reported (kept by the device) */
#define RAM_DX 0x0208          /* DX, DY: 1/4096 of the range */
#define RAM_CAL_A 0x0210       /* CALIBRATION_A[3], CALIBRATION_B[3] */
#define RAM_CAL_B 0x0216
#define RAM_CAL_EN 0x021C
#define RAM_AUTOCAL_GEN_CONF 0x021E

static volatile int calibrating, stopping;
static pthread_t thread;
static int started;

static int get16(int addr)
{
    return (int16_t)((dev_ram[addr] << 8) | dev_ram[addr + 1]);
}

static void put16(int addr, int value)
{
    dev_ram[addr] = (uint8_t)(value >> 8);
    dev_ram[addr + 1] = (uint8_t)value;
}

static int clamp(long v)
{
    return v < 0 ? 0 : v > 32767 ? 32767 : (int)v;
}

/* A raw position (0..32767) as the device reports it: calibration, then DX/DY. */
static void transform(int rx, int ry, int *x, int *y)
{
    long tx = rx, ty = ry;
    if (get16(RAM_CAL_EN))
    {
        tx = ((long)get16(RAM_CAL_A) * rx + (long)get16(RAM_CAL_A + 2) * ry) / 4096 + get16(RAM_CAL_A + 4);
        ty = ((long)get16(RAM_CAL_B) * rx + (long)get16(RAM_CAL_B + 2) * ry) / 4096 + get16(RAM_CAL_B + 4);
    }
    *x = clamp(tx + get16(RAM_DX) * 8L);
    *y = clamp(ty + get16(RAM_DX + 2) * 8L);
}

static void store_edges(void)
{
    int x, y;
    transform(0, 16384, &x, &y);
    put16(RAM_X0, x);
    transform(32767, 16384, &x, &y);
    put16(RAM_X0 + 2, x);
    transform(16384, 0, &x, &y);
    put16(RAM_X0 + 4, y);
    transform(16384, 32767, &x, &y);
    put16(RAM_X0 + 6, y);
}

/* Report 0x01 with touch 1 at x, y (tip = 1 touching, 0 released): scan time in 100 us units. */
static void send_report(int tip, int x, int y)
{
    uint8_t r[54] = {0};
    struct timespec ts;
    unsigned scan;

    clock_gettime(CLOCK_MONOTONIC, &ts);
    scan = (unsigned)(ts.tv_sec * 10000 + ts.tv_nsec / 100000);
    r[0] = 0x01;
    r[1] = (1 << 3) | tip;
    r[2] = (uint8_t)x;
    r[3] = (uint8_t)(x >> 8) & 0x7F;
    r[4] = (uint8_t)y;
    r[5] = (uint8_t)(y >> 8) & 0x7F;
    r[51] = (uint8_t)scan;
    r[52] = (uint8_t)(scan >> 8);
    r[53] = (uint8_t)tip;
    dev_raw_input(r, sizeof r);
}

static void *touch_thread(void *arg)
{
    Display *dpy;
    int width, height, down = 0;
    (void)arg;

    XInitThreads();
    dpy = XOpenDisplay(NULL);
    if (!dpy)
        return NULL;
    width = DisplayWidth(dpy, DefaultScreen(dpy));
    height = DisplayHeight(dpy, DefaultScreen(dpy));
    while (!stopping)
    {
        Window root, child;
        int px, py, wx, wy, x, y;
        unsigned mask = 0;

        XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &px, &py, &wx, &wy, &mask);
        pthread_mutex_lock(&dev_lock);
        store_edges();
        transform((int)(((long)px * 32767 + width / 2) / width), (int)(((long)py * 32767 + height / 2) / height), &x, &y);
        pthread_mutex_unlock(&dev_lock);
        if ((mask & Button1Mask) && !calibrating)
        {
            send_report(1, x, y);
            down = 1;
        }
        else if (down)
        {
            send_report(0, x, y);
            down = 0;
        }
        usleep(10000);
    }
    return NULL;
}

static void start_touch_thread(void)
{
    started = pthread_create(&thread, NULL, touch_thread, NULL) == 0;
}

/* The thread ends before the library goes away (at exit). */
__attribute__((destructor)) static void stop_touch_thread(void)
{
    if (started)
    {
        stopping = 1;
        pthread_join(thread, NULL);
    }
}

/* DSP commands: 2 starts the auto-calibration (no touches reported while it runs), 0 or 1 ends it;
 * with AUTOCAL_GEN_CONF set, its end generates a fresh configuration: DX/DY 0, calibration off. */
void touch_command(int command, int value)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    (void)value;

    pthread_once(&once, start_touch_thread);
    if (command == 2)
        calibrating = 1;
    else if ((command == 0 || command == 1) && calibrating)
    {
        calibrating = 0;
        pthread_mutex_lock(&dev_lock);
        if (get16(RAM_AUTOCAL_GEN_CONF))
        {
            put16(RAM_DX, 0);
            put16(RAM_DX + 2, 0);
            put16(RAM_CAL_EN, 0);
        }
        pthread_mutex_unlock(&dev_lock);
    }
}
