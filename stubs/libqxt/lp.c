/*
 * Stand-in for the native libqxt.dll (see README): the logging processor's identity, clocks,
 * event log, watchdog, intrusion inputs, batteries, event counters and protected keys.
 */
#include "qxt.h"
#include <stdio.h>
#include <time.h>

#define QXT_BAT_WARNING 0x00
#define QXT_BAT_ALERT 0x01
#define QXT_INTRUSION_OPEN 0x02
#define QXT_INTRUSION_CLOSED 0x03
#define QXT_EVENT_LOG_FULL 0x04
#define QXT_WD_EXPIRE 0x07
#define QXT_RUNTIME_WATCHDOG 0x00
#define QXT_STARTUP_WATCHDOG 0xAA
#define REALTIME_CLOCK 1
#define SYSTEM_CLOCK 2
#define ALARM_CLOCK 4
#define MAX_EVENTS 64
#define TEXT_MAX 29
#define QXT_BATT_CHECKED 0x0E
#define BATTERY_CHECK_WARNING 0x01
#define BATTERY_CHECK_ALARM 0x02
#define BATTERY_CHECK_GOOD 0x03
#define QXT_FORCE_BATTERY_READING 0x01
#define BATTERIES 3
#define INTRUSIONS 16
#define INTRUSION_NOT_CONNECTED 0
#define INTRUSION_TYPE_MAX 5
#define KEY_SLOTS 4
#define KEY_SIZE 32
#define QXT_PKEY_OK 0xAA
#define QXT_PKEY_MANUALREVOKE 0x55
#define QXT_PKEY_TAMPERREVOKE 0xA5
#define QXT_PKEY_CRCERROR 0x5A

typedef struct { uint8_t eventcode, day, month, year, hour, min, sec; } rtc_record;
_Static_assert(sizeof(rtc_record) == 7, "sEventRTC is 7 bytes");
typedef struct { uint16_t open[16], close[16], power, battery_errors, battery_warnings, watchdog; } lp_counters;
_Static_assert(sizeof(lp_counters) == 72, "LP_EVENT_COUNTERS is 72 bytes");
typedef struct { uint16_t open[8], close[8], power, battery_errors, battery_warnings, watchdog; } ev_counters;
_Static_assert(sizeof(ev_counters) == 40, "sEventCounters is 40 bytes");
typedef struct { uint32_t warning[BATTERIES], alarm[BATTERIES]; } bat_setup;
typedef struct { uint8_t type[8]; } intrusion_setup;
typedef struct { uint32_t type[INTRUSIONS]; } intrusion_definitions;

/* Offsets in seconds of the realtime and system clocks from the host's UTC time. */
static int64_t realtime_offset, system_offset;
static rtc_record alarm;
static struct { rtc_record rec[MAX_EVENTS]; int head, count; } event_log;
static struct { int on; uint32_t seconds; uint64_t deadline; } watchdog;
/* The stand-in board has no power events, so counters.power stays 0. */
static lp_counters counters;
static int reset_record;
static uint8_t intrusion_type[INTRUSIONS];
static uint32_t intrusions_open, intrusion_record;
static uint32_t level[BATTERIES] = { 3000, 3000, 3000 }, reading[BATTERIES];
static int measured;
static bat_setup limits = { { 2600, 2600, 2600 }, { 2400, 2400, 2400 } };
static struct { uint32_t period_ms; uint64_t next; int_callback cb; } battery_check;
static uint8_t keys[KEY_SLOTS][KEY_SIZE], key_length[KEY_SLOTS], key_protect_map;
static uint8_t key_state[KEY_SLOTS] = { QXT_PKEY_CRCERROR, QXT_PKEY_CRCERROR, QXT_PKEY_CRCERROR, QXT_PKEY_CRCERROR };

static void clock_record(rtc_record *rec, int64_t offset)
{
    time_t now = time(NULL) + offset;
    struct tm tm;
    gmtime_r(&now, &tm);
    rec->year = (uint8_t)(tm.tm_year - 100);
    rec->month = (uint8_t)(tm.tm_mon + 1);
    rec->day = (uint8_t)tm.tm_mday;
    rec->hour = (uint8_t)tm.tm_hour;
    rec->min = (uint8_t)tm.tm_min;
    rec->sec = (uint8_t)tm.tm_sec;
}

static void qxt_lp_log(uint8_t code)
{
    if (event_log.count == MAX_EVENTS) {
        event_log.rec[(event_log.head + MAX_EVENTS - 1) % MAX_EVENTS].eventcode = QXT_EVENT_LOG_FULL;
        return;
    }
    rtc_record *rec = &event_log.rec[(event_log.head + event_log.count++) % MAX_EVENTS];
    clock_record(rec, realtime_offset);
    rec->eventcode = code;
}

