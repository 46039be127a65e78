/*
 * Stand-in for the native libqxt.dll and its board (see README): the state, lock, clock and
 * error helpers that the stand-in's files share. Nothing here is exported.
 */
#ifndef QXT_H
#define QXT_H

#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Status codes; uint-returning calls give them as 0x80000000 | code. */
enum { E_CLOSED = 1, E_PARAM = 2, E_NACK = 3, E_EMPTY = 4, E_STATE = 5, E_UNSUPPORTED = 6 };
#define ERR32(code) (0x80000000u | (code))

/* The record given to interrupt and battery callbacks (intHandler, 284 bytes). */
typedef struct {
    uint32_t interrupt, count, value, value2, actual1, actual2;
    uint16_t time;
    uint8_t buffer[255];
} int_handler;
typedef void (*int_callback)(int_handler *rec);

void qxt_lock(void);
void qxt_unlock(void);
/* Runs expr under the state lock and returns its value. */
#define LOCKED(type, expr) do { qxt_lock(); type r_ = (expr); qxt_unlock(); return r_; } while (0)

/* Records the failure of fn with code and returns code. */
uint8_t qxt_err(const char *fn, uint8_t code);
/* 0 while the device is open, else records E_CLOSED for fn and returns it. */
uint8_t qxt_check(const char *fn);
int qxt_is_open(void);
uint64_t qxt_clock_ms(void);
/* Milliseconds since the device was opened, 0 while closed. */
uint32_t qxt_time_ms(void);

/* The port latches (dio.c): outputs as written, inputs as the board shows them. */
uint64_t qxt_outputs(void);
uint64_t qxt_inputs(void);

/* Work of the device thread, run under the state lock every tick. */
void qxt_dio_tick(void);
void qxt_irq_tick(void);
void qxt_lp_tick(void);
/* Raises the DIO interrupts that a change of the shown inputs from old to now triggers. */
void qxt_irq_inputs(uint64_t old, uint64_t now);

/* Hashes [start, stop) of target by mode into digest (see memory.c); 0 or the code, recorded
 * for fn. reload loads the target into the hash engine first. */
#define QXT_HASH_KEYS 0
#define QXT_HASH_BIOS 1
uint8_t qxt_hash_target(const char *fn, int target, int mode, uint32_t start, uint32_t stop,
                        const uint8_t *seed, uint8_t *digest, int reload);

/* The protected key memory (lp.c): 4 slots of 32 bytes, slot n at n * 32. */
#define QXT_KEY_MEMORY_SIZE 128
const uint8_t *qxt_key_memory(void);

/* Board identity shared by the inventories and the logging processor. */
#define BOARD_LP_VERSION 0x01040002u
#define BOARD_SERIAL "SB-0042-7731"

#endif
