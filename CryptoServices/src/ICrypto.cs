/*
 * Declares the cryptographic service contract. It covers loading and extending a certificate
 * store, DFS and CAdES signing and checking, and encryption and decryption with local keys, remote
 * keys or the server's own certificate. It also covers OCSP and timestamp queries, CMP certificate
 * requests, and key opening and matching. Check methods return a CryptoResult and hand back
 * certificates, timestamps, OCSP data and unwrapped content through out parameters, while signing
 * and network calls return Tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CSPLibNET;

namespace CryptoServices
{
    public interface ICrypto
    {
        CryptoConfig Config { get; }
        void LoadCertsStorage();
        /// <summary>
        /// Takes any number of certificate buffers to add to the store that LoadCertsStorage fills.
        /// </summary>
        void AddCertsToStorage(IEnumerable<byte[]> certs);
        /// <summary>
        /// The timeout and contentType arguments are optional, and null leaves both choices to the
        /// implementation.
        /// </summary>
        Task<CryptoCenterRequestResult> CenterRequest(string url, byte[] data, int? timeout = null, string contentType = null);
        /// <summary>
        /// Returns an int rather than an enum because EnvelopeType is a struct of int constants, so
        /// compare the result against EnvelopeType.etSignedData and the like.
        /// </summary>
        int GetEnvelopeType(byte[] envelope);
        //получить тип буфера
        USCBuffType BufferGetType(byte[] pBuf);
        //добавить тип буфера
        void BufferAddType(byte[] USCBuffType, ref byte[] Buf);
        /// <summary>
        /// Проверить ЭЦП DFS 
        /// </summary>
        /// <param name="inBuf">DFS-файл с ЭЦП на проверку</param>
        /// <param name="cert">Сертификат ЭЦП</param>
        /// <param name="certInfo">Информация о сертификате ЭЦП</param>
        /// <param name="outBuf">Исходный буфер</param>
        CryptoResult DfsCheckSign(byte[] inBuf, out byte[] cert, out UACertificateInfo certInfo, out byte[] outBuf);
        /// <summary>
        /// This overload returns content and signer timestamps and the signer's OCSP data in place
        /// of certificate info.
        /// </summary>
        CryptoResult DfsCheckSign(byte[] inBuf, out byte[] cert, out UATSInfo contentTimestamp, out UATSInfo signerTimestamp,
            out UAOCSPCertInfo signerOCSP, out byte[] outBuf);
        /// <summary>
        /// Handles several signers, returning their certificates, timestamps and OCSP data as lists
        /// alongside one content timestamp.
        /// </summary>
        CryptoResult DfsCheckSigns(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp, out List<UATSInfo> signersTimestamp,
            out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf);
        /// <summary>
        /// Takes a certificate, a key buffer and a password, and both ts and ocsp default to false.
        /// </summary>
        Task<CryptoSignResult> DfsSign(byte[] data, byte[] cert, byte[] key, string pwd, bool ts = false, bool ocsp = false);
        Task<CryptoSignResult> DfsAddSignTS(byte[] data);

        /// <summary>
        /// The CadesCheckSign overloads grow in steps: first certificates and signer timestamps,
        /// then content timestamp and OCSP too, then an explicit validateSigner switch.
        /// </summary>
        CryptoResult CadesCheckSign(byte[] inBuf, out List<byte[]> signersCert, out List<UATSInfo> signersTimestamp, out byte[] outBuf);
        CryptoResult CadesCheckSign(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp,
            out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf);
        CryptoResult CadesCheckSign(byte[] inBuf, bool validateSigner, out List<byte[]> signersCert, out UATSInfo contentTimestamp,
            out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf);
        CryptoResult CadesGetOriginal(byte[] inBuf, out byte[] outBuf);
        /// <summary>
        /// Each CAdES signing method has a batch form that takes IEnumerable&lt;byte[]&gt; and
        /// returns CryptoSignsResult, plus a single-buffer form that returns CryptoSignResult, and
        /// every option flag defaults to false.
        /// </summary>
        Task<CryptoSignsResult> CadesSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd,
            bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false);
        /// <summary>
        /// CadesTSign and CadesXLongSign accept externalSignature as their only option.
        /// </summary>
        Task<CryptoSignsResult> CadesTSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd, bool externalSignature = false);
        Task<CryptoSignsResult> CadesXLongSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd, bool externalSignature = false);
        Task<CryptoSignResult> CadesSign(byte[] data, byte[] cert, byte[] key, string pwd,
            bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false);
        Task<CryptoSignResult> CadesTSign(byte[] data, byte[] cert, byte[] key, string pwd, bool externalSignature = false);
        Task<CryptoSignResult> CadesXLongSign(byte[] data, byte[] cert, byte[] key, string pwd, bool externalSignature = false);
        /// <summary>
        /// The Remote variants match the local ones but take no key buffer, only a certificate and
        /// a password.
        /// </summary>
        Task<CryptoSignsResult> CadesRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd,
            bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false);
        Task<CryptoSignsResult> CadesTRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd, bool externalSignature = false);
        Task<CryptoSignsResult> CadesXLongRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd, bool externalSignature = false);
        Task<CryptoSignResult> CadesRemoteSign(byte[] data, byte[] cert, string pwd,
            bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false);
        Task<CryptoSignResult> CadesTRemoteSign(byte[] data, byte[] cert, string pwd, bool externalSignature = false);
        Task<CryptoSignResult> CadesXLongRemoteSign(byte[] data, byte[] cert, string pwd, bool externalSignature = false);

        /// <summary>
        /// Works on already signed data with no key or password, and signerIndex defaults to -1.
        /// </summary>
        Task<CryptoSignResult> AddCadesXLongToSign(byte[] data, int signerIndex = -1);
        /// <summary>
        /// Returns the same outputs as the fullest CadesCheckSign, plus isCades to report which
        /// format the buffer held.
        /// </summary>
        CryptoResult CheckSigns(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp,
            out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf, out bool isCades);
        /// <summary>
        /// Detached form in which the signature and data are passed separately, with validateSigner
        /// defaulting to false.
        /// </summary>
        CryptoExternalSignResult CadesExternalCheckSign(byte[] sign, byte[] data, bool validateSigner = false);
        CryptoExternalSignResult CadesExternalInfo(byte[] sign);
        CryptoP7SResult P7SFromCades(byte[] data);
        /// <summary>
        /// Joins one document with several p7s signatures into a single result, and checkGostHash
        /// has no default so every caller must choose it.
        /// </summary>
        CryptoSignResult MergeSignedData(byte[] doc, IEnumerable<byte[]> p7sSigns, bool checkGostHash);
        /// <summary>
        /// Here and in CadesRemoteEncrypt, includeOriginatorCertificate defaults to true, whereas
        /// both ServerEncrypt overloads default it to false.
        /// </summary>
        CryptoEncryptResult CadesEncrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[][] recipients, bool includeOriginatorCertificate = true);
        Task<CryptoEncryptResult> CadesRemoteEncrypt(byte[] data, byte[] cert, string pwd, byte[][] recipients, bool includeOriginatorCertificate = true);
        /// <summary>
        /// The certOriginator argument is optional and defaults to null, here and in
        /// CadesRemoteDecrypt.
        /// </summary>
        CryptoDecryptResult CadesDecrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[] certOriginator = null);
        Task<CryptoDecryptResult> CadesRemoteDecrypt(byte[] data, byte[] cert, string pwd, byte[] certOriginator = null);
        /// <summary>
        /// Changes InOutBuf through ref, and InOutSize is passed apart from the array's own length.
        /// </summary>
        void AddCertCrypt(byte[] SenderCertBuf, ref byte[] InOutBuf, int InOutSize);
        //вернуть первый сертификат из буфера buf
        CPReturnCodes GetCryptCert(ref byte[] buf, out byte[] cryptCert);
        /// <summary>
        /// Both GetCryptCert variants may replace buf through ref and return a CPReturnCodes value,
        /// where USC_OK is 0.
        /// </summary>
        CPReturnCodes CadesGetCryptCert(ref byte[] buf, out byte[] cryptCert);

        //информация по сертификатам и ключам из буфера, зашифрованного УСКЕП 
        CryptoResult GetCryptInfo(byte[] inBuf, out List<UACertificateInfo> infoList);
        bool IsCryptCert(UACertificateInfo cryptCert, UACertificateInfo certInfo);
        CryptoEncryptResult DfsEncrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[][] recipients);
        CryptoDecryptResult DfsDecrypt(byte[] data, byte[] cert, byte[] key, string pwd);
        /// <summary>
        /// CreateCMPRequest and ParseCMPResponse both take a keyId array, and the parser returns
        /// the certificates as a list of buffers.
        /// </summary>
        CryptoResult CreateCMPRequest(string[] keyId, out byte[] req);

        CryptoResult ParseCMPResponse(byte[] resp, string[] keyId, out List<byte[]> certs);
        Task<CryptoGetOcspResult> GetOCSPAsync(byte[] cert);
        /// <summary>
        /// This overload adds an issuer flag to the OCSP request.
        /// </summary>
        Task<CryptoGetOcspResult> GetOCSPAsync(byte[] cert, bool issuer);
        Task<CryptoGetSignTSResult> GetSignTSAsync(byte[] tsHash, string accessTimeStamping);
        /// <summary>
        /// The validate argument defaults to false.
        /// </summary>
        CryptoGetCertInfoResult GetCertificateInfo(byte[] cert, bool validate = false);
        CryptoGetCertRequestResult GetUARequestInfo(byte[] req);
        CryptoOpenKeyResult OpenSecretKey(byte[] keyData, string keyFileExt, string pwd);
        CryptoResult LoadKeystorage(byte[] container, byte[] password, out byte[] token);
        CryptoResult CheckCertKey(byte[] cert, byte[] key, string pwd);
        List<CryptoSecretKey> MatchCert(List<CryptoSecretKey> keys, byte[] cert);
        /// <summary>
        /// The cspCode argument defaults to CPTokenReturnCodes.CKR_OK, so a caller holding only a
        /// CPReturnCodes value can leave it out.
        /// </summary>
        string GetCPReturnCodeDescCrypto(CPReturnCodes code, CPTokenReturnCodes cspCode = CPTokenReturnCodes.CKR_OK);
        byte[] GetServerCert();
        UACertificateInfo GetServerCertInfo();
        /// <summary>
        /// The Server methods take no certificate, key or password parameters, and both
        /// cryptInfoList and certOriginator default to null.
        /// </summary>
        CryptoDecryptResult ServerDecrypt(byte[] data, byte[] certOriginator = null, IEnumerable<UACertificateInfo> cryptInfoList = null);
        CryptoDecryptResult ServerSelfDecrypt(byte[] data);
        /// <summary>
        /// Comes in array and single-recipient forms.
        /// </summary>
        CryptoEncryptResult ServerEncrypt(byte[] data, byte[][] recipients, bool includeOriginatorCertificate = false);
        CryptoEncryptResult ServerEncrypt(byte[] data, byte[] recipient, bool includeOriginatorCertificate = false);
        CryptoEncryptResult ServerSelfEncrypt(byte[] data);
        /// <summary>
        /// The isCades argument has no default and must be given.
        /// </summary>
        CryptoSignResult ServerSign(byte[] data, bool isCades);
    }
}
