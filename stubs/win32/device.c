/* Stand-in of the SelsaTia touch controller (a device, not the product): a plain simulated USB HID
 * controller behind the setupapi / hid.dll / kernel32 file functions of this library. Its identity,
 * attachment and panel come from device.ini (path: $SELSATIA_DEVICE_INI, else device.ini beside
 * this library, else stubs/win32/device.ini of the working directory or of the nearest folder above
 * this library that has it); what the program writes stays in its memory.
 *
 * ==== Protocol (decided here once; the C# side speaks the same) ====
 *
 * Enumeration. One device, VID/PID from its parameter flash (initially device.ini vid/pid), and,
 * while the debug firmware runs, PID_DBG. It has two HID interfaces (collections), listed by
 * SetupDiEnumDeviceInterfaces in this order with paths
 *   \\?\hid#vid_VVVV&pid_PPPP&mi_0N#selsatia#{4d1e55b2-f16f-11cf-88cb-001111000030}   (N = 0, 1)
 * HidD_GetAttributes gives VID/PID (VersionNumber = firmware id >> 16). iInterface 0 = touch
 * interface, 1 = custom interface.
 *   touch interface : usage page 0x0D usage 0x04; input 54 bytes (touch report 0x01, delivered as
 *                     raw input only), output 8 (wake-up, WakeUp_Device: no other effect),
 *                     feature 258 bytes.
 *   custom interface: usage page 0xFF00 usage 0x01; input 65 bytes (ReadFile), output 1032 bytes
 *                     (WriteFile), feature 258 (none answered).
 * HidD_GetFeature/SetFeature buffers are the feature length, WriteFile's the output length (else
 * they fail, as on Windows); byte 0 is the report id. A feature the device does not know fails.
 *
 * Handles (CreateFile of a path above): each open handle keeps its own ring of up to 512 input
 * reports, the oldest dropped when full (the HID driver's ring buffer). ReadFile blocks until a
 * report comes, or fails on CancelIo / CloseHandle of the handle or on removal. A handle opened
 * before a removal stays dead (every call fails) even when the device comes back.
 *
 * Attachment. device.ini is read again while running (checked every 300 ms, when its modification
 * time changes): attached=0 takes the device away (removal), attached=1 brings it back (arrival, a
 * power-up). Another device.ini file (another $SELSATIA_DEVICE_INI) is another device: its PFlash
 * starts from that file. Unplugging keeps PFlash. At power-up RAM = PFlash.
 * Each arrival / removal posts one WM_DEVICECHANGE (wParam DBT_DEVICEARRIVAL 0x8000 /
 * DBT_DEVICEREMOVECOMPLETE 0x8004, lParam 0) to every live window given to RegisterDeviceNotification.
 *
 * Feature reports of the touch interface:
 *   0xF2 get: [1..4] firmware id, [5..8] hardware id, [9..12] serial (little endian),
 *             [13] touches per report (10), [14] bytes per touch (5), [15] CS channels (frame
 *             width, <= 96), [16] CD channels (frame height, <= 54).
 *   0x44 get: [1] max touches (device.ini touches), [2..257] hardware signature (the hardware id,
 *             little endian, repeated).
 *   DSP command (marker 0xF1, or 0x04 for firmware ids below 0x13140000; the device takes both),
 *             set: the DspCmdStruct
 *             [0] marker, [1..2] seq, [3] command, [4] value, [5] arg1. Commands:
 *             0 reset streaming count, 1 stop, 2 start auto-calibration, 5 image readout on(1)/off(0),
 *             6 debug interface on(1)/off(0), 0x10 image source, 0x0B with value 0x5A: watchdog reset
 *             (the watchdog counter expires 1 s later: the device goes away, as an unplug, and comes
 *             back about 3 s after that). The core hands every other command to adc_command and
 *             touch_command.
 *   0xF3 random access to the parameter memory (64 KiB RAM, address big endian in 4 bytes):
 *     set [0xF3, n+4 (n <= 56), addr, data(n)]            write n bytes at addr
 *     set [0xF3, 4, addr] then [0xF3, 0x40|len, data(len)]  write a long value, packet after packet
 *     set [0xF3, 0x80|n, addr] then get 0xF3 -> [0xF3, n, addr, data(n)]   read n (<= 56) bytes
 *     (each get answers the last read request from RAM as it is now; none yet: the get fails;
 *     beyond 64 KiB: the set fails)
 *   Parameters at fixed addresses: 0x0010 VID, 0x0012 PID, 0x0014 PID_DBG (16 bit, big endian),
 *   0x0020 XMLS_ID1, 0x0024 XMLS_ID2 (32 bit, big endian; initially device.ini xmls_id1/xmls_id2).
 *   The parameter flash (PFlash) keeps a
 *   copy: PFlash write (opcode 8, or 7 GD25Q) stores RAM to PFlash, opcode 9 restores RAM from it;
 *   at power-up RAM = PFlash, and the device enumerates with the VID/PID found there.
 *
 * Input reports of the custom interface (ReadFile, 65 bytes, [0] = 0):
 *   image samples while image readout is on: [1] 0xAD, [2] frame counter, [3..4] first sample
 *     index (little endian), [5] n (<= 29), [6..] n samples, 16 bit little endian. A frame is
 *     width x height samples, index = cd * width + cs.
 *   flash answers: see Flash below.
 * The program (usbHidCommunication) keeps them too, in order, up to 512 (oldest dropped):
 * usbWorkerThread ReadFile's them, read_bytes takes the oldest (waiting up to 100 ms). What stays
 * there (e.g. image samples of OPEN's readout) is read first; send_bytes_synchronous (a flash
 * packet) drops what was queued before it, so its answer is the next report.
 *
 * Touch reports (raw input, WM_INPUT to the window given to RegisterRawInputDevices):
 *   [0] 0x01, then 10 touches of 5 bytes: [(n << 3) | tip] (n = touch number 1..10, 0 = none),
 *   x low, x high (7 bits), y low, y high (7 bits), x and y 0..32767; then 2 bytes scan time,
 *   then the number of valid touches.
 *   WM_INPUT goes to the window of the last RegisterRawInputDevices of usage page 0x0D, wParam
 *   RIM_INPUT (0), lParam an HRAWINPUT that GetRawInputData resolves (the last 64 stay valid) to
 *   the 64-bit RAWINPUT: header 24 bytes {dwType 2 (HID), dwSize, hDevice, wParam}, then RAWHID
 *   {dwSizeHid 54, dwCount 1, bRawData}.
 *
 * == Flash (custom interface output reports, flash.Flash's packets) ==
 * Firmware flash: 256 KiB, blank (0xFF) at first; it keeps what is written while the library is loaded
 * (a reboot keeps it). Each output report of the custom interface is a host-to-device packet of
 * 32-bit addresses (stHost2DevFlashPacket; offsets count [0], the report id 0):
 *   [1..2] checksum, [3] opcode, [4] opcode high byte, [5..6] n = data bytes (<= 256), [7..9] address
 *   (write) or size (checksum request), [10] encrypt (1 on the first packet of an encrypted image, 2 on
 *   the next; the image is kept as written), [13..] the n data bytes; little endian. A checksum request of
 *   a type 2 or 3 image carries n = 3: the image's start offset (4096, 32768), which this device, whose
 *   image is written from address 0, does not use.
 *   checksum = MISR over the 8 + n bytes from [5]: s = 0, then for each byte b
 *   s = (((s << 1) | ((s >> 15 ^ s >> 4 ^ s >> 2 ^ s >> 1) & 1)) ^ b) & 0xFFFF.
 * A packet whose checksum differs (or n > 256) is rejected: its command gets status 1, nothing is done.
 * Opcodes (command id = opcode | high byte << 8), each done at once:
 *   1 erase (all 0xFF); 2 write n bytes at the address (programming clears bits only, flash &= data,
 *   as NOR flash; past the end: status 2); 5 checksum = MISR over flash bytes 0 .. size-1 (size past the
 *   end: status 2); 6 init (legacy; nothing to do); 8, and 7 (GD25Q), store RAM to PFlash; 9 restore RAM
 *   from PFlash; 4 status request; any other: status 3.
 * Status request (opcode 4): the device queues an input report (65 bytes) holding stDev2HostFlashPacket:
 *   [0] 0, [1..2] checksum = MISR over the 4 + n bytes from [5], [3..4] the id of the last command,
 *   [5..6] n (2 after a checksum request, else 0), [7..8] its status (0 done, 1 bad packet checksum,
 *   2 out of the flash, 3 unknown opcode), [9..10] the checksum of opcode 5. A status request that is
 *   itself rejected is answered as command 4, status 1.
 * Legacy (1035 bytes, checksum 0xFFFE) and 16-bit packets are not spoken: this is a 32-bit firmware.
 * Firmware files (flash.Flash.LoadFirmware): a plain image, or "STFW", type (0..3), encrypt (0/1), the
 *   image, MISR of the image (2 bytes, little endian); the device's checksum is that of the image.
 *
 * == ADC frames (Open/Short and Noise) ==
 *   DSP command 5 value 1 switches the image readout on, value 0 off (device_adc.c). While it is on,
 *   a thread of the device makes one frame every 5 ms and queues it as image-sample input reports
 *   (above): 29 samples a report from index 0 up, the last report shorter, the frame counter one up
 *   a frame. The frame is device.ini cs x cd (the 0xF2 width/height, at most 96 x 54), read when
 *   the readout starts. Sample = adc_baseline + noise, uniform in [-adc_noise, +adc_noise]; a cell
 *   of open_cells reads adc_baseline / 4, one of short_cells adc_baseline * 7 / 4 (with the same
 *   noise), clipped to 0..65535. The program switches the readout on around its frame reads
 *   (OpenShort, NoiseTest and their golden file) and off after them.
 *
 * == Touch, calibration and panel shift ==
 *   (device_touch.c) The X pointer is the panel: a thread with its own X connection polls it every
 *   10 ms; while button 1 is held it sends a report with touch 1 (tip 1) at the pointer, scaled
 *   (p * 32767 + size / 2) / size of the screen, and one report with tip 0 when the button goes up.
 *   Scan time = 100 us ticks (16 bit). The thread starts with the first DSP command.
 *   Parameter memory of the touch part (16 bit, big endian, through 0xF3):
 *     0x0200 X0, 0x0202 Xn, 0x0204 Y0, 0x0206 Yn  edges as reported: the report of the raw left,
 *            right (at mid height), top, bottom (at mid width) edge; kept by the device, read only.
 *     0x0208 DX, 0x020A DY (signed)   shift in 1/4096 of the range (USER_DEFINE_FACTOR_RANGE).
 *     0x0210 CALIBRATION_A[0..2], 0x0216 CALIBRATION_B[0..2] (signed): [0], [1] factors,
 *            4096 = 1.0, [2] offset in 0..32767 units; applied while 0x021C CALIBRATION_EN != 0.
 *     0x021E AUTOCAL_GEN_CONF.
 *   Report = clamp(0..32767) of: x' = (A0 x + A1 y) / 4096 + A2, y' = (B0 x + B1 y) / 4096 + B2
 *   (when enabled), then + 8 DX, + 8 DY.
 *   DSP command 2 starts the auto-calibration: no touches are reported until command 0 or 1
 *   ends it; if AUTOCAL_GEN_CONF is set then, the end generates a fresh configuration: DX = DY =
 *   0, CALIBRATION_EN = 0.
 *   PanelShift writes A0 = AffineA00, A1 = AffineA01 * H / W, A2 = OffsetX, B0 = AffineA10 * W / H,
 *   B1 = AffineA11, B2 = OffsetY (W, H: the screen), measuring with CALIBRATION_EN = 0 first;
 *   Inverse Edge Corner reads them back (identity when not enabled). PSEdgeForm's TXT file: eight
 *   numbers DX0 DY0 DX1 DY1 DX2 DY2 DX3 DY3 (pixels; top-left, top-right, bottom-left, bottom-right).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "win32.h"
#include "device_core.h"

uint8_t dev_ram[65536];
uint8_t dev_pflash[65536];

const int dev_input_length[DEV_INTERFACES] = { 54, 65 };
const int dev_output_length[DEV_INTERFACES] = { 8, 1032 };
const int dev_feature_length[DEV_INTERFACES] = { 258, 258 };

pthread_mutex_t dev_lock = PTHREAD_MUTEX_INITIALIZER;
pthread_cond_t dev_cond = PTHREAD_COND_INITIALIZER;
int dev_present;
uint32_t dev_generation;
uint16_t dev_vid, dev_pid;

static int64_t reboot_until;            /* ms; 0: not rebooting */
static int64_t watchdog_at;             /* ms; 0: no watchdog reset pending */
static uint32_t ra_read_addr, ra_read_len, ra_write_addr;
static int ra_long_write;

