/*
 * Passes the byte key straight to CrsLicence.GetInfo and returns the licence model it produces.
 */
using CrsLicence;

namespace CrsWeb.Services.CRS
{
    public static class LicenceCryptService
    {
        public static LicModel GetInfo(byte[] key)
        {
            return CrsLicence.CrsLicence.GetInfo(key);
        }
    }
}
