/*
 * Stand-in for the native libqxt.dll (see README): DIO and time interrupts, handed to their
 * handler or queued for qxt_io_waitinterrupt, and the time register.
 */
#include "qxt.h"
#include <time.h>

#define QXT_DIO_INPUT 0x08
#define QXT_RISING 0x0A
#define QXT_FALLING 0x0B
#define QXT_DUALEDGE 0x0C
#define DIO_INTERRUPT 8
#define TIME_INTERRUPT 4
#define QUEUE_MAX 64

static struct { uint64_t mask; uint8_t edge; int_callback cb; } dio;
static struct { uint32_t period; uint64_t next; int_callback cb; } timer;
static uint32_t count;
static int_handler queue[QUEUE_MAX];
static int queued;

static void deliver(int_handler *rec, int_callback cb)
{
    rec->count = ++count;
    rec->time = (uint16_t)qxt_time_ms();
    if (cb)
        cb(rec);
    else if (queued < QUEUE_MAX)
        queue[queued++] = *rec;
}

void qxt_irq_inputs(uint64_t old, uint64_t now)
{
    uint64_t rising = ~old & now, falling = old & ~now;
    uint64_t hit = dio.edge == QXT_RISING ? rising : dio.edge == QXT_FALLING ? falling : rising | falling;
    hit &= dio.mask;
    if (!hit)
        return;
    int_handler rec = { .interrupt = DIO_INTERRUPT, .value = (uint32_t)now, .value2 = now >> 32,
                        .actual1 = (uint32_t)hit, .actual2 = hit >> 32 };
    deliver(&rec, dio.cb);
}

void qxt_irq_tick(void)
{
    uint64_t now = qxt_clock_ms();
    if (!timer.period || now < timer.next)
        return;
    timer.next = now + timer.period;
    int_handler rec = { .interrupt = TIME_INTERRUPT };
    deliver(&rec, timer.cb);
}

static uint8_t set_dio(const char *fn, uint64_t mask, uint32_t edge, int_callback cb)
{
    if (mask && edge != QXT_RISING && edge != QXT_FALLING && edge != QXT_DUALEDGE)
        return qxt_err(fn, E_PARAM);
    dio.mask = mask;
    dio.edge = (uint8_t)edge;
    dio.cb = cb;
    return 0;
}

static void set_timer(uint32_t ms, int_callback cb)
{
    timer.period = ms;
    timer.next = qxt_clock_ms() + ms;
    timer.cb = cb;
}

EXPORT uint32_t qxt_std_interrupts(uint8_t mode, uint32_t value, uint32_t parameter, uint32_t ext,
                                   int_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && mode != QXT_DIO_INPUT)
        rc = qxt_err(__func__, E_UNSUPPORTED);
    else if (!rc && (value | parameter))
        rc = set_dio(__func__, value | (uint64_t)parameter << 32, ext, cb);
    else if (!rc)
        set_timer(ext, cb);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxt_din_interrupts(uint32_t low, uint32_t high, uint8_t trigger, int_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        rc = set_dio(__func__, low | (uint64_t)high << 32, trigger, cb);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxt_settime_interrupt(uint32_t ms, int_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        set_timer(ms, cb);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

/* Takes the oldest queued record into rec: 0 taken, 4 none yet, else the failure. */
static uint8_t take(int_handler *rec)
{
    qxt_lock();
    uint8_t rc = qxt_check("qxt_io_waitinterrupt");
    if (!rc && !queued)
        rc = E_EMPTY;
    if (!rc) {
        *rec = queue[0];
        memmove(queue, queue + 1, --queued * sizeof *queue);
    }
    qxt_unlock();
    return rc;
}

EXPORT uint32_t qxt_io_waitinterrupt(int_handler *rec)
{
    uint64_t deadline = qxt_clock_ms() + rec->time;
    uint8_t rc;
    while ((rc = take(rec)) == E_EMPTY && qxt_clock_ms() < deadline) {
        struct timespec pause = { 0, 1000000L };
        nanosleep(&pause, NULL);
    }
    if (rc == E_EMPTY)
        qxt_err(__func__, rc);
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t GET_THE_TIME_FROM_REGISTER(void)
{
    return qxt_check(__func__) ? 0 : qxt_time_ms();
}