/* ---- device.ini ---- */

#define INI_KEYS 64
static pthread_mutex_t ini_lock = PTHREAD_MUTEX_INITIALIZER;
static char ini_file[1024];
static struct stat ini_stat;
static char ini_keys[INI_KEYS][64], ini_values[INI_KEYS][512];
static int ini_count;

static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = 0;
    return s;
}

static void ini_path(char *path, size_t size)
{
    const char *env = getenv("SELSATIA_DEVICE_INI");
    Dl_info info;
    char *slash;

    if (env && *env)
    {
        snprintf(path, size, "%s", env);
        return;
    }
    snprintf(path, size, "stubs/win32/device.ini");
    if (dladdr((void *)ini_path, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')))
    {
        char dir[1024];
        snprintf(dir, sizeof dir, "%.*s", (int)(slash - info.dli_fname), info.dli_fname);
        snprintf(path, size, "%s/device.ini", dir);
        if (access(path, R_OK) == 0)
            return;
        /* stubs/win32/device.ini of the working directory, else of a folder above this library */
        snprintf(path, size, "stubs/win32/device.ini");
        while (access(path, R_OK) != 0 && (slash = strrchr(dir, '/')))
        {
            snprintf(path, size, "%s/stubs/win32/device.ini", dir);
            *slash = 0;
        }
        if (access(path, R_OK) != 0)
            snprintf(path, size, "stubs/win32/device.ini");
    }
}

/* Reads device.ini again when it is another file or has changed; 1 when it is another file. */
static int ini_refresh(void)
{
    char path[1024], line[1024];
    struct stat st;
    int other, in_device = 0;
    FILE *f;

    ini_path(path, sizeof path);
    if (stat(path, &st) != 0)
        memset(&st, 0, sizeof st);
    pthread_mutex_lock(&ini_lock);
    other = strcmp(path, ini_file) != 0;
    if (other || st.st_mtim.tv_sec != ini_stat.st_mtim.tv_sec || st.st_mtim.tv_nsec != ini_stat.st_mtim.tv_nsec
        || st.st_size != ini_stat.st_size || st.st_ino != ini_stat.st_ino)
    {
        snprintf(ini_file, sizeof ini_file, "%s", path);
        ini_stat = st;
        ini_count = 0;
        f = fopen(path, "r");
        while (f && fgets(line, sizeof line, f))
        {
            char *s = trim(line), *eq;
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close)
                    *close = 0;
                in_device = strcasecmp(trim(s + 1), "device") == 0;
                continue;
            }
            eq = strchr(s, '=');
            if (!in_device || !eq || *s == ';' || *s == '#' || ini_count == INI_KEYS)
                continue;
            *eq = 0;
            snprintf(ini_keys[ini_count], sizeof ini_keys[0], "%s", trim(s));
            snprintf(ini_values[ini_count], sizeof ini_values[0], "%s", trim(eq + 1));
            ini_count++;
        }
        if (f)
            fclose(f);
    }
    pthread_mutex_unlock(&ini_lock);
    return other;
}