static void check_batteries(void)
{
    int worst = 0, worst_rank = -1;
    uint32_t worst_state = BATTERY_CHECK_GOOD;
    for (int n = 0; n < BATTERIES; n++) {
        uint32_t state = level[n] < limits.alarm[n] ? BATTERY_CHECK_ALARM
                       : level[n] < limits.warning[n] ? BATTERY_CHECK_WARNING : BATTERY_CHECK_GOOD;
        int rank = state == BATTERY_CHECK_GOOD ? 0 : (int)state;
        if (rank > worst_rank || (rank == worst_rank && level[n] < level[worst])) {
            worst = n;
            worst_rank = rank;
            worst_state = state;
        }
    }
    int_handler rec = { .interrupt = QXT_BATT_CHECKED, .value = worst_state, .value2 = (uint32_t)worst,
                        .actual1 = level[worst] };
    battery_check.cb(&rec);
}

void qxt_lp_tick(void)
{
    uint64_t now = qxt_clock_ms();
    if (battery_check.cb && battery_check.period_ms && now >= battery_check.next) {
        battery_check.next = now + battery_check.period_ms;
        check_batteries();
    }
    if (watchdog.on && now >= watchdog.deadline) {
        watchdog.on = 0;
        counters.watchdog++;
        reset_record = 1;
        qxt_lp_log(QXT_WD_EXPIRE);
    }
}

EXPORT uint8_t qxt_std_getfirmware(uint32_t *firmware)
{
    uint8_t rc = qxt_check(__func__);
    *firmware = rc ? 0 : BOARD_LP_VERSION;
    return rc;
}

static uint8_t text(const char *fn, uint8_t *out, const char *value)
{
    uint8_t rc = qxt_check(fn);
    if (!rc)
        snprintf((char *)out, TEXT_MAX + 1, "%s", value);
    return rc;
}

EXPORT uint8_t qxt_std_getmanufacturer(uint8_t *out) { return text(__func__, out, "QXT Stand-in Boards"); }
EXPORT uint8_t qxt_std_getmodel(uint8_t *out) { return text(__func__, out, "LP-1 logging processor"); }

static int valid_date(const rtc_record *rec)
{
    static const uint8_t days[] = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int year = 2000 + rec->year;
    int leap = (year % 4 == 0 && year % 100 != 0) || year % 400 == 0;
    return rec->month >= 1 && rec->month <= 12 && rec->day >= 1 && rec->day <= days[rec->month - 1]
        && (rec->month != 2 || rec->day <= 28 + leap) && rec->hour < 24 && rec->min < 60 && rec->sec < 60;
}

EXPORT uint8_t qxt_rtc_setdate(rtc_record *rec, uint8_t device)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && ((device != REALTIME_CLOCK && device != SYSTEM_CLOCK && device != ALARM_CLOCK) || !valid_date(rec)))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc && device == ALARM_CLOCK) {
        alarm = *rec;
    } else if (!rc) {
        struct tm tm = { .tm_year = rec->year + 100, .tm_mon = rec->month - 1, .tm_mday = rec->day,
                         .tm_hour = rec->hour, .tm_min = rec->min, .tm_sec = rec->sec };
        int64_t offset = (int64_t)timegm(&tm) - time(NULL);
        *(device == REALTIME_CLOCK ? &realtime_offset : &system_offset) = offset;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_rtc_getdate(rtc_record *rec, uint8_t device)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && device != REALTIME_CLOCK && device != SYSTEM_CLOCK && device != ALARM_CLOCK)
        rc = qxt_err(__func__, E_PARAM);
    if (!rc && device == ALARM_CLOCK)
        *rec = alarm;
    else if (!rc)
        clock_record(rec, device == REALTIME_CLOCK ? realtime_offset : system_offset);
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_int_readevents(void)
{
    LOCKED(uint8_t, qxt_check(__func__) ? 0 : (uint8_t)event_log.count);
}

EXPORT uint8_t qxt_int_getevent(rtc_record *rec)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && !event_log.count)
        rc = qxt_err(__func__, E_EMPTY);
    if (!rc) {
        *rec = event_log.rec[event_log.head];
        event_log.head = (event_log.head + 1) % MAX_EVENTS;
        event_log.count--;
    }
    qxt_unlock();
    return rc;
}

EXPORT const char *qxt_LP_Event(uint8_t code)
{
    static const char names[][40] = {
        "Battery warning", "Battery alert", "Intrusion open", "Intrusion closed", "Event log full",
        "Alarm active", "Event log", "Watchdog expired",
    };
    static const char checked[40] = "Battery checked", unknown[40] = "Unknown event";
    if (code < sizeof names / sizeof names[0])
        return names[code];
    return code == QXT_BATT_CHECKED ? checked : unknown;
}

