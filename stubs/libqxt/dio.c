/*
 * Stand-in for the native libqxt.dll (see README): the board's digital ports, each output line
 * looped back to the input line of the same number, with debounce, lamp patterns, pulse width
 * detection and output supervision.
 */
#include "qxt.h"

typedef void (*dio_callback)(int32_t *param);

#define LAMP_DIGIT_MS 100
#define LAMPTURN_ON 0xFFFFFFFFu
#define LAMPTURN_OFF 0u

static uint64_t outputs, shown, debounced;
static uint8_t resolution = 10; /* ms; the page names no default, 10 is the plainest */
static uint64_t changed_at[64];

static struct { int on, digits; uint64_t pattern, start; } lamps[64];
static struct { int on, started; uint32_t line, level, min, max; uint64_t start; dio_callback cb; } pulse;
static struct { uint64_t mask; dio_callback cb; } watch;

static void measure_pulse(uint64_t old, uint64_t now_in)
{
    if (!pulse.on || !((old ^ now_in) >> pulse.line & 1))
        return;
    uint64_t now = qxt_clock_ms();
    if ((now_in >> pulse.line & 1) == pulse.level) {
        pulse.started = 1;
        pulse.start = now;
    } else if (pulse.started) {
        pulse.started = 0;
        int32_t width = (int32_t)(now - pulse.start);
        if ((uint32_t)width >= pulse.min && (uint32_t)width <= pulse.max)
            pulse.cb(&width);
    }
}

/* Shows each input that has held its level for the resolution (undebounced ones at once). */
static void settle(void)
{
    uint64_t now = qxt_clock_ms(), next = shown;
    for (int line = 0; line < 64; line++) {
        uint64_t bit = 1ull << line;
        if (!(debounced & bit) || now - changed_at[line] >= resolution)
            next = (next & ~bit) | (outputs & bit);
    }
    uint64_t old = shown;
    shown = next;
    if (old != next) {
        measure_pulse(old, next);
        qxt_irq_inputs(old, next);
    }
}

static void set_outputs(uint64_t value)
{
    settle();
    uint64_t changed = outputs ^ value, now = qxt_clock_ms();
    outputs = value;
    for (int line = 0; line < 64; line++) {
        if (!(changed >> line & 1))
            continue;
        changed_at[line] = now;
        if (watch.cb && (watch.mask >> line & 1)) {
            int32_t param = line;
            watch.cb(&param);
        }
    }
    settle();
}

uint64_t qxt_outputs(void) { return outputs; }

uint64_t qxt_inputs(void)
{
    qxt_lock();
    settle();
    uint64_t value = shown;
    qxt_unlock();
    return value;
}

static void update_lamps(void)
{
    uint64_t value = outputs, now = qxt_clock_ms();
    for (int line = 0; line < 64; line++) {
        if (!lamps[line].on)
            continue;
        int digit = (int)((now - lamps[line].start) / LAMP_DIGIT_MS % lamps[line].digits);
        value = (value & ~(1ull << line)) | (lamps[line].pattern >> digit & 1) << line;
    }
    if (value != outputs)
        set_outputs(value);
}

void qxt_dio_tick(void)
{
    settle();
    update_lamps();
}

/* 0 when width bytes from offset fit in the 8 ports, else records E_PARAM for fn. */
static uint8_t check_range(const char *fn, uint32_t offset, int width)
{
    uint8_t rc = qxt_check(fn);
    if (!rc && offset + width > 8)
        rc = qxt_err(fn, E_PARAM);
    return rc;
}

static uint32_t read_port(const char *fn, uint64_t (*source)(void), uint32_t offset, int width)
{
    qxt_lock();
    uint32_t value = 0;
    if (!check_range(fn, offset, width))
        value = (uint32_t)(source() >> (8 * offset) & (~0ull >> (64 - 8 * width)));
    qxt_unlock();
    return value;
}

static uint8_t write_port(const char *fn, uint32_t offset, uint32_t value, int width)
{
    qxt_lock();
    uint8_t rc = check_range(fn, offset, width);
    if (!rc) {
        uint64_t mask = (~0ull >> (64 - 8 * width)) << (8 * offset);
        set_outputs((outputs & ~mask) | ((uint64_t)value << (8 * offset) & mask));
    }
    qxt_unlock();
    return rc;
}