const char *dev_ini(const char *key, const char *def)
{
    static __thread char values[4][512];
    static __thread int next;
    const char *found = def;
    char *value = values[next++ & 3];
    int i;

    pthread_mutex_lock(&ini_lock);
    for (i = 0; i < ini_count; i++)
        if (strcasecmp(ini_keys[i], key) == 0)
            found = ini_values[i];
    snprintf(value, sizeof values[0], "%.511s", found ? found : "");
    pthread_mutex_unlock(&ini_lock);
    return found ? value : NULL;
}

int dev_ini_int(const char *key, int def)
{
    const char *value = dev_ini(key, NULL);
    char *end;
    unsigned long n;

    if (!value || !*value)
        return def;
    n = strtoul(value, &end, 0);
    return end == value ? def : (int)n;
}

/* ---- memory and attachment ---- */

static void put16(uint8_t *m, uint32_t a, uint32_t v)
{
    m[a] = (uint8_t)(v >> 8);
    m[a + 1] = (uint8_t)v;
}

static void put32(uint8_t *m, uint32_t a, uint32_t v)
{
    put16(m, a, v >> 16);
    put16(m, a + 2, v);
}

static void put_le32(uint8_t *m, uint32_t v)
{
    m[0] = (uint8_t)v;
    m[1] = (uint8_t)(v >> 8);
    m[2] = (uint8_t)(v >> 16);
    m[3] = (uint8_t)(v >> 24);
}

