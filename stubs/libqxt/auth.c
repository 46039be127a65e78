/*
 * Stand-in for the native libqxt.dll (see README): authentication by a 16-byte key, with a limit
 * on wrong keys.
 */
#include "qxt.h"

#define AUTH_KEY_SIZE 16
#define AUTH_DISABLED 0x00
#define AUTH_NOT_DONE 0x5A
#define AUTH_OK 0xA5
#define AUTH_MAX_ERROR 0xFF
#define DEFAULT_MAX_ERRORS 3

static uint8_t auth_key[AUTH_KEY_SIZE], auth_status = AUTH_DISABLED;
static uint8_t max_errors = DEFAULT_MAX_ERRORS, errors;

/* 0 when the status allows a change of key or limit, else E_STATE recorded for fn. */
static uint8_t check_changeable(const char *fn)
{
    uint8_t rc = qxt_check(fn);
    if (!rc && auth_status != AUTH_DISABLED && auth_status != AUTH_OK)
        rc = qxt_err(fn, E_STATE);
    return rc;
}

EXPORT uint32_t qxtAuthGetStatus(uint8_t *status)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    *status = auth_status;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxtAuthChangeKey(uint8_t *key)
{
    qxt_lock();
    uint8_t rc = check_changeable(__func__);
    if (!rc) {
        memcpy(auth_key, key, AUTH_KEY_SIZE);
        auth_status = AUTH_NOT_DONE;
        errors = 0; /* the count of wrong keys belongs to the key they missed */
    }
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxtAuthLogin(uint8_t *key, uint8_t *status)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && auth_status == AUTH_MAX_ERROR) {
        rc = qxt_err(__func__, E_STATE);
    } else if (!rc && auth_status != AUTH_DISABLED) {
        /* a login while Ok checks the key as one while NotDone does */
        if (memcmp(key, auth_key, AUTH_KEY_SIZE) == 0) {
            auth_status = AUTH_OK;
            errors = 0;
        } else {
            if (++errors >= max_errors)
                auth_status = AUTH_MAX_ERROR;
            rc = qxt_err(__func__, E_STATE);
        }
    }
    *status = auth_status;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}

EXPORT uint32_t qxtAuthSetMaxErrors(uint8_t limit)
{
    qxt_lock();
    uint8_t rc = qxt_check(__func__);
    if (!rc && limit == 0)
        rc = qxt_err(__func__, E_PARAM);
    if (!rc)
        rc = check_changeable(__func__);
    if (!rc)
        max_errors = limit;
    qxt_unlock();
    return rc ? ERR32(rc) : 0;
}
