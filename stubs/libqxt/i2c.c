/*
 * Stand-in for the native libqxt.dll (see README): the I2C controller and its bus, on which one
 * 64 KiB EEPROM answers at 7-bit address 0x50. The EEPROM's first bytes hold the board serial.
 */
#include "qxt.h"

#define EEPROM_ADDRESS 0x50
#define EEPROM_SIZE 0x10000
#define BYTE_SPACE 0x100
#define CONTROL_ENABLED 0x80
#define STATUS_NO_ACK 0x80
#define COMMAND_CLEAR_STATUS 0x01
#define DEFAULT_PRESCALER 0x63

static uint8_t eeprom[EEPROM_SIZE];
static int eeprom_ready;
static uint8_t prescaler = DEFAULT_PRESCALER, control = CONTROL_ENABLED, status, device = EEPROM_ADDRESS;

/* The EEPROM, erased (0xFF) but for the serial at its start on first use. */
static uint8_t *memory(void)
{
    if (!eeprom_ready) {
        memset(eeprom, 0xFF, sizeof eeprom);
        memcpy(eeprom, BOARD_SERIAL, sizeof BOARD_SERIAL);
        eeprom_ready = 1;
    }
    return eeprom;
}

/* Starts a transfer of len bytes at addr in an address space of size bytes. */
static uint8_t transfer(const char *fn, uint32_t addr, uint32_t len, uint32_t size)
{
    uint8_t rc = qxt_check(fn);
    if (rc)
        return rc;
    if (addr + len > size)
        return qxt_err(fn, E_PARAM);
    if (device != EEPROM_ADDRESS || !(control & CONTROL_ENABLED)) {
        status |= STATUS_NO_ACK;
        return qxt_err(fn, E_NACK);
    }
    status &= ~STATUS_NO_ACK;
    return 0;
}

static uint8_t read_block(const char *fn, uint32_t addr, uint32_t len, uint8_t *chunk, uint32_t size)
{
    qxt_lock();
    uint8_t rc = transfer(fn, addr, len, size);
    if (!rc)
        memcpy(chunk, memory() + addr, len);
    qxt_unlock();
    return rc;
}

static uint8_t write_block(const char *fn, uint32_t addr, uint32_t len, const uint8_t *chunk, uint32_t size)
{
    qxt_lock();
    uint8_t rc = transfer(fn, addr, len, size);
    if (!rc)
        memcpy(memory() + addr, chunk, len);
    qxt_unlock();
    return rc;
}

static uint8_t read_one(const char *fn, uint32_t addr, uint32_t size)
{
    uint8_t value = 0;
    read_block(fn, addr, 1, &value, size);
    return value;
}

EXPORT uint8_t qxt_i2c_readbyte(uint8_t a) { return read_one(__func__, a, BYTE_SPACE); }
EXPORT uint8_t qxt_I2CWA_readbyte(uint16_t a) { return read_one(__func__, a, EEPROM_SIZE); }
EXPORT uint8_t qxt_i2c_writebyte(uint8_t a, uint8_t v) { return write_block(__func__, a, 1, &v, BYTE_SPACE); }
EXPORT uint8_t qxt_I2CWA_writebyte(uint16_t a, uint8_t v) { return write_block(__func__, a, 1, &v, EEPROM_SIZE); }

EXPORT uint8_t qxt_i2c_readblock(uint8_t a, uint8_t len, uint8_t *chunk)
{
    return read_block(__func__, a, len, chunk, BYTE_SPACE);
}

EXPORT uint8_t qxt_I2CWA_readblock(uint16_t a, uint8_t len, uint8_t *chunk)
{
    return read_block(__func__, a, len, chunk, EEPROM_SIZE);
}

EXPORT uint8_t qxt_i2c_writeblock(uint8_t a, uint8_t len, uint8_t *chunk)
{
    return write_block(__func__, a, len, chunk, BYTE_SPACE);
}

EXPORT uint8_t qxt_I2CWA_writeblock(uint16_t a, uint8_t len, uint8_t *chunk)
{
    return write_block(__func__, a, len, chunk, EEPROM_SIZE);
}

/* A raw write: two address bytes, high first, then the data. */
EXPORT uint8_t qxt_i2c_WriteDevice(uint8_t *chunk, uint8_t len)
{
    if (len < 2)
        return qxt_check(__func__) ? E_CLOSED : qxt_err(__func__, E_PARAM);
    return write_block(__func__, chunk[0] << 8 | chunk[1], len - 2, chunk + 2, EEPROM_SIZE);
}

/* Sets *reg to value under the lock while the device is open. */
static uint8_t write_register(const char *fn, uint8_t *reg, uint8_t value)
{
    qxt_lock();
    uint8_t rc = qxt_check(fn);
    if (!rc)
        *reg = value;
    qxt_unlock();
    return rc;
}

static uint8_t read_register(const char *fn, const uint8_t *reg)
{
    LOCKED(uint8_t, qxt_check(fn) ? 0 : *reg);
}

EXPORT uint8_t qxt_i2c_writeprescaler(uint8_t v) { return write_register(__func__, &prescaler, v); }
EXPORT uint8_t qxt_i2c_readprescaler(void) { return read_register(__func__, &prescaler); }
EXPORT uint8_t qxt_i2c_writecontrol(uint8_t v) { return write_register(__func__, &control, v); }
EXPORT uint8_t qxt_i2c_readcontrol(void) { return read_register(__func__, &control); }
EXPORT uint8_t qxt_i2c_readstatus(void) { return read_register(__func__, &status); }
EXPORT void qxt_i2c_SetDevice(uint8_t addr) { write_register(__func__, &device, addr); }

EXPORT uint8_t qxt_i2c_writecommand(uint8_t value)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && (value & COMMAND_CLEAR_STATUS))
        status = 0;
    qxt_unlock();
    return rc;
}

EXPORT void qxt_i2c_init(void)
{
    qxt_lock();
    if (!qxt_check(__func__)) {
        prescaler = DEFAULT_PRESCALER;
        control = CONTROL_ENABLED;
        status = 0;
        device = EEPROM_ADDRESS;
    }
    qxt_unlock();
}

EXPORT uint32_t qxt_readSN(uint8_t *serial)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc)
        memcpy(serial, memory(), 16);
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}