EXPORT uint8_t qxt_wd_enable(uint8_t time, uint8_t units, uint8_t kind, uint8_t action)
{
    static const uint32_t unit_seconds[] = { 1, 60, 3600 };
    (void)action; /* the stand-in board takes no reset on expiry, whatever the action */
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (time == 0 || units > 2 || (kind != QXT_RUNTIME_WATCHDOG && kind != QXT_STARTUP_WATCHDOG)))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc) {
        watchdog.on = 1;
        watchdog.seconds = time * unit_seconds[units];
        watchdog.deadline = qxt_clock_ms() + watchdog.seconds * 1000ull;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_wd_reset(uint8_t kind, uint8_t blocking)
{
    (void)kind, (void)blocking; /* one watchdog runs at a time, and a reset never waits */
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && !watchdog.on)
        rc = qxt_err(__func__, E_STATE);
    if (!rc)
        watchdog.deadline = qxt_clock_ms() + watchdog.seconds * 1000ull;
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_wd_disable(uint8_t device)
{
    (void)device;
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        watchdog.on = 0;
    qxt_unlock();
    return rc;
}

/* Copies value to *out while the device is open, else 0 and the failure of fn. Callers hold the
 * lock, so value is read under it. */
static uint32_t read_value(const char *fn, uint32_t *out, uint32_t value)
{
    uint8_t rc = qxt_check(fn);
    *out = rc ? 0 : value;
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxtLpReadResetRecord(uint32_t *r) { LOCKED(uint32_t, read_value(__func__, r, (uint32_t)reset_record)); }

EXPORT uint32_t qxtLpClearIntrusionRecord(void)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        reset_record = 0, intrusion_record = 0;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

static uint8_t define_intrusions(const char *fn, const uint32_t *types, int count)
{
    uint8_t rc = qxt_check(fn);
    for (int i = 0; !rc && i < count; i++)
        if (types[i] > INTRUSION_TYPE_MAX)
            rc = qxt_err(fn, E_PARAM);
    for (int i = 0; !rc && i < count; i++)
        intrusion_type[i] = (uint8_t)types[i];
    return rc;
}

EXPORT uint8_t qxt_int_defineintrusions(intrusion_setup setup)
{
    uint32_t types[8];
    for (int i = 0; i < 8; i++)
        types[i] = setup.type[i];
    LOCKED(uint8_t, define_intrusions(__func__, types, 8));
}

EXPORT uint32_t qxtLpDefineIntrusions(intrusion_definitions setup)
{
    qxt_lock();
    uint8_t rc = define_intrusions(__func__, setup.type, INTRUSIONS);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

static void erase_key(int slot, uint8_t state)
{
    memset(keys[slot], 0, KEY_SIZE);
    key_length[slot] = 0;
    key_state[slot] = state;
}

static void set_intrusion(int input, int open)
{
    uint32_t bit = 1u << input;
    if (intrusion_type[input] == INTRUSION_NOT_CONNECTED || open == !!(intrusions_open & bit))
        return;
    if (!open) {
        intrusions_open &= ~bit;
        counters.close[input]++;
        qxt_lp_log(QXT_INTRUSION_CLOSED);
        return;
    }
    intrusions_open |= bit;
    intrusion_record |= bit;
    reset_record = 1;
    counters.open[input]++;
    qxt_lp_log(QXT_INTRUSION_OPEN);
    for (int slot = 0; input < 8 && (key_protect_map & bit) && slot < KEY_SLOTS; slot++)
        if (key_state[slot] == QXT_PKEY_OK)
            erase_key(slot, QXT_PKEY_TAMPERREVOKE);
}

/* A level that falls past both limits at once logs and counts both. */
static void set_battery(int n, uint32_t mv)
{
    uint32_t old = level[n];
    level[n] = mv;
    if (old >= limits.warning[n] && mv < limits.warning[n]) {
        counters.battery_warnings++;
        qxt_lp_log(QXT_BAT_WARNING);
    }
    if (old >= limits.alarm[n] && mv < limits.alarm[n]) {
        counters.battery_errors++;
        qxt_lp_log(QXT_BAT_ALERT);
    }
}

EXPORT uint8_t qxt_int_fault_insertion(uint32_t changed, uint32_t status, uint32_t b0, uint32_t b1, uint32_t b2)
{
    uint32_t batteries[BATTERIES] = { b0, b1, b2 };
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    for (int i = 0; !rc && i < INTRUSIONS; i++)
        if (changed >> i & 1)
            set_intrusion(i, status >> i & 1);
    for (int n = 0; !rc && n < BATTERIES; n++)
        if (batteries[n])
            set_battery(n, batteries[n]);
    qxt_unlock();
    return rc;
}

EXPORT uint32_t qxtLpReadIntrusionStatus(uint32_t *r) { LOCKED(uint32_t, read_value(__func__, r, intrusions_open)); }
EXPORT uint32_t qxtLpReadIntrusionRecord(uint32_t *r) { LOCKED(uint32_t, read_value(__func__, r, intrusion_record)); }

EXPORT uint8_t qxt_int_readintrusion(uint8_t *intrusion, uint8_t mask)
{
    uint32_t value;
    qxt_lock();
    uint8_t rc = (uint8_t)read_value(__func__, &value, intrusions_open & mask);
    qxt_unlock();
    *intrusion = (uint8_t)value;
    return rc;
}

EXPORT uint32_t qxtLpGetEventCounters(lp_counters *out)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    *out = rc ? (lp_counters){ 0 } : counters;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint8_t qxt_int_GetEvCounters(ev_counters *out)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    *out = (ev_counters){ 0 };
    if (!rc) {
        memcpy(out->open, counters.open, sizeof out->open);
        memcpy(out->close, counters.close, sizeof out->close);
        out->power = counters.power;
        out->battery_errors = counters.battery_errors;
        out->battery_warnings = counters.battery_warnings;
        out->watchdog = counters.watchdog;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_std_getbatlimits(bat_setup *out)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        *out = limits;
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_std_setbatlimits(bat_setup *in)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    for (int n = 0; !rc && n < BATTERIES; n++)
        if (in->alarm[n] >= in->warning[n])
            rc = qxt_err(__func__, E_PARAM);
    if (!rc)
        limits = *in;
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_std_readbatteries(uint32_t *b0, uint32_t *b1, uint32_t *b2, uint8_t force)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (force == QXT_FORCE_BATTERY_READING || !measured)) {
        memcpy(reading, level, sizeof reading);
        measured = 1;
    }
    *b0 = rc ? 0 : reading[0];
    *b1 = rc ? 0 : reading[1];
    *b2 = rc ? 0 : reading[2];
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_std_readbat(uint8_t battery, uint16_t *out)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && battery >= BATTERIES)
        rc = qxt_err(__func__, E_PARAM);
    *out = rc ? 0 : (uint16_t)level[battery];
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_battery_check(uint8_t frequency, int_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc) {
        battery_check.cb = cb;
        battery_check.period_ms = frequency * 1000u;
        battery_check.next = qxt_clock_ms() + battery_check.period_ms;
        if (cb)
            check_batteries();
    }
    qxt_unlock();
    return rc;
}

/* 0 when slot names a key slot, else the failure of fn (E_CLOSED first). */
static uint8_t check_slot(const char *fn, uint8_t slot)
{
    uint8_t rc = qxt_check(fn);
    return !rc && slot >= KEY_SLOTS ? qxt_err(fn, E_PARAM) : rc;
}

EXPORT uint8_t qxt_key_set(uint8_t *data, uint8_t numbytes, uint8_t slot)
{
    qxt_lock();
    uint8_t rc = check_slot(__func__, slot);
    if (!rc && (numbytes < 1 || numbytes > KEY_SIZE))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc) {
        erase_key(slot, QXT_PKEY_OK);
        memcpy(keys[slot], data, numbytes);
        key_length[slot] = numbytes;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_key_unset(uint8_t slot)
{
    qxt_lock();
    uint8_t rc = check_slot(__func__, slot);
    if (!rc)
        erase_key(slot, QXT_PKEY_MANUALREVOKE);
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_key_status(uint8_t slot, uint8_t *status)
{
    qxt_lock();
    uint8_t rc = check_slot(__func__, slot);
    if (!rc)
        *status = key_state[slot];
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_key_get(uint8_t *data, uint8_t *status, uint8_t slot)
{
    qxt_lock();
    uint8_t rc = check_slot(__func__, slot);
    if (!rc) {
        *status = key_state[slot];
        if (key_state[slot] != QXT_PKEY_OK)
            rc = qxt_err(__func__, E_STATE);
        else
            memcpy(data, keys[slot], key_length[slot]);
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_key_protect(uint8_t bitmap)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        key_protect_map = bitmap;
    qxt_unlock();
    return rc;
}

const uint8_t *qxt_key_memory(void) { return &keys[0][0]; }

EXPORT uint32_t qxt_hash(uint8_t target, uint8_t mode, uint32_t start, uint32_t stop, uint8_t *seed,
                         uint8_t *digest, int32_t reload)
{
    uint8_t rc = qxt_hash_target(__func__, target, mode, start, stop, seed, digest, reload);
    return rc ? ERR32(rc) : 0;
}
