/*
 * Groups integer bit masks for slot and token state into two static classes, where a mask is
 * tested with (flags & mask) != 0 and masks are combined with |.
 */
namespace CryptoServices
{
    /// <summary>
    /// Holds three slot bits, 1, 2 and 4, each a distinct power of two.
    /// </summary>
    public static class UADonglesSlotFlags
    {
        public const int UADonglesSlotFlags_TokenPresent = 0x00000001;
        public const int UADonglesSlotFlags_RemovableDevice = 0x00000002;
        public const int UADonglesSlotFlags_HwSlot = 0x00000004;
    }

    /// <summary>
    /// For example, token flags of 0x00040005 decode to Rng, LoginRequired and UserPinLocked.
    /// </summary>
    public static class UADonglesTokenFlags
    {
        //per PKCS#11 (CK_TOKEN_INFO::flags)
        public const int UADonglesTokenFlags_Rng = 0x00000001;
        public const int UADonglesTokenFlags_WriteProtected = 0x00000002;
        public const int UADonglesTokenFlags_LoginRequired = 0x00000004;
        public const int UADonglesTokenFlags_UserPinInitialized = 0x00000008;
        /// <summary>
        /// The value 0x10 is skipped, so RestoreKeyNotNeeded sits at 0x20.
        /// </summary>
        public const int UADonglesTokenFlags_RestoreKeyNotNeeded = 0x00000020;
        public const int UADonglesTokenFlags_ClockOnToken = 0x00000040;
        public const int UADonglesTokenFlags_ProtectedAuthenticationPath = 0x00000100;
        public const int UADonglesTokenFlags_DualCryptoOperations = 0x00000200;
        public const int UADonglesTokenFlags_TokenInitialized = 0x00000400;
        public const int UADonglesTokenFlags_SecondaryAuthentication = 0x00000800;
        /// <summary>
        /// The bits from 0x10000 to 0x800000 hold PIN status, with four user PIN bits followed by
        /// four SO PIN bits.
        /// </summary>
        public const int UADonglesTokenFlags_UserPinCountLow = 0x00010000;
        public const int UADonglesTokenFlags_UserPinFinalTry = 0x00020000;
        public const int UADonglesTokenFlags_UserPinLocked = 0x00040000;
        public const int UADonglesTokenFlags_UserPinToBeChanged = 0x00080000;
        public const int UADonglesTokenFlags_SoPinCountLow = 0x00100000;
        public const int UADonglesTokenFlags_SoPinFinalTry = 0x00200000;
        public const int UADonglesTokenFlags_SoPinLocked = 0x00400000;
        public const int UADonglesTokenFlags_SoPinToBeChanged = 0x00800000;
    }
}
