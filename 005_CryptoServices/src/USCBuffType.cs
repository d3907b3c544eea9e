namespace CryptoServices
{
	/// <summary>
	/// Numbering is not contiguous: 27 to 34 are unassigned, CAdES types start at 1000 and EDI
	/// types at 2000. Do not treat the values as a range.
	/// </summary>
	public enum USCBuffType
	{
		BUF_UNKNOWN = 0,
		BUF_USC_CRYPT = 1,
		BUF_USC_SIGN = 2,
		BUF_TRANSPORTABLE = 3,
		BUF_IVK_CRYPT = 4,
		BUF_IVK_SIGN = 5,
		BUF_PACKED = 6,
		BUF_ZPOSTTRANSPORTABLE = 7,
		BUF_USC_STAMP = 8,
		BUF_USC_INTSIGNS = 9,
		BUF_USC_INTSTAMP = 10,
		BUF_LST_SGNPROP = 11,
		BUF_PCKBLK = 12,
		BUF_UNI_CRYPT = 13,
		BUF_UNI_SIGN = 14,
		BUF_RCV_TIME = 15,
		BUF_DOC_PRM = 16,
		BUF_MERGED = 17,
		BUF_UNI_STAMP = 18,
		BUF_UNI_INTSIGNS = 19,
		BUF_UNI_INTSTAMP = 20,
		BUF_ZTP_CRYPT = 21,
		BUF_ZTP_SIGN = 22,
		BUF_ZTP_STAMP = 23,
		BUF_ZTP_INTSIGNS = 24,
		BUF_ZTP_INTSTAMP = 25,
		BUF_PACKED_ZIP = 26,
		BUF_USC_CERTCRYPT = 35,
		BUF_CADES_SIGN = 1000,
		BUF_CADES_CRYPT = 1001,
		BUF_EDI_MEDOC_XCHG = 2000,
		BUF_EDI_DATA = 2001,
	}
}
