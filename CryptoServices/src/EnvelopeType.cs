/*
 * Integer codes for envelope kinds: unknown, signed data and enveloped data.
 */
namespace CryptoServices
{
    public struct EnvelopeType
    {
        public const int etUnknown = 0;
        public const int etSignedData = 1;
        public const int etEnvelopedData = 2;
    }
}
