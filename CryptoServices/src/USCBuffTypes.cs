namespace CryptoServices
{
    /// <summary>
    /// NUL-terminated tags that open a typed buffer; BufferAddType puts an int32 length after the tag.
    /// GetCryptCert and DfsDecrypt rely on cCERTCRYPT and cUNI_CRYPT being 10 bytes long.
    /// </summary>
    public static class USCBuffTypes
    {
        public static readonly byte[] cUNI_SIGN = System.Text.Encoding.ASCII.GetBytes("UA1_SIGN\0");
        public static readonly byte[] cUNI_CRYPT = System.Text.Encoding.ASCII.GetBytes("UA1_CRYPT\0");
        public static readonly byte[] cCERTCRYPT = System.Text.Encoding.ASCII.GetBytes("CERTCRYPT\0");
        public static readonly byte[] cTRANSPORTABLE = System.Text.Encoding.ASCII.GetBytes("TRANSPORTABLE\0");
        public static readonly byte[] cPACKED_XML = System.Text.Encoding.ASCII.GetBytes("PACKED_XML\0");
        public static readonly byte[] cZPOSTTRANSPORTABLE = System.Text.Encoding.ASCII.GetBytes("ZPOSTTRANSPORTABLE\0");
        public static readonly byte[] cEDI_MEDOC_XCHG = System.Text.Encoding.ASCII.GetBytes("EDI_MEDOC_XCHG\0");
        public static readonly byte[] cEDI_DATA = System.Text.Encoding.ASCII.GetBytes("EDI_DATA\0");
    }
}