static uint32_t get32(const uint8_t *m)
{
    return (uint32_t)m[0] << 24 | (uint32_t)m[1] << 16 | (uint32_t)m[2] << 8 | m[3];
}

/* A new device: its parameter flash from device.ini. */
static void pflash_init(void)
{
    memset(dev_pflash, 0, sizeof dev_pflash);
    put16(dev_pflash, 0x10, (uint32_t)dev_ini_int("vid", 0x0A45));
    put16(dev_pflash, 0x12, (uint32_t)dev_ini_int("pid", 0x7660));
    put16(dev_pflash, 0x14, (uint32_t)dev_ini_int("pid_dbg", 0x7661));
    put32(dev_pflash, 0x20, (uint32_t)dev_ini_int("xmls_id1", 0));
    put32(dev_pflash, 0x24, (uint32_t)dev_ini_int("xmls_id2", 0));
}

static void power_up(void)
{
    memcpy(dev_ram, dev_pflash, sizeof dev_ram);
    dev_vid = (uint16_t)(dev_pflash[0x10] << 8 | dev_pflash[0x11]);
    dev_pid = (uint16_t)(dev_pflash[0x12] << 8 | dev_pflash[0x13]);
    ra_read_len = 0;
    ra_long_write = 0;
}

void dev_update(void)
{
    int other = ini_refresh(), present, removed = 0, arrived = 0, expired;

    pthread_mutex_lock(&dev_lock);
    expired = watchdog_at && now_ms() >= watchdog_at;
    pthread_mutex_unlock(&dev_lock);
    if (expired)
        dev_reboot(3000);

    pthread_mutex_lock(&dev_lock);
    if (other)
    {
        if (dev_present)
        {
            dev_present = 0;
            dev_generation++;
            removed = 1;
        }
        watchdog_at = 0;
        reboot_until = 0;
        pflash_init();
    }
    if (reboot_until && now_ms() >= reboot_until)
        reboot_until = 0;
    present = dev_ini_int("attached", 1) != 0 && reboot_until == 0;
    if (present != dev_present)
    {
        dev_present = present;
        if (present)
        {
            power_up();
            arrived = 1;
        }
        else
        {
            dev_generation++;
            watchdog_at = 0;
            removed = 1;
        }
    }
    pthread_cond_broadcast(&dev_cond);
    pthread_mutex_unlock(&dev_lock);
    if (removed)
        post_device_change(0);
    if (arrived)
        post_device_change(1);
}

