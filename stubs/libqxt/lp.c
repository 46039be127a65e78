/*
 * Stand-in for the native libqxt.dll (see README): the logging processor's identity, clocks,
 * event log, watchdog and reset record.
 */
#include "qxt.h"
#include <stdio.h>
#include <time.h>

#define QXT_EVENT_LOG_FULL 0x04
#define QXT_WD_EXPIRE 0x07
#define QXT_RUNTIME_WATCHDOG 0x00
#define QXT_STARTUP_WATCHDOG 0xAA
#define REALTIME_CLOCK 1
#define SYSTEM_CLOCK 2
#define ALARM_CLOCK 4
#define MAX_EVENTS 64
#define TEXT_MAX 29

typedef struct { uint8_t eventcode, day, month, year, hour, min, sec; } rtc_record;
_Static_assert(sizeof(rtc_record) == 7, "sEventRTC is 7 bytes");

/* Offsets in seconds of the realtime and system clocks from the host's UTC time. */
static int64_t realtime_offset, system_offset;
static rtc_record alarm;
static struct { rtc_record rec[MAX_EVENTS]; int head, count; } event_log;
static struct { int on; uint32_t seconds; uint64_t deadline; } watchdog;
static uint16_t watchdog_events;
static int reset_record;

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

void qxt_lp_log(uint8_t code)
{
    if (event_log.count == MAX_EVENTS) {
        event_log.rec[(event_log.head + MAX_EVENTS - 1) % MAX_EVENTS].eventcode = QXT_EVENT_LOG_FULL;
        return;
    }
    rtc_record *rec = &event_log.rec[(event_log.head + event_log.count++) % MAX_EVENTS];
    clock_record(rec, realtime_offset);
    rec->eventcode = code;
}

void qxt_lp_tick(void)
{
    if (watchdog.on && qxt_clock_ms() >= watchdog.deadline) {
        watchdog.on = 0;
        watchdog_events++;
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
    return code == 0x0E ? checked : unknown;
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

EXPORT uint32_t qxtLpReadResetRecord(uint32_t *result)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    *result = rc ? 0 : (uint32_t)reset_record;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxtLpClearIntrusionRecord(void)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        reset_record = 0;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}
