/*
 * Holds two extended key usage OID strings, named PRRO and SmartID, for comparison.
 */
namespace CryptoServices
{
    public static class TenExtKeyUsageExt 
    {
        public const string PRRO = "1.2.804.2.1.1.1.11.36865753.7";
        public const string SmartID = "1.2.804.2.1.1.1.11.36865753.100";
    }
}