static void *dev_watch(void *unused)
{
    (void)unused;
    for (;;)
    {
        usleep(300 * 1000);
        dev_update();
    }
    return NULL;
}

static void dev_start_once(void)
{
    pthread_t thread;
    dev_update();
    if (pthread_create(&thread, NULL, dev_watch, NULL) == 0)
        pthread_detach(thread);
}

void dev_start(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, dev_start_once);
}

void dev_reboot(int ms)
{
    int removed = 0;

    pthread_mutex_lock(&dev_lock);
    reboot_until = now_ms() + ms;
    watchdog_at = 0;
    if (dev_present)
    {
        dev_present = 0;
        dev_generation++;
        removed = 1;
    }
    pthread_cond_broadcast(&dev_cond);
    pthread_mutex_unlock(&dev_lock);
    if (removed)
        post_device_change(0);
}

void dev_queue_input(const uint8_t *report, int len)
{
    pthread_mutex_lock(&dev_lock);
    if (dev_present)
        hid_input(1, report, len);
    pthread_cond_broadcast(&dev_cond);
    pthread_mutex_unlock(&dev_lock);
}

void dev_raw_input(const uint8_t *report, int len)
{
    int present;

    pthread_mutex_lock(&dev_lock);
    present = dev_present;
    pthread_mutex_unlock(&dev_lock);
    if (present)
        post_raw_input(report, len);
}

