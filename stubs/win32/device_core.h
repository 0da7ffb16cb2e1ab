/* The device core's inside, shared by the controller (device.c) and the Windows functions over it
 * (setupapi_hid.c: setupapi, hid.dll and the kernel32 file functions; user32.c: the messages). */
#ifndef DEVICE_CORE_H
#define DEVICE_CORE_H

#include <pthread.h>
#include <stdint.h>

#define DEV_INTERFACES 2        /* 0 touch, 1 custom */
#define DEV_INPUT_REPORTS 512   /* input reports kept per open handle (HID ring buffer) */

extern const int dev_input_length[DEV_INTERFACES];
extern const int dev_output_length[DEV_INTERFACES];
extern const int dev_feature_length[DEV_INTERFACES];

/* One lock for the device state and the open handles; dev_cond is broadcast on every change.
 * The parts' hooks are never called with it held. */
extern pthread_mutex_t dev_lock;
extern pthread_cond_t dev_cond;
extern int dev_present;             /* enumerated now */
extern uint32_t dev_generation;     /* counts removals: a handle opened before one is dead */
extern uint16_t dev_vid, dev_pid;   /* enumerated ids, from PFlash at power-up */

/* Starts following device.ini (once); dev_update follows it now. */
void dev_start(void);
void dev_update(void);

/* Reports of the touch interface's features, of the interfaces' output; 1 when taken. */
int dev_get_feature(uint8_t *report, int len);
int dev_set_feature(const uint8_t *report, int len);
void dev_output(int iface, const uint8_t *report, int len);

/* setupapi_hid.c: puts an input report into the open handles of an interface (dev_lock held). */
void hid_input(int iface, const uint8_t *report, int len);
/* user32.c: WM_DEVICECHANGE to the registered windows; a touch report as WM_INPUT. */
void post_device_change(int arrival);
void post_raw_input(const uint8_t *report, int len);

#endif
