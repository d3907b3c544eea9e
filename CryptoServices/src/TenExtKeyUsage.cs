/*
 * Bit flags for TSP and OCSP usage; enEKuNone (0) means neither.
 */
using System;

namespace CryptoServices
{
    [Flags]
    public enum TenExtKeyUsage
    {
        enEKuNone = 0,
        enEKuTSP = 1,
        enEKuOCSP = 2
    }
}
