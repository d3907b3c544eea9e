namespace CryptoServices
{
    /// <summary>
    /// enPK_Dummy (-1) lies outside the 0 to 2 range of the real algorithm values.
    /// </summary>
    public enum TenPublicKeyAlgorithm
    {
        enDSTU4145_ALG = 0, // subjectPublicKeyInfo.algorithm in ASN.1
        enRSA_ALG = 1, // subjectPublicKeyInfo.algorithm in ASN.1
        enOTHER_ALG = 2, // any other
        enPK_Dummy = -1
    }
}
