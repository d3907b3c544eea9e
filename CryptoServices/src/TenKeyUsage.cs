/*
 * Certificate key-usage bits that combine with | because the enum is marked [Flags].
 */
using System;

namespace CryptoServices
{
    [Flags]
    public enum TenKeyUsage
    {
        enKuNone = 0,
        /// <summary>
        /// DecipherOnly uses bit 15 (32768) rather than the next free bit after 256.
        /// </summary>
        enKuDecipherOnly = 32768,
        enKuEncipherOnly = 1,
        enKuCRLSign = 2,
        enKuKeyCertSign = 4,
        enKuKeyAgreement = 8,
        enKuDataEncipherment = 16,
        enKuKeyEncipherment = 32,
        enKuNonRepudiation = 64,
        enKuDigitalSignature = 128,
        enKuUnknown = 256,
        /// <summary>
        /// The value -1 sets every bit, so HasFlag on an enKuDummy value returns true for any flag.
        /// </summary>
        enKuDummy = -1 // no key usage!
    }
}
