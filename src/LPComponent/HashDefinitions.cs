/*
 * Enums for qxt_hash: HashMode reuses the LoggingProcessor hash codes, while HashTarget numbers
 * its two targets separately, starting at 0.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public enum HashTarget : byte
    {
        LoggingProcessor = 0x00,
        BiosShadow = 0x01
    }

    public enum HashMode : byte
    {
        SHA1 = LoggingProcessor.BRADATEC_HASH_SHA_1,
        HMAC_SHA1 = LoggingProcessor.BRADATEC_HASH_HMAC_SHA,
        CRC16 = LoggingProcessor.BRADATEC_HASH_CRC16,
        CRC32 = LoggingProcessor.BRADATEC_HASH_CRC32
    }
}
