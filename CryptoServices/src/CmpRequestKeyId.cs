using System.Runtime.InteropServices;

namespace CryptoServices
{
    /// <summary>
    /// Body of a CMP request for certificates by key id, copied byte for byte by CreateCMPRequest.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CmpRequestKeyId
    {
        public int Code;
        public int UnknownIITCode2;
        public int UnknownIITCode3;
        public int CertCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SubjectKeyIdentifier1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SubjectKeyIdentifier2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] UnknownIITBuffer1;
    }
}
