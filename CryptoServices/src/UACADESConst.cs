using CSPLibNET;

namespace CryptoServices
{
    /// <summary>
    /// Turns a per-signer result of CADES.verify() (0 or a crypto-library error number) into a result code.
    /// </summary>
    public static class UACADESConst
    {
        public static CPReturnCodes VrToCryptError(int verifyResult)
        {
            switch (verifyResult)
            {
                case 0:
                    return CPReturnCodes.USC_OK;
                case CryptoCspErrors.CryptoLibErrors.ERROR_VERIFY_SIGNATURE:
                    return CPReturnCodes.USC_BAD_SIGN;
                case CryptoCspErrors.CryptoLibErrors.NO_SIGNER_CERTIFICATE:
                    return CPReturnCodes.USC_BAD_CERT;
                default:
                    return CryptoCspErrors.TranslateError(verifyResult);
            }
        }
    }
}
