/*
 * Three OCSP certificate states, where Ok is 0 and so is the default value.
 */
namespace CryptoServices
{
    public enum OcspCertStatus
    {
        Ok,
        Revoked,
        Unknown
    }
}
