/*
 * Stand-in for the native libqxt.dll (see README): the BIOS ROM, the two FPGA configuration
 * images and the hash engine. The ROM and images are generated, fixed for the process.
 */
#include "qxt.h"
#include <stdio.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <zlib.h>

#define ROM_START 0xF0000u
#define ROM_SIZE 0x10000u
#define FPGA1 0x80
#define FPGA2 0x20
#define FPGA1_SIZE 6144u
#define FPGA2_SIZE 3500u
#define GAUGE_STEP 1024u

enum { HASH_SHA1 = 1, HASH_HMAC_SHA1, HASH_CRC16, HASH_CRC32 };

typedef void (*gauge_callback)(int32_t advancement, char *msg);

static uint8_t rom[ROM_SIZE], fpga1[FPGA1_SIZE], fpga2[FPGA2_SIZE];
static int generated;

/* Fills buf with a fixed byte stream that depends on seed. */
static void generate(uint8_t *buf, uint32_t size, uint32_t seed)
{
    for (uint32_t i = 0; i < size; i++) {
        seed = seed * 1103515245u + 12345u;
        buf[i] = (uint8_t)(seed >> 16);
    }
}

static void ensure_generated(void)
{
    if (!generated) {
        generate(rom, ROM_SIZE, 0xB105);
        generate(fpga1, FPGA1_SIZE, 0xF1);
        generate(fpga2, FPGA2_SIZE, 0xF2);
        generated = 1;
    }
}

EXPORT uint8_t qxt_get_bios_info(uint32_t *start, uint32_t *size)
{
    uint8_t rc = qxt_check(__func__);
    *start = rc ? 0 : ROM_START;
    *size = rc ? 0 : ROM_SIZE;
    return rc;
}

EXPORT uint32_t qxt_get_bios(uint8_t *buf, uintptr_t start, uintptr_t size)
{
    qxt_lock();
    ensure_generated();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (start < ROM_START || size > ROM_SIZE || start - ROM_START > ROM_SIZE - size))
        rc = qxt_err(__func__, E_PARAM);
    if (!rc)
        memcpy(buf, rom + (start - ROM_START), size);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxt_get_fpga(int32_t sel, uint8_t *buf, uintptr_t size, uintptr_t *read, gauge_callback gauge)
{
    qxt_lock();
    ensure_generated();
    *read = 0;
    uint8_t rc = qxt_check(__func__);
    if (!rc && sel != FPGA1 && sel != FPGA2)
        rc = qxt_err(__func__, E_PARAM);
    if (!rc) {
        const uint8_t *image = sel == FPGA1 ? fpga1 : fpga2;
        uintptr_t total = sel == FPGA1 ? FPGA1_SIZE : FPGA2_SIZE;
        if (size < total)
            total = size;
        do {
            uintptr_t chunk = total - *read < GAUGE_STEP ? total - *read : GAUGE_STEP;
            memcpy(buf + *read, image + *read, chunk);
            *read += chunk;
            char msg[64];
            snprintf(msg, sizeof msg, "FPGA 0x%02X: %lu of %lu bytes", sel, (unsigned long)*read, (unsigned long)total);
            if (gauge)
                gauge(total ? (int32_t)(*read * 100 / total) : 100, msg);
        } while (*read < total);
    }
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

static uint16_t crc16_arc(uint16_t crc, const uint8_t *data, uint32_t len)
{
    for (uint32_t i = 0; i < len; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = crc & 1 ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

/* Hashes len bytes by mode into digest; seed as the page describes. 0 or E_PARAM. */
static uint8_t digest_of(int mode, const uint8_t *data, uint32_t len, const uint8_t *seed, uint8_t *digest)
{
    uint32_t crc = 0;
    switch (mode) {
    case HASH_SHA1:
        EVP_Digest(data, len, digest, NULL, EVP_sha1(), NULL);
        return 0;
    case HASH_HMAC_SHA1:
        if (!seed)
            return E_PARAM;
        HMAC(EVP_sha1(), seed, 20, data, len, digest, NULL);
        return 0;
    case HASH_CRC16:
        if (seed)
            crc = seed[0] | seed[1] << 8;
        crc = crc16_arc((uint16_t)crc, data, len);
        digest[0] = (uint8_t)crc;
        digest[1] = (uint8_t)(crc >> 8);
        return 0;
    case HASH_CRC32:
        if (seed)
            crc = seed[0] | seed[1] << 8 | seed[2] << 16 | (uint32_t)seed[3] << 24;
        crc = (uint32_t)crc32(crc, data, len);
        for (int i = 0; i < 4; i++)
            digest[i] = (uint8_t)(crc >> (8 * i));
        return 0;
    }
    return E_PARAM;
}

/* The hash engine: a copy of the target it loaded last, at its own addresses. */
static struct { int target; uint32_t base, size; uint8_t data[ROM_SIZE]; } engine = { .target = -1 };

/* Loads target into the engine: 0 or E_PARAM for an unknown target. */
static uint8_t load(int target)
{
    if (target == QXT_HASH_KEYS) {
        memcpy(engine.data, qxt_key_memory(), QXT_KEY_MEMORY_SIZE);
        engine.base = 0;
        engine.size = QXT_KEY_MEMORY_SIZE;
    } else if (target == QXT_HASH_BIOS) {
        ensure_generated();
        memcpy(engine.data, rom, ROM_SIZE);
        engine.base = ROM_START;
        engine.size = ROM_SIZE;
    } else {
        return E_PARAM;
    }
    engine.target = target;
    return 0;
}

uint8_t qxt_hash_target(const char *fn, int target, int mode, uint32_t start, uint32_t stop,
                        const uint8_t *seed, uint8_t *digest, int reload)
{
    qxt_lock();
    uint8_t rc = qxt_check(fn);
    /* A target other than the loaded one must be loaded whatever reload says. */
    if (!rc && (reload || engine.target != target))
        rc = load(target);
    if (!rc && (start < engine.base || stop <= start || stop - engine.base > engine.size))
        rc = E_PARAM;
    if (!rc)
        rc = digest_of(mode, engine.data + (start - engine.base), stop - start, seed, digest);
    if (rc && rc != E_CLOSED)
        qxt_err(fn, rc);
    qxt_unlock();
    return rc;
}

EXPORT uint32_t qxt_io_hash(int32_t device, int32_t mode, uint32_t start, uint32_t stop,
                            uint8_t *seed, uint8_t *digest, uint8_t reload)
{
    uint8_t rc = qxt_hash_target(__func__, device, mode, start, stop, seed, digest, reload);
    return rc ? ERR32(rc) : 0;
}
