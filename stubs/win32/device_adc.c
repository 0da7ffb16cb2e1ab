/* ADC frames of the stand-in controller (Open/Short and Noise): while the image readout is on, a
 * thread of the device streams frames of the panel as image-sample input reports. See "ADC frames"
 * in the comment block of device.c. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "win32.h"

#define ADC_MAX_CS 96
#define ADC_MAX_CD 54
#define ADC_PER_REPORT 29
#define ADC_FRAME_MS 5

enum { ADC_GOOD, ADC_OPEN, ADC_SHORT };

static pthread_t adc_thread;
static int adc_running;
static volatile int adc_on;

/* Marks the cells "cs:cd, cs:cd, ..." of list as kind. */
static void adc_mark(const char *list, uint8_t *cells, int cs, int cd, uint8_t kind)
{
    const char *p = list;
    while (*p)
    {
        char *end;
        long x = strtol(p, &end, 0), y;
        if (end == p || *end != ':')
        {
            p = end == p ? p + 1 : end;
            continue;
        }
        p = end + 1;
        y = strtol(p, &end, 0);
        if (end == p)
            continue;
        p = end;
        if (x >= 0 && x < cs && y >= 0 && y < cd)
            cells[y * cs + x] = kind;
    }
}

static void *adc_stream(void *arg)
{
    static uint8_t cells[ADC_MAX_CS * ADC_MAX_CD];
    static uint16_t frame[ADC_MAX_CS * ADC_MAX_CD];
    int cs = dev_ini_int("cs", 32), cd = dev_ini_int("cd", 18);
    int baseline = dev_ini_int("adc_baseline", 2000), noise = dev_ini_int("adc_noise", 8);
    unsigned seed = 1;
    uint8_t counter = 0;
    (void)arg;

    if (cs > ADC_MAX_CS)
        cs = ADC_MAX_CS;
    if (cd > ADC_MAX_CD)
        cd = ADC_MAX_CD;
    memset(cells, ADC_GOOD, sizeof cells);
    adc_mark(dev_ini("open_cells", ""), cells, cs, cd, ADC_OPEN);
    adc_mark(dev_ini("short_cells", ""), cells, cs, cd, ADC_SHORT);

    while (adc_on)
    {
        int n = cs * cd, i;
        for (i = 0; i < n; i++)
        {
            long v = cells[i] == ADC_OPEN ? baseline / 4 : cells[i] == ADC_SHORT ? baseline * 7 / 4 : baseline;
            if (noise > 0)
                v += (long)(rand_r(&seed) % (2 * noise + 1)) - noise;
            frame[i] = (uint16_t)(v < 0 ? 0 : v > 65535 ? 65535 : v);
        }
        for (i = 0; i < n && adc_on; i += ADC_PER_REPORT)
        {
            uint8_t report[65];
            int k, count = n - i < ADC_PER_REPORT ? n - i : ADC_PER_REPORT;
            memset(report, 0, sizeof report);
            report[1] = 0xAD;
            report[2] = counter;
            report[3] = (uint8_t)(i & 0xFF);
            report[4] = (uint8_t)(i >> 8);
            report[5] = (uint8_t)count;
            for (k = 0; k < count; k++)
            {
                report[6 + 2 * k] = (uint8_t)(frame[i + k] & 0xFF);
                report[7 + 2 * k] = (uint8_t)(frame[i + k] >> 8);
            }
            dev_queue_input(report, sizeof report);
        }
        counter++;
        usleep(ADC_FRAME_MS * 1000);
    }
    return NULL;
}

/* DSP command 5: image readout on (1) / off (0). */
void adc_command(int command, int value)
{
    if (command != 5)
        return;
    if (value == 1 && !adc_running)
    {
        adc_on = 1;
        adc_running = pthread_create(&adc_thread, NULL, adc_stream, NULL) == 0;
    }
    else if (value == 0 && adc_running)
    {
        adc_on = 0;
        pthread_join(adc_thread, NULL);
        adc_running = 0;
    }
}
