/*
 * The levels are powers of two (1, 4, 8 and 16) even though the enum is not marked [Flags].
 */
namespace CryptoServices
{
    public enum SignType
    {
        CAdES_BES = 1,
        CAdES_T = 4,
        CAdES_C = 8,
        CAdES_X_LONG = 16
    }
}