/* Sets (set != 0) or clears the lines of mask, which applies from offset on. */
static uint8_t change_bits(const char *fn, uint32_t offset, uint32_t mask, int set)
{
    qxt_lock();
    uint8_t rc = qxt_check(fn);
    if (!rc && (offset > 7 || (offset > 4 && mask >> (64 - 8 * offset))))
        rc = qxt_err(fn, E_PARAM);
    if (!rc) {
        uint64_t lines = (uint64_t)mask << (8 * offset);
        set_outputs(set ? outputs | lines : outputs & ~lines);
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_dio_readbyte(uint32_t o) { return read_port(__func__, qxt_inputs, o, 1); }
EXPORT int16_t qxt_dio_readword(uint32_t o) { return read_port(__func__, qxt_inputs, o, 2); }
EXPORT uint32_t qxt_dio_readdword(uint32_t o) { return read_port(__func__, qxt_inputs, o, 4); }
EXPORT uint8_t qxt_dio_readbyte_fb(uint32_t o) { return read_port(__func__, qxt_outputs, o, 1); }
EXPORT uint8_t qxt_dio_readword_fb(uint32_t o) { return read_port(__func__, qxt_outputs, o, 2); }
EXPORT uint8_t qxt_dio_readdword_fb(uint32_t o) { return read_port(__func__, qxt_outputs, o, 4); }
EXPORT uint8_t qxt_dio_writebyte(uint32_t o, uint8_t v) { return write_port(__func__, o, v, 1); }
EXPORT uint8_t qxt_dio_writeword(uint32_t o, uint32_t v) { return write_port(__func__, o, v, 2); }
EXPORT uint8_t qxt_dio_writedword(uint32_t o, uint32_t v) { return write_port(__func__, o, v, 4); }
EXPORT uint8_t qxt_dio_writebyte_fast(uint32_t o, uint8_t v) { return write_port(__func__, o, v, 1); }
EXPORT uint8_t qxt_dio_writeword_fast(uint32_t o, uint32_t v) { return write_port(__func__, o, v, 2); }
EXPORT uint8_t qxt_dio_writedword_fast(uint32_t o, uint32_t v) { return write_port(__func__, o, v, 4); }
EXPORT uint8_t qxt_dio_setbit(uint32_t o, uint32_t m) { return change_bits(__func__, o, m, 1); }
EXPORT uint8_t qxt_dio_clearbit(uint32_t o, uint32_t m) { return change_bits(__func__, o, m, 0); }
EXPORT uint8_t qxt_dio_setbit_fast(uint32_t o, uint32_t m) { return change_bits(__func__, o, m, 1); }
EXPORT uint8_t qxt_dio_clearbit_fast(uint32_t o, uint32_t m) { return change_bits(__func__, o, m, 0); }

static uint8_t debounce(const char *fn, uint8_t offset, uint8_t mask, int ms)
{
    qxt_lock();
    uint8_t rc = qxt_check(fn);
    if (!rc && offset > 7)
        rc = qxt_err(fn, E_PARAM);
    if (!rc) {
        settle();
        debounced = (debounced & ~(0xFFull << (8 * offset))) | (uint64_t)mask << (8 * offset);
        if (ms >= 0)
            resolution = (uint8_t)ms;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint8_t qxt_debounce_setup(uint8_t offset, uint8_t mask) { return debounce(__func__, offset, mask, -1); }

EXPORT uint8_t qxt_debounce_setupEx(uint8_t offset, uint8_t mask, uint8_t ms)
{
    return debounce(__func__, offset, mask, ms);
}

EXPORT uint8_t qxt_debounce_setResolution(uint8_t ms)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc) {
        settle();
        resolution = ms;
    }
    qxt_unlock();
    return rc;
}

EXPORT uint32_t qxt_lamp_flashing(uint32_t port, uint32_t action, uint32_t pattern, uint32_t epattern)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (port > 63 || (action != LAMPTURN_ON && action != LAMPTURN_OFF)))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc && action == LAMPTURN_ON) {
        lamps[port].on = 1;
        lamps[port].digits = epattern ? 64 : 32;
        lamps[port].pattern = pattern | (uint64_t)epattern << 32;
        lamps[port].start = qxt_clock_ms();
        update_lamps();
    } else if (!rc) {
        lamps[port].on = 0;
        set_outputs(outputs & ~(1ull << port));
    }
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxt_width_detection(uint32_t signal, uint32_t level, uint32_t min, uint32_t max,
                                    uint32_t action, dio_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (signal > 63 || level > 1))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc) {
        settle();
        pulse.on = action != 0 && cb;
        pulse.started = 0;
        pulse.line = signal;
        pulse.level = level;
        pulse.min = min;
        pulse.max = max;
        pulse.cb = cb;
    }
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxt_douts_supervision(uint32_t action, uint32_t low, uint32_t high, dio_callback cb)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc) {
        watch.mask = low | (uint64_t)high << 32;
        watch.cb = action ? cb : NULL;
    }
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}
