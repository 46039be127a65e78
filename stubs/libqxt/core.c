/*
 * Stand-in for the native libqxt.dll (see README): device open and shutdown with the device
 * thread, board identity, both inventories, system info, FPGA registers and the last error.
 */
#include "qxt.h"
#include <pthread.h>
#include <stdio.h>
#include <time.h>

#define BOARD_PLATFORM_ID 0x21
#define BOARD_SPECIAL 0x01
#define BOARD_CAPABILITIES 0x07
#define BOARD_BACKPLANE 0x02
#define BOARD_FPGA_VERSION 0x02010005u
#define BOARD_DRIVER_VERSION 0x03000102u
#define BOARD_LIBRARY_VERSION 0x03000207u
#define BOARD_RTC_TYPE 0x01
#define BOARD_NAME "QXT stand-in board"
#define BOARD_DRIVER_NAME "QXT stand-in driver"
#define BOARD_LIBRARY_NAME "QXT stand-in library"
#define TICK_MS 5

static pthread_mutex_t state_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static pthread_t device_thread;
static int device_open, thread_stop;
static uint64_t opened_at;
static uint32_t last_code;
static char last_fn[64];

void qxt_lock(void) { pthread_mutex_lock(&state_lock); }
void qxt_unlock(void) { pthread_mutex_unlock(&state_lock); }
int qxt_is_open(void) { return device_open; }

uint64_t qxt_clock_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

uint32_t qxt_time_ms(void)
{
    LOCKED(uint32_t, device_open ? (uint32_t)(qxt_clock_ms() - opened_at) : 0);
}

uint8_t qxt_err(const char *fn, uint8_t code)
{
    qxt_lock();
    last_code = ERR32(code);
    snprintf(last_fn, sizeof last_fn, "%s", fn);
    qxt_unlock();
    return code;
}

uint8_t qxt_check(const char *fn)
{
    return device_open ? 0 : qxt_err(fn, E_CLOSED);
}

static void *device_loop(void *arg)
{
    (void)arg;
    for (;;) {
        qxt_lock();
        int stop = thread_stop;
        if (!stop) {
            qxt_dio_tick();
            qxt_irq_tick();
            qxt_lp_tick();
        }
        qxt_unlock();
        if (stop)
            return NULL;
        struct timespec pause = { 0, TICK_MS * 1000000L };
        nanosleep(&pause, NULL);
    }
}

EXPORT uint32_t qxt_device_initEx(void)
{
    qxt_lock();
    if (!device_open) {
        device_open = 1;
        thread_stop = 0;
        opened_at = qxt_clock_ms();
        pthread_create(&device_thread, NULL, device_loop, NULL);
    }
    qxt_unlock();
    return 0;
}

EXPORT void qxt_device_init(void) { qxt_device_initEx(); }

EXPORT void qxt_device_shutdown(void)
{
    qxt_lock();
    int was_open = device_open;
    device_open = 0;
    thread_stop = 1;
    qxt_unlock();
    if (was_open)
        pthread_join(device_thread, NULL);
}

EXPORT uint32_t qxt_get_last_error(void) { LOCKED(uint32_t, last_code); }

EXPORT uint32_t qxt_get_last_errorEx(uint8_t *caller, uint32_t caller_length)
{
    qxt_lock();
    if (caller && caller_length)
        snprintf((char *)caller, caller_length, "%s", last_fn);
    uint32_t code = last_code;
    qxt_unlock();
    return code;
}

typedef struct {
    uint8_t platformId, platformSpecial, capabilities, backplaneInfo;
    uint32_t fpgaVersion, driverVersion, libraryVersion, loggingProcessorVersion;
    char driverProductName[32], libraryProductName[32];
    uint8_t isLoggingProcessorOnline, rtcType;
} core_inventory;
_Static_assert(sizeof(core_inventory) == 88, "QXT_CORE_INVENTORY is 88 bytes");

typedef struct {
    char target_id[32], driver_product[32], driver_version[32];
    char library_product[32], library_version[32], log_fw_version[32];
} hw_inventory;

static uint32_t lp_version(void) { return device_open ? BOARD_LP_VERSION : 0; }

EXPORT uint32_t qxtCoreGetFullInventory(core_inventory *inv)
{
    qxt_lock();
    memset(inv, 0, sizeof *inv);
    inv->platformId = BOARD_PLATFORM_ID;
    inv->platformSpecial = BOARD_SPECIAL;
    inv->capabilities = BOARD_CAPABILITIES;
    inv->backplaneInfo = BOARD_BACKPLANE;
    inv->fpgaVersion = BOARD_FPGA_VERSION;
    inv->driverVersion = device_open ? BOARD_DRIVER_VERSION : 0;
    inv->libraryVersion = BOARD_LIBRARY_VERSION;
    inv->loggingProcessorVersion = lp_version();
    if (device_open)
        strcpy(inv->driverProductName, BOARD_DRIVER_NAME);
    strcpy(inv->libraryProductName, BOARD_LIBRARY_NAME);
    inv->isLoggingProcessorOnline = device_open;
    inv->rtcType = BOARD_RTC_TYPE;
    qxt_unlock();
    return 0;
}

static void version_text(char *out, uint32_t v)
{
    snprintf(out, 32, "%u.%u.%u.%u", v >> 24, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
}

EXPORT uint32_t qxt_hw_inventory(hw_inventory *inv)
{
    core_inventory core;
    qxt_lock();
    qxtCoreGetFullInventory(&core);
    memset(inv, 0, sizeof *inv);
    strcpy(inv->target_id, BOARD_NAME);
    strcpy(inv->driver_product, core.driverProductName);
    version_text(inv->driver_version, core.driverVersion);
    strcpy(inv->library_product, core.libraryProductName);
    version_text(inv->library_version, core.libraryVersion);
    version_text(inv->log_fw_version, core.loggingProcessorVersion);
    qxt_unlock();
    return 0;
}

EXPORT uint32_t qxt_get_fpga_version(void) { return BOARD_FPGA_VERSION; }

EXPORT int32_t qxt_get_system_info(uint32_t *fpga, uint32_t *platform, uint32_t *caps, uint32_t *lp)
{
    qxt_lock();
    *fpga = BOARD_FPGA_VERSION;
    *platform = BOARD_PLATFORM_ID;
    *caps = BOARD_CAPABILITIES;
    *lp = lp_version();
    qxt_unlock();
    return 0;
}

EXPORT uint8_t qxt_read_free(uint8_t reg)
{
    uint8_t value = 0;
    qxt_lock();
    if (qxt_check(__func__))
        value = 0;
    else if (reg <= 0x03)
        value = BOARD_FPGA_VERSION >> (8 * reg);
    else if (reg >= 0x10 && reg <= 0x17)
        value = qxt_inputs() >> (8 * (reg - 0x10));
    else if (reg >= 0x20 && reg <= 0x27)
        value = qxt_outputs() >> (8 * (reg - 0x20));
    qxt_unlock();
    return value;
}
