/*
 * Holds one integer constant whose value, 65536, equals CPReturnCodes.CSP_RES_ERROR_PKCS11.
 */
namespace CryptoServices
{
	public static class CPTokenMask
	{
		public const int Mask = 65536;
	}
}
