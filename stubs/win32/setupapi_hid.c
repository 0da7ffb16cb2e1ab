/* Stand-in for setupapi.dll, hid.dll and kernel32's file functions, over the device of device.c:
 * enumerating its two interfaces, opening them, their capabilities, feature, input and output
 * reports (see the protocol block of device.c). */
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include "win32.h"
#include "device_core.h"

typedef struct
{
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct
{
    DWORD cbSize;
    GUID InterfaceClassGuid;
    DWORD Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct
{
    DWORD cbSize;
    WCHAR DevicePath[1];
} SP_DEVICE_INTERFACE_DETAIL_DATA_W;

typedef struct
{
    uint32_t Size;
    uint16_t VendorID, ProductID, VersionNumber;
} HIDD_ATTRIBUTES;

typedef struct
{
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps,
        NumberInputDataIndices, NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices,
        NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define HIDP_STATUS_SUCCESS 0x00110000
#define WAIT_FAILED 0xFFFFFFFF

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

static void interface_path(char *path, size_t size, uint16_t vid, uint16_t pid, int iface)
{
    snprintf(path, size, "\\\\?\\hid#vid_%04x&pid_%04x&mi_%02d#selsatia#{4d1e55b2-f16f-11cf-88cb-001111000030}",
             vid, pid, iface);
}

/* ---- setupapi: a device information set holds the interfaces present when it was made ---- */

typedef struct
{
    int count;
    uint16_t vid, pid;
} DEVINFO_SET;

void HidD_GetHidGuid(GUID *guid)
{
    *guid = hid_guid;
}

void *SetupDiGetClassDevsW(const GUID *guid, const WCHAR *enumerator, void *hwnd, DWORD flags)
{
    DEVINFO_SET *set = calloc(1, sizeof *set);
    (void)enumerator;
    (void)hwnd;
    (void)flags;
    dev_start();
    dev_update();
    pthread_mutex_lock(&dev_lock);
    if (guid && memcmp(guid, &hid_guid, sizeof hid_guid) == 0 && dev_present)
    {
        set->count = DEV_INTERFACES;
        set->vid = dev_vid;
        set->pid = dev_pid;
    }
    pthread_mutex_unlock(&dev_lock);
    return set;
}

BOOL SetupDiEnumDeviceInterfaces(DEVINFO_SET *set, void *devinfo, const GUID *guid, DWORD index,
                                 SP_DEVICE_INTERFACE_DATA *data)
{
    (void)devinfo;
    if (!set || !data || data->cbSize != sizeof *data || memcmp(guid, &hid_guid, sizeof hid_guid) != 0
        || index >= (DWORD)set->count)
        return 0;
    data->InterfaceClassGuid = hid_guid;
    data->Flags = 1; /* SPINT_ACTIVE */
    data->Reserved = index;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetailW(DEVINFO_SET *set, const SP_DEVICE_INTERFACE_DATA *data,
                                      SP_DEVICE_INTERFACE_DETAIL_DATA_W *detail, DWORD size, DWORD *required,
                                      void *devinfo)
{
    char path[256];
    DWORD need;

    (void)devinfo;
    if (!set || !data || data->Reserved >= (uintptr_t)set->count)
        return 0;
    interface_path(path, sizeof path, set->vid, set->pid, (int)data->Reserved);
    need = (DWORD)(offsetof(SP_DEVICE_INTERFACE_DETAIL_DATA_W, DevicePath) + (strlen(path) + 1) * sizeof(WCHAR));
    if (required)
        *required = need;
    if (!detail || size < need || detail->cbSize != sizeof *detail)
        return 0;
    utf8_to_wide(path, detail->DevicePath, (int)strlen(path) + 1);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(DEVINFO_SET *set)
{
    free(set);
    return 1;
}

/* ---- kernel32 file functions over the interfaces ---- */

#define MAX_HANDLES 64
#define HANDLE_BASE 0x5E1A000

typedef struct
{
    int used, readers, iface;
    uint32_t generation, cancels;
    int head, count;
    uint8_t (*reports)[65];
} HID_HANDLE;

static HID_HANDLE handles[MAX_HANDLES];

/* The open handle behind h (dev_lock held), or NULL. */
static HID_HANDLE *handle_of(void *h)
{
    intptr_t i = (intptr_t)h - HANDLE_BASE;
    return i >= 0 && i < MAX_HANDLES && handles[i].used ? &handles[i] : NULL;
}

/* The open handle behind h while the device it was opened on is there (dev_lock held). */
static HID_HANDLE *live_handle(void *h)
{
    HID_HANDLE *handle = handle_of(h);
    return handle && dev_present && handle->generation == dev_generation ? handle : NULL;
}

static void release(HID_HANDLE *handle)
{
    if (!handle->used && handle->readers == 0)
    {
        free(handle->reports);
        handle->reports = NULL;
    }
}

void hid_input(int iface, const uint8_t *report, int len)
{
    int i, n = len < dev_input_length[iface] ? len : dev_input_length[iface];

    for (i = 0; i < MAX_HANDLES; i++)
    {
        HID_HANDLE *h = &handles[i];
        uint8_t *slot;
        if (!h->used || h->iface != iface || h->generation != dev_generation)
            continue;
        if (h->count == DEV_INPUT_REPORTS)
        {
            h->head = (h->head + 1) % DEV_INPUT_REPORTS;
            h->count--;
        }
        slot = h->reports[(h->head + h->count) % DEV_INPUT_REPORTS];
        memset(slot, 0, sizeof h->reports[0]);
        memcpy(slot, report, (size_t)n);
        h->count++;
    }
}

void *CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags,
                  void *template_file)
{
    char path[512], expected[256];
    void *result = INVALID_HANDLE_VALUE;
    int iface, i;

    (void)access;
    (void)share;
    (void)security;
    (void)disposition;
    (void)flags;
    (void)template_file;
    wide_to_utf8(name, path, sizeof path);
    dev_start();
    pthread_mutex_lock(&dev_lock);
    for (iface = 0; iface < DEV_INTERFACES && dev_present; iface++)
    {
        interface_path(expected, sizeof expected, dev_vid, dev_pid, iface);
        if (strcasecmp(path, expected) != 0)
            continue;
        for (i = 0; i < MAX_HANDLES; i++)
            if (!handles[i].used && handles[i].readers == 0)
                break;
        if (i == MAX_HANDLES)
            break;
        memset(&handles[i], 0, sizeof handles[i]);
        handles[i].used = 1;
        handles[i].iface = iface;
        handles[i].generation = dev_generation;
        handles[i].reports = calloc(DEV_INPUT_REPORTS, sizeof handles[i].reports[0]);
        result = (void *)(intptr_t)(HANDLE_BASE + i);
        break;
    }
    pthread_mutex_unlock(&dev_lock);
    return result;
}

BOOL ReadFile(void *h, void *buffer, DWORD size, DWORD *read, void *overlapped)
{
    HID_HANDLE *handle;
    uint32_t cancels;
    int ok = 0;

    (void)overlapped;
    if (read)
        *read = 0;
    pthread_mutex_lock(&dev_lock);
    handle = live_handle(h);
    if (handle && size >= (DWORD)dev_input_length[handle->iface])
    {
        cancels = handle->cancels;
        handle->readers++;
        while (handle->used && handle->cancels == cancels && dev_present && handle->generation == dev_generation
               && handle->count == 0)
        {
            struct timespec until;
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_nsec += 50 * 1000000;
            if (until.tv_nsec >= 1000000000)
            {
                until.tv_sec++;
                until.tv_nsec -= 1000000000;
            }
            pthread_cond_timedwait(&dev_cond, &dev_lock, &until);
        }
        ok = handle->used && handle->cancels == cancels && dev_present && handle->generation == dev_generation;
        if (ok)
        {
            memcpy(buffer, handle->reports[handle->head], (size_t)dev_input_length[handle->iface]);
            handle->head = (handle->head + 1) % DEV_INPUT_REPORTS;
            handle->count--;
            if (read)
                *read = (DWORD)dev_input_length[handle->iface];
        }
        handle->readers--;
        release(handle);
    }
    pthread_mutex_unlock(&dev_lock);
    return ok;
}

BOOL WriteFile(void *h, const void *buffer, DWORD size, DWORD *written, void *overlapped)
{
    HID_HANDLE *handle;
    int iface = -1;

    (void)overlapped;
    if (written)
        *written = 0;
    pthread_mutex_lock(&dev_lock);
    handle = live_handle(h);
    if (handle && size == (DWORD)dev_output_length[handle->iface])
        iface = handle->iface;
    pthread_mutex_unlock(&dev_lock);
    if (iface < 0)
        return 0;
    dev_output(iface, buffer, (int)size);
    if (written)
        *written = size;
    return 1;
}

BOOL CancelIo(void *h)
{
    HID_HANDLE *handle;

    pthread_mutex_lock(&dev_lock);
    handle = handle_of(h);
    if (handle)
        handle->cancels++;
    pthread_cond_broadcast(&dev_cond);
    pthread_mutex_unlock(&dev_lock);
    return handle != NULL;
}

BOOL CloseHandle(void *h)
{
    HID_HANDLE *handle;

    pthread_mutex_lock(&dev_lock);
    handle = handle_of(h);
    if (handle)
    {
        handle->used = 0;
        release(handle);
    }
    pthread_cond_broadcast(&dev_cond);
    pthread_mutex_unlock(&dev_lock);
    return handle != NULL;
}

/* A file handle is signalled when it has no I/O pending: here at once. */
DWORD WaitForSingleObject(void *h, DWORD ms)
{
    HID_HANDLE *handle;

    (void)ms;
    pthread_mutex_lock(&dev_lock);
    handle = handle_of(h);
    pthread_mutex_unlock(&dev_lock);
    return handle ? 0 : WAIT_FAILED;
}

/* ---- hid.dll ---- */

/* The interface of a live handle opened on it, or -1. */
static int live_interface(void *h)
{
    HID_HANDLE *handle;
    int iface;

    pthread_mutex_lock(&dev_lock);
    handle = live_handle(h);
    iface = handle ? handle->iface : -1;
    pthread_mutex_unlock(&dev_lock);
    return iface;
}

BOOL HidD_GetAttributes(void *h, HIDD_ATTRIBUTES *attributes)
{
    HID_HANDLE *handle;

    pthread_mutex_lock(&dev_lock);
    handle = live_handle(h);
    if (handle)
    {
        attributes->VendorID = dev_vid;
        attributes->ProductID = dev_pid;
    }
    pthread_mutex_unlock(&dev_lock);
    if (handle)
        attributes->VersionNumber = (uint16_t)((uint32_t)dev_ini_int("firmware_id", 0) >> 16);
    return handle != NULL;
}

BOOL HidD_GetPreparsedData(void *h, int **preparsed)
{
    int iface = live_interface(h);

    if (iface < 0)
        return 0;
    *preparsed = malloc(sizeof(int));
    **preparsed = iface;
    return 1;
}

BOOL HidD_FreePreparsedData(int *preparsed)
{
    free(preparsed);
    return 1;
}

int HidP_GetCaps(const int *preparsed, HIDP_CAPS *caps)
{
    int iface = *preparsed;

    memset(caps, 0, sizeof *caps);
    caps->UsagePage = iface == 0 ? 0x0D : 0xFF00;
    caps->Usage = iface == 0 ? 0x04 : 0x01;
    caps->InputReportByteLength = (uint16_t)dev_input_length[iface];
    caps->OutputReportByteLength = (uint16_t)dev_output_length[iface];
    caps->FeatureReportByteLength = (uint16_t)dev_feature_length[iface];
    caps->NumberLinkCollectionNodes = 1;
    return HIDP_STATUS_SUCCESS;
}

BOOL HidD_GetFeature(void *h, void *report, DWORD size)
{
    int iface = live_interface(h);
    return iface == 0 && size == (DWORD)dev_feature_length[0] && dev_get_feature(report, (int)size);
}

BOOL HidD_SetFeature(void *h, const void *report, DWORD size)
{
    int iface = live_interface(h);
    return iface == 0 && size == (DWORD)dev_feature_length[0] && dev_set_feature(report, (int)size);
}
