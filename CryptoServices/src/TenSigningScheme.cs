namespace CryptoServices
{
    /// <summary>
    /// Values run contiguously from 0 to 24 and then jump to 46 and 49, so 25 to 45, 47 and 48 are
    /// unassigned. Never derive a scheme by arithmetic across that gap.
    /// </summary>
    public enum TenSigningScheme
    {
        enDSTU4145_PB0 = 0, // signature algorithm for DSTU 4145
        enDSTU4145_PB1 = 1, // signature algorithm for DSTU 4145
        enDSTU4145_PB2 = 2, // signature algorithm for DSTU 4145
        enDSTU4145_PB3 = 3, // signature algorithm for DSTU 4145
        enDSTU4145_PB4 = 4, // signature algorithm for DSTU 4145
        enDSTU4145_PB5 = 5, // signature algorithm for DSTU 4145
        enDSTU4145_PB6 = 6, // signature algorithm for DSTU 4145
        enDSTU4145_PB7 = 7, // signature algorithm for DSTU 4145
        enDSTU4145_PB8 = 8, // signature algorithm for DSTU 4145
        enDSTU4145_PB9 = 9, // signature algorithm for DSTU 4145
        /// <summary>
        /// RSA values come in pairs per hash, with 1024 on the even value and 2048 on the next odd
        /// one. Examples: MD2 is 10 and 11, SHA256 is 18 and 19.
        /// </summary>
        enMD2_RSA_1024 = 10, // signature algorithm for RSA
        enMD2_RSA_2048 = 11, // signature algorithm for RSA
        enMD4_RSA_1024 = 12, // signature algorithm for RSA
        enMD4_RSA_2048 = 13, // signature algorithm for RSA
        enMD5_RSA_1024 = 14, // signature algorithm for RSA
        enMD5_RSA_2048 = 15, // signature algorithm for RSA
        enSHA1_RSA_1024 = 16, // signature algorithm for RSA
        enSHA1_RSA_2048 = 17, // signature algorithm for RSA
        enSHA256_RSA_1024 = 18, // signature algorithm for RSA
        enSHA256_RSA_2048 = 19, // signature algorithm for RSA
        enSHA384_RSA_1024 = 20, // signature algorithm for RSA
        enSHA384_RSA_2048 = 21, // signature algorithm for RSA
        enSHA512_RSA_1024 = 22, // signature algorithm for RSA
        enSHA512_RSA_2048 = 23, // signature algorithm for RSA
        enOTHER_SCHEME = 24, // other signature algorithm
        /// <summary>
        /// The two Kupina entries are 40 plus their PB number: PB6 gives 46 and PB9 gives 49.
        /// </summary>
        enDSTU4145_KUPINA_PB6 = 46, // цифровой подпис ДСТУ-4145 на имитовставке Купина Pb6
        enDSTU4145_KUPINA_PB9 = 49 // цифровой подпис ДСТУ-4145 на имитовставке Купина Pb9
    }
}
