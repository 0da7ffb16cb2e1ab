/* Stand-in device, flash part: the firmware flash and the flash packets that flash.Flash writes to
 * the custom interface (protocol: device.c, "== Flash =="). */
#include <string.h>
#include "win32.h"
#include "device_core.h"

#define FLASH_SIZE 0x40000

static uint8_t flash_mem[FLASH_SIZE];
static int flash_ready;
/* the last command: id, status, answer data and its length */
static unsigned last_cmd, last_status, last_data, last_len;

/* One step of the 16-bit signature register (flash.Flash.MISR). */
static unsigned misr(unsigned signature, unsigned data)
{
    unsigned feedback = ((signature >> 15) ^ (signature >> 4) ^ (signature >> 2) ^ (signature >> 1)) & 1u;
    return (((signature << 1) | feedback) ^ data) & 0xFFFFu;
}

/* Queues the answer to a status request: the last command's id, status and data. */
static void flash_answer(void)
{
    uint8_t r[65];
    unsigned sum = 0, i;

    memset(r, 0, sizeof r);
    r[3] = last_cmd & 0xFF;
    r[4] = (last_cmd >> 8) & 0xFF;
    r[5] = last_len;
    r[7] = last_status & 0xFF;
    r[8] = (last_status >> 8) & 0xFF;
    r[9] = last_data & 0xFF;
    r[10] = (last_data >> 8) & 0xFF;
    for (i = 0; i < 4 + last_len; i++)
        sum = misr(sum, r[5 + i]);
    r[1] = sum & 0xFF;
    r[2] = (sum >> 8) & 0xFF;
    dev_queue_input(r, sizeof r);
}

int flash_output_report(const uint8_t *report, int len)
{
    unsigned cmd, n, addr, sum = 0, i;
    int ok;

    if (!flash_ready)
    {
        memset(flash_mem, 0xFF, sizeof flash_mem);
        flash_ready = 1;
    }
    if (len < 13)
        return 0;
    cmd = report[3] | (report[4] << 8);
    n = report[5] | (report[6] << 8);
    addr = report[7] | (report[8] << 8) | (report[9] << 16);
    ok = n <= 256 && 13 + n <= (unsigned)len;
    if (ok)
    {
        for (i = 0; i < 8 + n; i++)
            sum = misr(sum, report[5 + i]);
        ok = sum == (unsigned)(report[1] | (report[2] << 8));
    }
    if (cmd == 4 && ok)
    {
        flash_answer();
        return 1;
    }

    last_cmd = cmd;
    last_status = 0;
    last_data = 0;
    last_len = 0;
    if (!ok)
    {
        last_status = 1;
        if (cmd == 4)
            flash_answer();
        return 1;
    }
    switch (cmd)
    {
    case 1: /* erase */
        memset(flash_mem, 0xFF, sizeof flash_mem);
        break;
    case 2: /* write: programming clears bits only */
        if (addr + n > FLASH_SIZE)
        {
            last_status = 2;
            break;
        }
        for (i = 0; i < n; i++)
            flash_mem[addr + i] &= report[13 + i];
        break;
    case 5: /* checksum of the first addr bytes */
        if (addr > FLASH_SIZE)
        {
            last_status = 2;
            break;
        }
        for (sum = 0, i = 0; i < addr; i++)
            sum = misr(sum, flash_mem[i]);
        last_data = sum;
        last_len = 2;
        break;
    case 6: /* init */
        break;
    case 7: /* store RAM to PFlash (GD25Q) */
    case 8: /* store RAM to PFlash */
        pthread_mutex_lock(&dev_lock);
        memcpy(dev_pflash, dev_ram, sizeof dev_pflash);
        pthread_mutex_unlock(&dev_lock);
        break;
    case 9: /* restore RAM from PFlash */
        pthread_mutex_lock(&dev_lock);
        memcpy(dev_ram, dev_pflash, sizeof dev_ram);
        pthread_mutex_unlock(&dev_lock);
        break;
    default:
        last_status = 3;
        break;
    }
    return 1;
}