/* ---- reports ---- */

int dev_get_feature(uint8_t *r, int len)
{
    uint32_t hardware_id = (uint32_t)dev_ini_int("hardware_id", 0);
    int cs = dev_ini_int("cs", 32), cd = dev_ini_int("cd", 18), i, ok = 1;

    memset(r + 1, 0, (size_t)len - 1);
    switch (r[0])
    {
    case 0xF2:
        put_le32(r + 1, (uint32_t)dev_ini_int("firmware_id", 0));
        put_le32(r + 5, hardware_id);
        put_le32(r + 9, (uint32_t)dev_ini_int("serial", 0));
        r[13] = 10;
        r[14] = 5;
        r[15] = (uint8_t)(cs > 96 ? 96 : cs);
        r[16] = (uint8_t)(cd > 54 ? 54 : cd);
        break;
    case 0x44:
        r[1] = (uint8_t)dev_ini_int("touches", 10);
        for (i = 0; i < 256; i++)
            r[2 + i] = (uint8_t)(hardware_id >> (8 * (i % 4)));
        break;
    case 0xF3:
        pthread_mutex_lock(&dev_lock);
        ok = ra_read_len > 0;
        if (ok)
        {
            r[1] = (uint8_t)ra_read_len;
            put32(r, 2, ra_read_addr);
            memcpy(r + 6, dev_ram + ra_read_addr, ra_read_len);
        }
        pthread_mutex_unlock(&dev_lock);
        break;
    default:
        ok = 0;
    }
    return ok;
}

static int random_access(const uint8_t *r)
{
    uint32_t n = r[1] & 0x3F, addr = get32(r + 2);
    int ok = 1;

    pthread_mutex_lock(&dev_lock);
    if (r[1] & 0x80)
    {
        ok = n > 0 && n <= 56 && addr + n <= sizeof dev_ram;
        if (ok)
        {
            ra_read_addr = addr;
            ra_read_len = n;
        }
    }
    else if (r[1] & 0x40)
    {
        ok = ra_long_write && ra_write_addr + n <= sizeof dev_ram;
        if (ok)
        {
            memcpy(dev_ram + ra_write_addr, r + 2, n);
            ra_write_addr += n;
        }
    }
    else if (n == 4)
    {
        ok = addr < sizeof dev_ram;
        ra_long_write = ok;
        ra_write_addr = addr;
    }
    else
    {
        ok = n > 4 && addr + n - 4 <= sizeof dev_ram;
        if (ok)
            memcpy(dev_ram + addr, r + 6, n - 4);
    }
    pthread_mutex_unlock(&dev_lock);
    return ok;
}

int dev_set_feature(const uint8_t *r, int len)
{
    (void)len;
    if (r[0] == 0xF3)
        return random_access(r);
    if (r[0] != 0xF1 && r[0] != 0x04)
        return 0;
    if (r[3] == 0x0B && r[4] == 0x5A)
    {
        pthread_mutex_lock(&dev_lock);
        watchdog_at = now_ms() + 1000;
        pthread_mutex_unlock(&dev_lock);
    }
    else
    {
        adc_command(r[3], r[4]);
        touch_command(r[3], r[4]);
    }
    return 1;
}

void dev_output(int iface, const uint8_t *report, int len)
{
    if (iface == 1)
        flash_output_report(report, len);
}
