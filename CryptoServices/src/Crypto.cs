/*
 * Implements ICrypto on top of the CSPLibNET library: it builds and checks CAdES signatures,
 * encrypts and decrypts envelopes, opens key containers, and asks OCSP and timestamp services over
 * HTTP. Two container forms are used side by side: plain CAdES envelopes, and a "Dfs" form in
 * which a fixed marker and a 4-byte length come before the envelope. BufferAddType writes that
 * prefix, BufferGetType recognises it, and the Dfs methods strip it again. Every signing flow
 * follows one order: an optional content timestamp is put into the UACADESInfo before the
 * signature is made, then comes the signature, then a signature timestamp on the newest signer,
 * then OCSP data fetched once and attached, and last the optional removal of the content. OCSP and
 * timestamp answers are checked against root certificates in a lazily loaded CertStorage. A server
 * key pair is read from configuration on first use and cached for the server-side encrypt, decrypt
 * and sign calls.
 */
using CSPLibNET;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CryptoServices
{
    /// <summary>
    /// Keeps no per-call state, only lazily built caches (root storage, server key, previous server
    /// keys). Results are returned in result objects that start as successes and are turned into
    /// failures by CryptoCspErrors.FillCryptoResult. Most methods catch only CryptoLibException, so
    /// other exceptions reach the caller.
    /// </summary>
    public class Crypto : ICrypto
    {
        private readonly ILogger<Crypto> _logger;
        private readonly CryptoConfig _config;
        private readonly SmartId.ICryptoSmartId _smartId;
        private readonly IHttpClientFactory _clientFactory;
        /// <summary>
        /// Cached server key pair built by GetServerKey. It stays null until a load fully succeeds,
        /// so every call made while it is null tries the whole load again.
        /// </summary>
        private CryptoSecretKey _serverKey;
        /// <summary>
        /// Older server key pairs, tried by ServerDecrypt when an envelope is not addressed to the
        /// current server certificate. The field is only set when at least one entry loads.
        /// </summary>
        private List<CryptoSecretKey> _previousServerKeys;
        /// <summary>
        /// Lock objects that guard the assignments of the lazily built fields. The checks for null
        /// are done before the locks are taken.
        /// </summary>
        private readonly object _syncCertStorage = new object();
        private readonly object _syncServerKey = new object();
        private readonly object _syncPreviousServerKeys = new object();


        /// <summary>
        /// The options value is read once here, so the instance keeps using the configuration as it
        /// stood when it was built.
        /// </summary>
        public Crypto(ILogger<Crypto> logger, IOptions<CryptoConfig> config, SmartId.ICryptoSmartId smartId, IHttpClientFactory clientFactory)
        {
            _logger = logger;
            _config = config.Value;
            _smartId = smartId;
            _clientFactory = clientFactory;
        }

        #region Storage
        /// <summary>
        /// Backing field for Storage; it stays null until the property is first read.
        /// </summary>
        private CertStorage _certStorage;
        /// <summary>
        /// On first read, builds a CertStorage and loads the root certificates from the configured
        /// source and folder. A load exception is only logged, and the storage object is kept
        /// anyway. Later reads therefore do not retry, and they work with whatever was loaded
        /// before the failure.
        /// </summary>
        private CertStorage Storage
        {
            get 
            {
                if (_certStorage == null)
                {
                    lock (_syncCertStorage)
                    {
                        var s = new CertStorage();
                        try
                        {
                            // Test roots are chosen when TestCertStorage is set or when a TestCmp
                            // section exists, so configuring a test CMP host alone is enough to
                            // switch to test storage.
                            s.Load(_config.CertStorage, _config.TestCertStorage || _config.TestCmp != null, _config.CertStorageFolder);
                        }
                        catch(Exception ex) 
                        {
                            _logger.LogError(ex, "Помилка завантаження корневих сертифікатів АЦСК");
                        }
                        // Assigned even after a failed load, which is what stops the load from
                        // being retried.
                        _certStorage = s;
                    }
                }
                return _certStorage;
            }
        }


        public CryptoConfig Config => _config;
        /// <summary>
        /// Reads Count only to touch Storage, which forces the lazy root load at this point instead
        /// of at the first check that needs it. The count itself is thrown away.
        /// </summary>
        public void LoadCertsStorage()
        {
            Storage.Count();
        }

        /// <summary>
        /// Parses each given certificate and adds the ones that parse to the root storage in one
        /// AddRange. Null entries, and certificates for which GetCertificateInfo returns null, are
        /// skipped without error. Each added certificate puts a line with its serial number,
        /// organisation and name into the log text, and the log is written only when at least one
        /// certificate was added.
        /// </summary>
        public void AddCertsToStorage(IEnumerable<byte[]> certs)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Додавання кореневих сертифікатів в сховище");
            var list = new List<CertStorageItem>();
            foreach (var cert in certs)
            {
                if (cert != null)
                {
                    var certInfo = CSPLibNET.CSP.GetCertificateInfo(cert);
                    if (certInfo != null)
                    {
                        sb.AppendLine(certInfo.serialNumber + " - " + certInfo.subject.organizationName + ", " + certInfo.subject.getName());
                        list.Add(new CertStorageItem(certInfo, cert));
                    }
                }
            }

            if (list.Count > 0)
            {
                Storage.AddRange(list);
                _logger.LogInformation(sb.ToString());
            }
        }
        #endregion

        /// <summary>
        /// POSTs raw bytes to url through the factory's "ICrypto" named client and returns the
        /// response body on a 2xx status. A non-success status and any exception, including
        /// timeouts and a bad url, both end as USC_TS_ANSWER with token code CKR_OK, logged only at
        /// Debug level. OCSP and timestamp calls both go through here, so both report a network
        /// failure with that same code.
        /// </summary>
        public async Task<CryptoCenterRequestResult> CenterRequest(string url, byte[] data, int? timeout = null, string contentType = null)
        {
            var ret = new CryptoCenterRequestResult();
            try
            {
                var client = _clientFactory.CreateClient("ICrypto");
                // The timeout is given in seconds and is set on this call's client; a null timeout
                // leaves whatever timeout the named client was configured with.
                if(timeout.HasValue)
                {
                    client.Timeout = TimeSpan.FromSeconds(timeout.Value);
                }
                var content = new ByteArrayContent(data);
                // Without a content type the body is sent with no Content-Type header.
                if (!string.IsNullOrEmpty(contentType))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                }

                var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                var response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    ret.Response = await response.Content.ReadAsByteArrayAsync();
                }
                else
                {
                    _logger.LogDebug("Помилка виклику {url} відповідь {status}", url, response.StatusCode);
                    _ = CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_TS_ANSWER, CPTokenReturnCodes.CKR_OK);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Помилка виклику {url}", url);
                _ = CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_TS_ANSWER, CPTokenReturnCodes.CKR_OK);
            }

            return ret;
        }

        /// <summary>
        /// Any exception from the library, for example on empty or malformed input, becomes 0.
        /// Callers such as BufferGetType and the sign methods then treat the buffer as an unknown
        /// type or as plain content instead of failing.
        /// </summary>
        public int GetEnvelopeType(byte[] envelope)
        {
            try
            {
                return CSPLibNET.CSP.GetEnvelopeType(envelope);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Prefix test used by BufferGetType: it returns false for a null array or for an array
        /// shorter than key, otherwise it compares the leading key.Length bytes one by one.
        /// </summary>
        static bool ArrayStartsWith(byte[] arr, byte[] key)
        {
            if (arr == null || arr.Length < key.Length)
                return false;
            for (int i = 0; i < key.Length; i++)
            {
                if (arr[i] != key[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Classifies a buffer by its leading marker, trying the Dfs markers in the order written,
        /// where the first matching prefix wins. Only when no marker matches does it ask the
        /// library for the CMS envelope type. A buffer starting with the cUNI_SIGN marker gives
        /// BUF_UNI_SIGN without the library being asked at all.
        /// </summary>
        public USCBuffType BufferGetType(byte[] pBuf)
        {
            if (ArrayStartsWith(pBuf, USCBuffTypes.cZPOSTTRANSPORTABLE))
                return USCBuffType.BUF_ZPOSTTRANSPORTABLE;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cUNI_SIGN))
                return USCBuffType.BUF_UNI_SIGN;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cUNI_CRYPT))
                return USCBuffType.BUF_UNI_CRYPT;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cTRANSPORTABLE))
                return USCBuffType.BUF_TRANSPORTABLE;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cCERTCRYPT))
                return USCBuffType.BUF_USC_CERTCRYPT;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cPACKED_XML))
                return USCBuffType.BUF_PACKED;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cEDI_MEDOC_XCHG))
                return USCBuffType.BUF_EDI_MEDOC_XCHG;
            else if (ArrayStartsWith(pBuf, USCBuffTypes.cEDI_DATA))
                return USCBuffType.BUF_EDI_DATA;
            // GetEnvelopeType returns 0 on failure, so unreadable input falls through to
            // BUF_UNKNOWN; only 1 and 2 map to CAdES sign and crypt.
            var type = GetEnvelopeType(pBuf);
            switch (type)
            {
                case 1: return USCBuffType.BUF_CADES_SIGN;
                case 2: return USCBuffType.BUF_CADES_CRYPT;
            }
            return USCBuffType.BUF_UNKNOWN;
        }


        /// <summary>
        /// Replaces Buf with a new array laid out as marker, then the payload length as 4 bytes in
        /// machine byte order from BitConverter, then the payload. For a 100-byte payload the
        /// result is USCBuffType.Length + 104 bytes, and the 4 length bytes hold 100. The parameter
        /// named USCBuffType is the marker byte array, not the enum.
        /// </summary>
        public void BufferAddType(byte[] USCBuffType, ref byte[] Buf)
        {
            byte[] btmp, sizeBuf;
            int sizeOffs = 0;
            btmp = new byte[USCBuffType.Length + 4 + Buf.Length];
            System.Buffer.BlockCopy(USCBuffType, 0, btmp, sizeOffs, USCBuffType.Length);
            sizeOffs += USCBuffType.Length;
            sizeBuf = BitConverter.GetBytes(Buf.Length);
            System.Buffer.BlockCopy(sizeBuf, 0, btmp, sizeOffs, sizeBuf.Length);
            sizeOffs += sizeBuf.Length;
            System.Buffer.BlockCopy(Buf, 0, btmp, sizeOffs, Buf.Length);
            Buf = btmp;
        }

        /// <summary>
        /// Builds a timestamp request over the content with the signer certificate and sends it to
        /// the certificate's timestamp address through GetSignTSAsync, which also checks the answer
        /// against stored roots. The response is then stored as the content timestamp in cadesInfo.
        /// It must run before the signature is created from that cadesInfo, because the timestamp
        /// is part of what gets signed. On failure, the timestamp call's code and message are
        /// copied into an otherwise empty result.
        /// </summary>
        private async Task<CryptoSignResult> CadesAddTS(UACADESInfo cadesInfo, byte[] data, byte[] cert, string accessTimeStamping)
        {
            var ret = new CryptoSignResult();
            var dataTSHash = CSPLibNET.CSP.CreateDataTSRequest(data, cert);
            var tsData = await GetSignTSAsync(dataTSHash, accessTimeStamping);
            if (!tsData.IsSuccess)
            {
                return CryptoCspErrors.FillCryptoResult(ret, tsData.Code, tsData.Message);
            }

            cadesInfo.setContentTS(tsData.SignTSResponse);

            return ret;
        }

        /// <summary>
        /// Timestamps an existing signature: the request is built from the signer at signerIndex,
        /// the checked response is attached to that signer, and the parsed timestamp info is
        /// returned in SignTSInfo. The signer must already exist, so this always runs after
        /// signing.
        /// </summary>
        private async Task<CryptoSignResult> CadesAddSignTS(CADES cades, int signerIndex, byte[] cert, string accessTimeStamping)
        {
            var ret = new CryptoSignResult();
            var signerTSHash = cades.createSignatureTSRequest(signerIndex, cert);
            var tsData = await GetSignTSAsync(signerTSHash, accessTimeStamping);
            if (!tsData.IsSuccess)
            {
                return CryptoCspErrors.FillCryptoResult(ret, tsData.Code, tsData.Message);
            }

            cades.addSignatureTS(signerIndex, tsData.SignTSResponse);
            ret.SignTSInfo = tsData.SignTSInfo;

            return ret;
        }

        /// <summary>
        /// Fetches OCSP data for a certificate in the shape that setCompleteInfo expects. Without
        /// an authority key identifier it returns one entry that holds only the signer's OCSP
        /// response. With one, it also looks up the issuer and root in storage and checks the
        /// issuer's own status by OCSP. It then returns three entries in order: signer OCSP, issuer
        /// certificate with its OCSP, and the root certificate with no OCSP.
        /// </summary>
        private async Task<CryptoExtResult<UACADESCompleteCertInfo[]>> CadesGetCertOCSP(byte[] cert, string authorityKeyIdentifier = null)
        {
            var ret = new CryptoExtResult<UACADESCompleteCertInfo[]>();
            var ocspData = await GetOCSPAsync(cert);
            // Any status other than Ok, revoked or unknown alike, is reported as USC_BAD_CERT with
            // the user message that GetOCSPAsync prepared.
            if (!ocspData.IsSuccess || ocspData.Info.Status != OcspCertStatus.Ok)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_CERT, ocspData.Message);
            }

            var completeCertInfo = new UACADESCompleteCertInfo();
            completeCertInfo.setOcsps(new byte[][] { ocspData.OcspResponse });

            if(string.IsNullOrEmpty(authorityKeyIdentifier))
            {
                ret.Data = new UACADESCompleteCertInfo[] { completeCertInfo };
            }
            else
            {
                // USC_CHK_ROOT_CERT means the issuer named by the authority key identifier is not
                // in the loaded root storage.
                if(!Storage.GetCertIssuer(authorityKeyIdentifier, out var certIssuer, out var certRoot))
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                }

                var ocspIssuerData = await GetOCSPAsync(certIssuer);
                if (!ocspIssuerData.IsSuccess || ocspIssuerData.Info.Status != OcspCertStatus.Ok)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_CERT, $"Перевірка статусу кореневого сертифікату:\n {ocspIssuerData.Message}");
                }

                var completeIssuerInfo = new UACADESCompleteCertInfo();
                completeIssuerInfo.setCert(certIssuer);
                completeIssuerInfo.setOcsps(new byte[][] { ocspIssuerData.OcspResponse });
                var completeRootInfo = new UACADESCompleteCertInfo();
                completeRootInfo.setCert(certRoot);
                ret.Data = new UACADESCompleteCertInfo[] { completeCertInfo, completeIssuerInfo, completeRootInfo };
            }

            return ret;
        }

        /// <summary>
        /// Checks a Dfs-wrapped signature and returns the first signer's certificate, parsed
        /// certificate info and signed content. The buffer must start with the cUNI_SIGN marker, or
        /// USC_BAD_BUFFER is returned. Only the result for signer 0 decides success, so other
        /// signers of the same envelope are not checked here. Empty verification results, and an
        /// envelope with no signers, both give USC_BUFFER_CORRUPT.
        /// </summary>
        public CryptoResult DfsCheckSign(byte[] inBuf, out byte[] cert, out UACertificateInfo certInfo, out byte[] outBuf)
        {
            var ret = new CryptoResult();
            cert = null;
            certInfo = null;
            outBuf = null;
            if (BufferGetType(inBuf) != USCBuffType.BUF_UNI_SIGN)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }

            try
            {
                // Skips the marker and the 4-byte length field without reading the length; the
                // envelope is taken to be all the remaining bytes.
                var iBuf = new byte[inBuf.Length - USCBuffTypes.cUNI_SIGN.Length - 4];
                Array.Copy(inBuf, USCBuffTypes.cUNI_SIGN.Length + 4, iBuf, 0, iBuf.Length);
                var cades = new CADES(iBuf);
                var verifyResults = cades.verify();
                var signsCount = cades.getSignerCount();
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                if (signsCount > 0)
                {
                    // Maps the library's verification result for signer 0 to a return code;
                    // anything other than USC_OK ends the call with that code.
                    var err = UACADESConst.VrToCryptError(verifyResults[0]);
                    if (err != CPReturnCodes.USC_OK)
                    {
                        CryptoCspErrors.FillCryptoResult(ret, err);
                        return ret;
                    }
                    var info1 = cades.getInfo(0);
                    cert = info1.getSignerCert();
                    certInfo = GetCertInfo(cert);
                    outBuf = info1.getContent();
                }
                else
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }

            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Same Dfs check as the shorter overload, but it also reports the first signer's content
        /// timestamp, signature timestamp and OCSP status instead of the parsed certificate info. A
        /// timestamp that is absent is returned as a UATSInfo with status -1. The OCSP result keeps
        /// certStatus 2 unless a response for this certificate is found and its signature checks
        /// out against the stored roots.
        /// </summary>
        public CryptoResult DfsCheckSign(byte[] inBuf, out byte[] cert, out UATSInfo contentTimestamp, out UATSInfo signerTimestamp, out UAOCSPCertInfo signerOCSP, out byte[] outBuf)
        {
            var ret = new CryptoResult();
            cert = null;
            contentTimestamp = null;
            signerTimestamp = null;
            signerOCSP = null;
            outBuf = null;
            if (BufferGetType(inBuf) != USCBuffType.BUF_UNI_SIGN)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }

            try
            {
                var iBuf = new byte[inBuf.Length - USCBuffTypes.cUNI_SIGN.Length - 4];
                Array.Copy(inBuf, USCBuffTypes.cUNI_SIGN.Length + 4, iBuf, 0, iBuf.Length);
                var cades = new CADES(iBuf);
                var verifyResults = cades.verify();
                var signsCount = cades.getSignerCount();
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                if (signsCount > 0)
                {
                    var err = UACADESConst.VrToCryptError(verifyResults[0]);
                    if (err != CPReturnCodes.USC_OK)
                    {
                        CryptoCspErrors.FillCryptoResult(ret, err);
                        return ret;
                    }
                    var info1 = cades.getInfo(0);
                    cert = info1.getSignerCert();
                    // Starts from an empty UATSInfo so the caller always gets an object, either
                    // the parsed timestamp or one carrying status -1.
                    contentTimestamp = new UATSInfo();
                    if (info1.contentTS != null)
                    {
                        contentTimestamp = CSP.GetTSResponseInfo(info1.contentTS);
                    }
                    else
                    {
                        contentTimestamp.status = -1;
                    }
                    signerTimestamp = new UATSInfo();
                    if (info1.signatureTS != null)
                    {
                        signerTimestamp = CSP.GetTSResponseInfo(info1.signatureTS);
                    }
                    else
                    {
                        signerTimestamp.status = -1;
                    }

                    // Default OCSP result with certStatus 2; it is replaced only by a matching
                    // response whose signature passes CheckSignatureOCSPResponse.
                    signerOCSP = new UAOCSPCertInfo { certStatus = 2 };
                    if (info1.ocsps.Length > 0)
                    {
                        var ci = GetCertInfo(cert);
                        foreach (var ocsp in info1.ocsps)
                        {
                            // Empty or null slots in the embedded OCSP list are skipped.
                            if (ocsp == null || ocsp.Length == 0)
                                continue;
                            var ocspInfo = CSPLibNET.CSP.GetOCSPResponseInfo(ocsp);
                            // Matches a response to the signer by comparing its certID with the
                            // certificate serial number. The first match ends the scan even when
                            // its signature check fails, in which case the default certStatus 2
                            // stays.
                            if (ocspInfo.certID == ci.serialNumber)
                            {
                                if(CheckSignatureOCSPResponse(ci, ocsp, ocspInfo))
                                {
                                    signerOCSP = new UAOCSPCertInfo
                                    {
                                        certID = ocspInfo.certID,
                                        certStatus = ocspInfo.certStatus,
                                        revocationDate = ocspInfo.revocationDate,
                                        crlReason = ocspInfo.crlReason,
                                        thisUpdate = ocspInfo.thisUpdate,
                                        issuerNameHash = ocspInfo.issuerNameHash,
                                        issuerKeyHash = ocspInfo.issuerKeyHash
                                    };
                                }
                                break;
                            }
                        }
                    }

                    outBuf = info1.getContent();
                }
                else
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при перевірці підпису");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Unwraps nested Dfs signature layers: each pass checks one cUNI_SIGN layer, and that
        /// layer's content becomes the input of the next pass until the content no longer starts
        /// with the marker. For an outer signature wrapping an inner signature wrapping a document,
        /// the loop runs twice, the lists hold [outer, inner] in that order, and outBuf is the
        /// document. contentTimestamp ends as the value from the innermost layer. A failing layer
        /// returns at once with the lists still holding the layers checked before it.
        /// </summary>
        public CryptoResult DfsCheckSigns(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp, out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo>signersOCSP, out byte[] outBuf)
        {
            var ret = new CryptoResult();
            signersCert = null;
            contentTimestamp = new UATSInfo { status = -1 };
            signersTimestamp = null;
            signersOCSP = null;
            outBuf = null;
            var type = BufferGetType(inBuf);
            if (type != USCBuffType.BUF_UNI_SIGN)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }

            var tmpData = new byte[inBuf.Length];
            Array.Copy(inBuf, tmpData, inBuf.Length);
            while (type == USCBuffType.BUF_UNI_SIGN)
            {
                // Passes tmpData as both input and output, so after each pass it holds the
                // unwrapped content that the next BufferGetType call inspects.
                ret = DfsCheckSign(tmpData, out var cert, out contentTimestamp, out var signerTimestamp, out var signerOCSP, out tmpData);
                if (!ret.IsSuccess)
                {
                    return ret;
                }
                if (signersCert == null)
                {
                    signersCert = new List<byte[]> { cert };
                }
                else
                {
                    signersCert.Add(cert);
                }

                if (signersTimestamp == null)
                {
                    signersTimestamp = new List<UATSInfo> { signerTimestamp };
                }
                else
                {
                    signersTimestamp.Add(signerTimestamp);
                }

                if (signersOCSP == null)
                {
                    signersOCSP = new List<UAOCSPCertInfo> { signerOCSP };
                }
                else
                {
                    signersOCSP.Add(signerOCSP);
                }

                type = BufferGetType(tmpData);
            }
            outBuf = tmpData;
            return ret;
        }

        /// <summary>
        /// Creates a new single-signer CAdES over data and wraps it with the cUNI_SIGN marker and
        /// length. With ts, the signature of signer 0 is timestamped at the certificate's own
        /// timestamp address, and a failure result from that step is returned unchanged. With ocsp,
        /// only the signer's own OCSP response is attached, never the issuer chain. A bad status
        /// fails the whole call.
        /// </summary>
        public async Task<CryptoSignResult> DfsSign(byte[] data, byte[] cert, byte[] key, string pwd, bool ts = false, bool ocsp = false)
        {
            var ret = new CryptoSignResult();
            try
            {
                var cadesInfo = new UACADESInfo();
                var cades = new CADES(data, cert, key, TextUtil.GetBytes(pwd), cadesInfo, true);
                if (ts)
                {
                    var ci = GetCertInfo(cert);
                    var tsData = await CadesAddSignTS(cades, 0, cert, ci.getAccessTimeStamping());
                    if (!tsData.IsSuccess)
                    {
                        return tsData;
                    }
                    ret.SignTSInfo = tsData.SignTSInfo;
                }
                if (ocsp)
                {
                    var ocspData = await CadesGetCertOCSP(cert);
                    if (!ocspData.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                    }
                    cades.setCompleteInfo(ocspData.Data, true, 0);
                }
                var out1 = cades.getBytes();
                BufferAddType(USCBuffTypes.cUNI_SIGN, ref out1);
                ret.Data = out1;
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Adds a signature timestamp to a Dfs-wrapped signature when the first signer has none.
        /// Unlike DfsCheckSign, every signer must verify first. If a timestamp is already present,
        /// it is parsed and its hash checked, and the input buffer is returned unchanged. Otherwise
        /// the new timestamp is added and the envelope is wrapped again. ret.Info holds the first
        /// signer's certificate info on both paths.
        /// </summary>
        public async Task<CryptoSignResult> DfsAddSignTS(byte[] data)
        {
            var ret = new CryptoSignResult();
            if (BufferGetType(data) != USCBuffType.BUF_UNI_SIGN)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }
            try
            {
                var iBuf = new byte[data.Length - USCBuffTypes.cUNI_SIGN.Length - 4];
                Array.Copy(data, USCBuffTypes.cUNI_SIGN.Length + 4, iBuf, 0, iBuf.Length);
                var cades = new CADES(iBuf);
                var verifyResults = cades.verify();
                var signsCount = cades.getSignerCount();
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                // Zero signers is reported here as USC_BAD_BUFFER, whereas the check methods
                // report it as USC_BUFFER_CORRUPT.
                if (signsCount == 0)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
                }
                // Takes the first non-OK code among all signers' verification results. When there
                // is none, FirstOrDefault yields the enum's default value, which the next line
                // compares with USC_OK.
                var verifyError = verifyResults.Select(UACADESConst.VrToCryptError).FirstOrDefault(e => e != CPReturnCodes.USC_OK);
                if (verifyError != CPReturnCodes.USC_OK)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, verifyError);
                }

                var info = cades.getInfo(0);
                var cert = info.getSignerCert();
                ret.Info = GetCertInfo(cert);
                if (info.signatureTS == null)
                {
                    var tsData = await CadesAddSignTS(cades, 0, cert, ret.Info.getAccessTimeStamping());
                    if (!tsData.IsSuccess)
                    {
                        return tsData;
                    }
                    ret.SignTSInfo = tsData.SignTSInfo;
                    var out1 = cades.getBytes();
                    BufferAddType(USCBuffTypes.cUNI_SIGN, ref out1);
                    ret.Data = out1;
                }
                else
                {
                    ret.SignTSInfo = CSPLibNET.CSP.GetTSResponseInfo(info.signatureTS);
                    // An existing signature timestamp that cannot be parsed, or whose hash check
                    // fails, makes the call fail with USC_BAD_SIGN instead of being replaced.
                    if (ret.SignTSInfo == null || !CSPLibNET.CSP.CheckTSHash(info.signatureTS, ret.SignTSInfo.hash))
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                    }
                    ret.Data = data;
                }

            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Shorter form that throws away the content timestamp and the OCSP results and does not
        /// validate signers against the root storage.
        /// </summary>
        public CryptoResult CadesCheckSign(byte[] inBuf, out List<byte[]> signersCert, out List<UATSInfo> signersTimestamp, out byte[] outBuf)
        {
            return CadesCheckSign(inBuf, out signersCert, out var contentTimestamp, out signersTimestamp, out var signersOCSP, out outBuf);
        }
        /// <summary>
        /// Forwards with validateSigner set to false, so only the signatures themselves are
        /// verified.
        /// </summary>
        public CryptoResult CadesCheckSign(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp, out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf)
        {
            return CadesCheckSign(inBuf, false, out signersCert, out contentTimestamp, out signersTimestamp, out signersOCSP, out outBuf);
        }
        /// <summary>
        /// Verifies every signer of a plain CAdES envelope and returns three lists (certificates,
        /// signature timestamps and OCSP results) aligned by signer index. With validateSigner,
        /// each signer certificate must chain to an issuer in storage, each timestamp must parse
        /// and pass its hash check, and a matching OCSP response must pass its signature check.
        /// Without validateSigner, those failures only leave the default values in place. A signed
        /// envelope with zero signers returns success with null lists and a null outBuf.
        /// </summary>
        public CryptoResult CadesCheckSign(byte[] inBuf, bool validateSigner, out List<byte[]> signersCert, out UATSInfo contentTimestamp, out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf)
        {
            var ret = new CryptoResult();
            signersCert = null;
            contentTimestamp = new UATSInfo { status = -1 };
            signersTimestamp = null;
            signersOCSP = null;
            outBuf = null;
            try
            {
                var cades = new CADES(inBuf);
                var verifyResults = cades.verify();
                var signsCount = cades.getSignerCount();
                // verify returns one result per signer; null or empty results are treated as a
                // damaged envelope before the per-signer loop runs.
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                if (signsCount > 0)
                {
                    for(int i = 0; i < signsCount; i++)
                    {
                        var err = UACADESConst.VrToCryptError(verifyResults[i]);
                        if (err != CPReturnCodes.USC_OK)
                        {
                            CryptoCspErrors.FillCryptoResult(ret, err);
                            return ret;
                        }
                    }
                    
                    signersCert = new List<byte[]>(signsCount);
                    signersTimestamp = new List<UATSInfo>(signsCount);
                    signersOCSP = new List<UAOCSPCertInfo>(signsCount);
                    var infos = cades.getInfos();

                    foreach(var itemInfo in infos)
                    {
                        var ti = new UATSInfo { status = -1 };
                        var ocspInfo0 = new UAOCSPCertInfo();
                        var cert = itemInfo.getSignerCert();
                        var ci = GetCertInfo(cert);
                        if (validateSigner)
                        {
                            // Looks up the issuer by the certificate's authority key identifier,
                            // then checks that the issuer really signed the certificate; a failure
                            // of either step is reported as USC_CHK_ROOT_CERT.
                            if (!Storage.GetCertIssuer(ci.authorityKeyIdentifier, out var certIssuer, out var certRoot) || !CSPLibNET.CSP.CheckSignatureCertificate(cert, certIssuer))
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                            }
                        }
                        if (itemInfo.contentTS != null)
                        {
                            // Overwritten by every signer that carries a content timestamp, so
                            // with several such signers the last one in getInfos order is
                            // reported.
                            contentTimestamp = CSPLibNET.CSP.GetTSResponseInfo(itemInfo.contentTS);
                            if (validateSigner && (contentTimestamp == null || !CSPLibNET.CSP.CheckTSHash(itemInfo.contentTS, contentTimestamp.hash)))
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                            }
                        }
                        if (itemInfo.signatureTS != null)
                        {
                            ti = CSPLibNET.CSP.GetTSResponseInfo(itemInfo.signatureTS);
                            if (validateSigner && (ti == null || !CSPLibNET.CSP.CheckTSHash(itemInfo.signatureTS, ti.hash)))
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                            }
                        }

                        // certStatus 2 is what the caller sees when no matching, verified OCSP
                        // response is embedded for this signer.
                        ocspInfo0.certStatus = 2;
                        if (itemInfo.ocsps.Length > 0)
                        {
                            foreach (var ocsp in itemInfo.ocsps)
                            {
                                if (ocsp == null || ocsp.Length == 0)
                                    continue;
                                var ocspInfo = CSPLibNET.CSP.GetOCSPResponseInfo(ocsp);
                                if (ocspInfo.certID == ci.serialNumber)
                                {
                                    // A matching response with a bad signature fails the whole
                                    // call only in validateSigner mode; otherwise the default
                                    // status stays and the scan stops.
                                    if (CheckSignatureOCSPResponse(ci, ocsp, ocspInfo))
                                    {
                                        ocspInfo0 = new UAOCSPCertInfo
                                        {
                                            certID = ocspInfo.certID,
                                            certStatus = ocspInfo.certStatus,
                                            revocationDate = ocspInfo.revocationDate,
                                            crlReason = ocspInfo.crlReason,
                                            thisUpdate = ocspInfo.thisUpdate,
                                            issuerNameHash = ocspInfo.issuerNameHash,
                                            issuerKeyHash = ocspInfo.issuerKeyHash
                                        };
                                    }
                                    else if(validateSigner)
                                    {
                                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                                    }
                                    break;
                                }
                            }
                        }

                        signersCert.Add(cert);
                        signersTimestamp.Add(ti);
                        signersOCSP.Add(ocspInfo0);

                        // The signed content is taken from the first signer's info only, since all
                        // signers of one envelope share the same content.
                        if(outBuf == null)
                        {
                            outBuf = itemInfo.getContent();
                        }

                    }
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при перевірці підпису");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Extracts the embedded content without checking any signature. A parse failure comes back
        /// as a CryptoLibException error with outBuf left null.
        /// </summary>
        public CryptoResult CadesGetOriginal(byte[] inBuf, out byte[] outBuf)
        {
            var ret = new CryptoResult();
            outBuf = null;
            try
            {
                var cades = new CADES(inBuf);
                outBuf = cades.getContent();
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }


        /// <summary>
        /// Signs each item in turn, co-signing items that are already CAdES signed data and
        /// creating a new single-signer CAdES for any other item. Certificate info is parsed once
        /// for all items. Any timestamp failure returns at once, and the items already signed are
        /// discarded. OCSP data is fetched once after the loop and attached to every item, and the
        /// content is removed last when externalSignature asks for a detached signature.
        /// </summary>
        public async Task<CryptoSignsResult> CadesSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd, bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false)
        {
            var ret = new CryptoSignsResult();
            try
            {
                var cadesList = new List<CADES>();
                var ci = GetCertInfo(cert);
                foreach(var item in data)
                {
                    var cadesInfo = new UACADESInfo();
                    CADES cades;
                    // The envelope type decides between adding a signature to an existing CAdES
                    // and making a new one from raw data. Unreadable data gives type 0 and is
                    // signed as plain content.
                    if (GetEnvelopeType(item) == (int)CPEnvelopType.ceSignedData)
                    {
                        cades = new CADES(item);
                        if (setContentTimestamp)
                        {
                            // The content timestamp for a co-signature covers the envelope's
                            // embedded content, not the envelope bytes, and is stored in cadesInfo
                            // before addSignature uses it.
                            var tsData = await CadesAddTS(cadesInfo, cades.getContent(), cert, ci.getAccessTimeStamping());
                            if (!tsData.IsSuccess)
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, tsData);
                            }
                        }
                        cades.addSignature(cert, key, TextUtil.GetBytes(pwd), cadesInfo);
                    }
                    else
                    {
                        if (setContentTimestamp)
                        {
                            var tsData = await CadesAddTS(cadesInfo, item, cert, ci.getAccessTimeStamping());
                            if (!tsData.IsSuccess)
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, tsData);
                            }
                        }

                        cades = new CADES(item, cert, key, TextUtil.GetBytes(pwd), cadesInfo, true);
                    }
                    if (setSignatureTimestamp)
                    {
                        // The signer just added is the last one, so index getSignerCount() - 1 is
                        // used. For a document that already had 2 signatures, the new signer is
                        // index 2.
                        var tsData = await CadesAddSignTS(cades, cades.getSignerCount() - 1, cert, ci.getAccessTimeStamping());
                        if (!tsData.IsSuccess)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, tsData);
                        }
                    }

                    cadesList.Add(cades);
                }

                UACADESCompleteCertInfo[] certsInfo = null;

                if (setSignatureOcsp)
                {
                    // setIssuer switches between the signer-only OCSP entry and the three-entry
                    // chain with issuer and root; the same array is attached to every envelope in
                    // the list.
                    var ocspData = await CadesGetCertOCSP(cert, setIssuer ? ci.authorityKeyIdentifier : null);
                    if (!ocspData.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                    }
                    certsInfo = ocspData.Data;
                }

                var signs = new List<byte[]>();
                foreach (var cades in cadesList)
                {
                    if (certsInfo != null)
                    {
                        cades.setCompleteInfo(certsInfo, true, cades.getSignerCount() - 1);
                    }
                    if (externalSignature)
                    {
                        // Content is removed only after all timestamps and OCSP data are attached,
                        // so the earlier steps still see the content.
                        cades.removeContent();
                    }
                    signs.Add(cades.getBytes());
                }
                ret.Info = ci;
                ret.Data = signs;
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Timestamp-only preset: a signature timestamp without a content timestamp, OCSP data or
        /// issuer chain.
        /// </summary>
        public Task<CryptoSignsResult> CadesTSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd, bool externalSignature = false)
        {
            return CadesSign(data, cert, key, pwd, false, true, false, false, externalSignature);
        }
        /// <summary>
        /// Full preset: content timestamp, signature timestamp and OCSP data with the issuer and
        /// root chain.
        /// </summary>
        public Task<CryptoSignsResult> CadesXLongSign(IEnumerable<byte[]> data, byte[] cert, byte[] key, string pwd, bool externalSignature = false)
        {
            return CadesSign(data, cert, key, pwd, true, true, true, true, externalSignature);
        }

        /// <summary>
        /// Single-document form of the list overload with the same step order. Timestamp failures
        /// are returned as the CryptoSignResult that the helper built, so their Info and Data stay
        /// empty.
        /// </summary>
        public async Task<CryptoSignResult> CadesSign(byte[] data, byte[] cert, byte[] key, string pwd, bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false)
        {
            var ret = new CryptoSignResult();
            try
            {
                var type = GetEnvelopeType(data);
                var ci = GetCertInfo(cert);
                var cadesInfo = new UACADESInfo();
                CADES cades;
                if (type == (int)CPEnvelopType.ceSignedData)
                {
                    cades = new CADES(data);
                    if (setContentTimestamp)
                    {
                        var tsData = await CadesAddTS(cadesInfo, cades.getContent(), cert, ci.getAccessTimeStamping());
                        if (!tsData.IsSuccess)
                        {
                            return tsData;
                        }
                    }
                    cades.addSignature(cert, key, TextUtil.GetBytes(pwd), cadesInfo);
                }
                else
                {
                    if (setContentTimestamp)
                    {
                        var tsData = await CadesAddTS(cadesInfo, data, cert, ci.getAccessTimeStamping());
                        if (!tsData.IsSuccess)
                        {
                            return tsData;
                        }
                    }

                    cades = new CADES(data, cert, key, TextUtil.GetBytes(pwd), cadesInfo, true);
                }
                // Read after signing so that it points at the signer just created, whether the
                // data was new or already signed.
                var signerIndex = cades.getSignerCount() - 1;
                if (setSignatureTimestamp)
                {
                    var tsData = await CadesAddSignTS(cades, signerIndex, cert, ci.getAccessTimeStamping());
                    if (!tsData.IsSuccess)
                    {
                        return tsData;
                    }
                }
                if (setSignatureOcsp)
                {
                    var ocspData = await CadesGetCertOCSP(cert, setIssuer ? ci.authorityKeyIdentifier : null);
                    if (!ocspData.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                    }
                    cades.setCompleteInfo(ocspData.Data, true, signerIndex);
                }
                if (externalSignature)
                {
                    cades.removeContent();
                }
                ret.Info = ci;
                ret.Data = cades.getBytes();
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Timestamp-only preset for one document.
        /// </summary>
        public Task<CryptoSignResult> CadesTSign(byte[] data, byte[] cert, byte[] key, string pwd, bool externalSignature = false)
        {
            return CadesSign(data, cert, key, pwd, false, true, false, false, externalSignature);
        }
        /// <summary>
        /// Full preset for one document, with both timestamps and the OCSP issuer chain.
        /// </summary>
        public Task<CryptoSignResult> CadesXLongSign(byte[] data, byte[] cert, byte[] key, string pwd, bool externalSignature = false)
        {
            return CadesSign(data, cert, key, pwd, true, true, true, true, externalSignature);
        }

        /// <summary>
        /// Signs with a key held by the remote SmartId service instead of a local key, and only for
        /// certificates whose key keyInSmartID reports as held there. With SmartIdContextSign, each
        /// item's signing operation is queued in a RemoteContext and all of them go to the service
        /// in one DoOperationsRemote round trip. Timestamps and OCSP data are then added locally,
        /// as in CadesSign. Otherwise the existing signatures are split apart, hashes of the
        /// original content are sent to DoSetSignaturesRemote, and the returned signatures are
        /// merged back with the content.
        /// </summary>
        public async Task<CryptoSignsResult> CadesRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd, bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false)
        {
            var ret = new CryptoSignsResult();
            try
            {
                var ci = GetCertInfo(cert);
                if (!ci.keyInSmartID())
                {
                    ret.Code = CPReturnCodes.USC_CERT_NOT_ALLOWED;
                    ret.Message = "Сертифікат не належить CloudKey";
                    return ret;
                }
                if (_config.SmartIdContextSign)
                {
                    // One context built for the signer certificate collects every queued request,
                    // so the whole list is signed with a single password prompt and a single
                    // remote call.
                    var context = new RemoteContext(cert);
                    var requestIdsHex = new List<byte[]>();
                    foreach(var item in data)
                    {
                        var cadesInfo = new UACADESInfo();
                        byte[] requestIdHex;
                        if (GetEnvelopeType(item) == (int)CPEnvelopType.ceSignedData)
                        {
                            var cades = new CADES(item);
                            if (setContentTimestamp)
                            {
                                var tsData = await CadesAddTS(cadesInfo, cades.getContent(), cert, ci.getAccessTimeStamping());
                                if (!tsData.IsSuccess)
                                {
                                    return CryptoCspErrors.FillCryptoResult(ret, tsData);
                                }
                            }
                            // Each queue call returns an id, kept in input order, that is later
                            // used to fetch that item's signed envelope from the loaded response.
                            requestIdHex = context.RequestCADESAddSignature(cades, cadesInfo);
                        }
                        else
                        {
                            if (setContentTimestamp)
                            {
                                var tsData = await CadesAddTS(cadesInfo, item, cert, ci.getAccessTimeStamping());
                                if (!tsData.IsSuccess)
                                {
                                    return CryptoCspErrors.FillCryptoResult(ret, tsData);
                                }
                            }

                            requestIdHex = context.RequestCADES(item, cadesInfo);
                        }

                        requestIdsHex.Add(requestIdHex);
                    }

                    var request = context.GetRequest();
                    // The service is addressed by the certificate's subject key identifier and the
                    // user's password.
                    var res = await _smartId.DoOperationsRemote(ci.subjectKeyIdentifier, pwd, request);
                    if (!res.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, res.Code, res.Message);
                    }

                    // The response must be loaded into the same context before GetCADES can return
                    // any signed envelope.
                    context.LoadResponse(res.Data);

                    var cadesList = new List<CADES>();
                    foreach(var requestIdHex in requestIdsHex)
                    {
                        var cades = context.GetCADES(requestIdHex);
                        if (setSignatureTimestamp)
                        {
                            // Signature timestamps can only be added after the remote step,
                            // because the signature has to exist before it can be timestamped.
                            var tsData = await CadesAddSignTS(cades, cades.getSignerCount() - 1, cert, ci.getAccessTimeStamping());
                            if (!tsData.IsSuccess)
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, tsData);
                            }
                        }

                        cadesList.Add(cades);
                    }

                    UACADESCompleteCertInfo[] certsInfo = null;

                    if (setSignatureOcsp)
                    {
                        var ocspData = await CadesGetCertOCSP(cert, setIssuer ? ci.authorityKeyIdentifier : null);
                        if (!ocspData.IsSuccess)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                        }
                        certsInfo = ocspData.Data;
                    }

                    var signs = new List<byte[]>();
                    foreach (var cades in cadesList)
                    {
                        if (certsInfo != null)
                        {
                            cades.setCompleteInfo(certsInfo, true, cades.getSignerCount() - 1);
                        }
                        if (externalSignature)
                        {
                            cades.removeContent();
                        }
                        signs.Add(cades.getBytes());
                    }

                    ret.Data = signs;
                }
                else
                {
                    var p7sList = new List<CryptoP7SResult>();
                    foreach (var item in data)
                    {
                        // P7SFromCades returns the original content together with one
                        // single-signer piece per existing signature, so that earlier signatures
                        // survive the remote signing.
                        var p7s = P7SFromCades(item);
                        if (!p7s.IsSuccess)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, p7s.Code, p7s.Message);
                        }
                        p7sList.Add(p7s);
                    }

                    // One hash of each item's original content, made with the certificate's
                    // parameters; the returned Signatures list is read by the same index.
                    var hashes = p7sList.Select(x => CSPLibNET.CSP.HashBlockData(x.Origin, cert)).ToList();
                    // Timestamp and OCSP choices are passed to the service, which applies them
                    // itself in this mode; setIssuer is passed for all three of the last
                    // parameters.
                    var remoteSign = await _smartId.DoSetSignaturesRemote(ci.subjectKeyIdentifier, pwd, hashes, setContentTimestamp, setSignatureTimestamp, setSignatureOcsp, setIssuer, setIssuer, setIssuer);
                    if (!remoteSign.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, remoteSign.Code, remoteSign.Message);
                    }

                    var signs = new List<byte[]>();
                    for (int i = 0; i < p7sList.Count; i++)
                    {
                        if (externalSignature)
                        {
                            // For detached output the service's signature is returned as it is,
                            // without the content and without the earlier signatures.
                            signs.Add(remoteSign.Signatures[i]);
                        }
                        else
                        {
                            // The new signature is appended after the earlier per-signer pieces,
                            // and MergeSignedData joins them into one envelope with the original
                            // content attached again.
                            p7sList[i].P7SList.Add(remoteSign.Signatures[i]);
                            var merge = MergeSignedData(p7sList[i].Origin, p7sList[i].P7SList, false);
                            if (merge.Code != CPReturnCodes.USC_OK)
                            {
                                return CryptoCspErrors.FillCryptoResult(ret, merge.Code, merge.Message);
                            }
                            signs.Add(merge.Data);
                        }
                    }
                    ret.Data = signs;
                }
                ret.Info = ci;
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Timestamp-only preset for remote list signing.
        /// </summary>
        public Task<CryptoSignsResult> CadesTRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd, bool externalSignature = false)
        {
            return CadesRemoteSign(data, cert, pwd, false, true, false, false, externalSignature);
        }
        /// <summary>
        /// Full preset for remote list signing, with both timestamps and the OCSP issuer chain.
        /// </summary>
        public Task<CryptoSignsResult> CadesXLongRemoteSign(IEnumerable<byte[]> data, byte[] cert, string pwd, bool externalSignature = false)
        {
            return CadesRemoteSign(data, cert, pwd, true, true, true, true, externalSignature);
        }

        /// <summary>
        /// Single-document form of CadesRemoteSign with the same two modes and the same step order.
        /// </summary>
        public async Task<CryptoSignResult> CadesRemoteSign(byte[] data, byte[] cert, string pwd, bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false, bool setIssuer = false, bool externalSignature = false)
        {
            var ret = new CryptoSignResult();
            try
            {
                var ci = GetCertInfo(cert);
                if (!ci.keyInSmartID())
                {
                    ret.Code = CPReturnCodes.USC_CERT_NOT_ALLOWED;
                    ret.Message = "Сертифікат не належить CloudKey";
                    return ret;
                }

                if (_config.SmartIdContextSign)
                {
                    var type = GetEnvelopeType(data);
                    var context = new RemoteContext(cert);
                    var cadesInfo = new UACADESInfo();
                    CADES cades;
                    byte[] requestIdHex;
                    if (type == (int)CPEnvelopType.ceSignedData)
                    {
                        cades = new CADES(data);
                        if (setContentTimestamp)
                        {
                            var tsData = await CadesAddTS(cadesInfo, cades.getContent(), cert, ci.getAccessTimeStamping());
                            if (!tsData.IsSuccess)
                            {
                                return tsData;
                            }
                        }
                        requestIdHex = context.RequestCADESAddSignature(cades, cadesInfo);
                    }
                    else
                    {
                        if (setContentTimestamp)
                        {
                            var tsData = await CadesAddTS(cadesInfo, data, cert, ci.getAccessTimeStamping());
                            if (!tsData.IsSuccess)
                            {
                                return tsData;
                            }
                        }

                        requestIdHex = context.RequestCADES(data, cadesInfo);
                    }

                    var request = context.GetRequest();
                    var res = await _smartId.DoOperationsRemote(ci.subjectKeyIdentifier, pwd, request);
                    if (!res.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, res.Code, res.Message);
                    }

                    context.LoadResponse(res.Data);
                    // The id returned when the request was queued picks this document's envelope
                    // out of the loaded response.
                    cades = context.GetCADES(requestIdHex);
                    var signerIndex = cades.getSignerCount() - 1;
                    if (setSignatureTimestamp)
                    {
                        var tsData = await CadesAddSignTS(cades, signerIndex, cert, ci.getAccessTimeStamping());
                        if (!tsData.IsSuccess)
                        {
                            return tsData;
                        }
                    }
                    if (setSignatureOcsp)
                    {
                        var ocspData = await CadesGetCertOCSP(cert, setIssuer ? ci.authorityKeyIdentifier : null);
                        if (!ocspData.IsSuccess)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                        }
                        cades.setCompleteInfo(ocspData.Data, true, signerIndex);
                    }
                    if (externalSignature)
                    {
                        cades.removeContent();
                    }
                    ret.Data = cades.getBytes();

                }
                else
                {
                    var p7s = P7SFromCades(data);
                    if (!p7s.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, p7s.Code, p7s.Message);
                    }
                    var hash = CSPLibNET.CSP.HashBlockData(p7s.Origin, cert);
                    var remoteSign = await _smartId.DoSetSignaturesRemote(ci.subjectKeyIdentifier, pwd, new List<byte[]> { hash }, setContentTimestamp, setSignatureTimestamp, setSignatureOcsp, setIssuer, setIssuer, setIssuer);
                    if (!remoteSign.IsSuccess)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, remoteSign.Code, remoteSign.Message);
                    }

                    // Only one hash was sent, so the first returned signature is the one for this
                    // document.
                    var signature = remoteSign.Signatures.First();
                    if (externalSignature)
                    {
                        ret.Data = signature;
                    }
                    else
                    {
                        p7s.P7SList.Add(signature);
                        var merge = MergeSignedData(p7s.Origin, p7s.P7SList, false);
                        if (merge.Code != CPReturnCodes.USC_OK)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, merge.Code, merge.Message);
                        }
                        ret.Data = merge.Data;
                    }

                }
                ret.Info = ci;
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Timestamp-only preset for remote signing of one document.
        /// </summary>
        public Task<CryptoSignResult> CadesTRemoteSign(byte[] data, byte[] cert, string pwd, bool externalSignature = false)
        {
            return CadesRemoteSign(data, cert, pwd, false, true, false, false, externalSignature);
        }
        /// <summary>
        /// Full preset for remote signing of one document.
        /// </summary>
        public Task<CryptoSignResult> CadesXLongRemoteSign(byte[] data, byte[] cert, string pwd, bool externalSignature = false)
        {
            return CadesRemoteSign(data, cert, pwd, true, true, true, true, externalSignature);
        }

        /// <summary>
        /// Adds long-term data to one signer of an existing CAdES: a signature timestamp plus the
        /// OCSP chain with issuer and root. Every signer must verify first. The work is skipped
        /// when the signer already has a signature timestamp, OCSP responses and certificates. If
        /// any one of those three is missing, both the timestamp and the full OCSP chain are added
        /// again.
        /// </summary>
        public async Task<CryptoSignResult> AddCadesXLongToSign(byte[] data, int signerIndex = -1)
        {
            var ret = new CryptoSignResult();
            try
            {
                var cades = new CADES(data);
                var verifyResults = cades.verify();
                var signsCount = cades.getSignerCount();
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                if (signsCount > 0)
                {
                    for (int i = 0; i < signsCount; i++)
                    {
                        var err = UACADESConst.VrToCryptError(verifyResults[i]);
                        if (err != CPReturnCodes.USC_OK)
                        {
                            CryptoCspErrors.FillCryptoResult(ret, err);
                            return ret;
                        }
                    }

                    // -1 selects the newest signer. For an envelope with 3 signers it becomes
                    // index 2.
                    if(signerIndex == -1)
                    {
                        signerIndex = signsCount - 1;
                    }
                    var info = cades.getInfo(signerIndex);
                    var cert = info.getSignerCert();
                    var ci = GetCertInfo(cert);
                    if (info.signatureTS == null || info.ocsps == null || info.ocsps.Length == 0 || info.certs == null || info.certs.Length == 0)
                    {
                        var tsData = await CadesAddSignTS(cades, signerIndex, cert, ci.getAccessTimeStamping());
                        if (!tsData.IsSuccess)
                        {
                            return tsData;
                        }
                        ret.SignTSInfo = tsData.SignTSInfo;


                        var ocspData = await CadesGetCertOCSP(cert, ci.authorityKeyIdentifier);
                        if (!ocspData.IsSuccess)
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, ocspData);
                        }
                        cades.setCompleteInfo(ocspData.Data, true, signerIndex);
                    }

                    ret.Info = ci;
                }

                // With zero signers the envelope bytes are returned unchanged, Info stays null and
                // the call still succeeds.
                ret.Data = cades.getBytes();

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при додаванні до підпису атрибутів необхідні для формату CAdES_X_LONG");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Routes a buffer to the matching checker by its type and sets isCades for the plain CAdES
        /// path. Plain CAdES is checked without signer validation through the six-argument
        /// CadesCheckSign, and Dfs signatures go through DfsCheckSigns with all nested layers. Any
        /// other type gives USC_BAD_BUFFER.
        /// </summary>
        public CryptoResult CheckSigns(byte[] inBuf, out List<byte[]> signersCert, out UATSInfo contentTimestamp, out List<UATSInfo> signersTimestamp, out List<UAOCSPCertInfo> signersOCSP, out byte[] outBuf, out bool isCades)
        {
            var ret = new CryptoResult();
            signersCert = null;
            contentTimestamp = new UATSInfo { status = -1 };
            signersTimestamp = null;
            signersOCSP = null;
            outBuf = null;
            isCades = false;
            var type = BufferGetType(inBuf);
            if (type == USCBuffType.BUF_CADES_SIGN)
            {
                isCades = true;
                ret = CadesCheckSign(inBuf, out signersCert, out contentTimestamp, out signersTimestamp, out signersOCSP, out outBuf);
            }
            else if (type == USCBuffType.BUF_UNI_SIGN)
            {
                ret = DfsCheckSigns(inBuf, out signersCert, out contentTimestamp, out signersTimestamp, out signersOCSP, out outBuf);
            }
            else
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }

            return ret;
        }

        /// <summary>
        /// Verifies a detached signature against separately supplied data. Every signer must
        /// verify, but only the first signer's certificate, timestamps and OCSP status are
        /// reported. validateSigner adds the same root, timestamp-hash and OCSP-signature checks as
        /// in CadesCheckSign. A signature with no signers is reported as USC_BAD_SIGN, which
        /// differs from CadesCheckSign's empty success.
        /// </summary>
        public CryptoExternalSignResult CadesExternalCheckSign(byte[] sign, byte[] data, bool validateSigner = false)
        {
            var ret = new CryptoExternalSignResult
            {
                ContentTimestamp = new UATSInfo { status = -1 },
                SignerTimestamp = new UATSInfo { status = -1 },
                SignerOCSP = new UAOCSPCertInfo { certStatus = 2 },
            };
            try
            {
                var cades = new CADES(sign);
                var verifyResults = cades.verifyExternal(data);
                if (verifyResults == null || !verifyResults.Any())
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_CORRUPT);
                    return ret;
                }
                // The signer count is read only after the results are known to be present.
                var signsCount = cades.getSignerCount();
                if (signsCount > 0)
                {
                    for (int i = 0; i < signsCount; i++)
                    {
                        var err = UACADESConst.VrToCryptError(verifyResults[i]);
                        if (err != CPReturnCodes.USC_OK)
                        {
                            CryptoCspErrors.FillCryptoResult(ret, err);
                            return ret;
                        }
                    }

                    var info = cades.getInfo(0);

                    ret.Cert = info.getSignerCert();
                    ret.Info = GetCertInfo(ret.Cert);
                    if (validateSigner)
                    {
                        if (!Storage.GetCertIssuer(ret.Info.authorityKeyIdentifier, out var certIssuer, out var certRoot) || !CSPLibNET.CSP.CheckSignatureCertificate(ret.Cert, certIssuer))
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                        }
                    }
                    if (info.contentTS != null)
                    {
                        ret.ContentTimestamp = CSPLibNET.CSP.GetTSResponseInfo(info.contentTS);
                        if (validateSigner && (ret.ContentTimestamp == null || !CSPLibNET.CSP.CheckTSHash(info.contentTS, ret.ContentTimestamp.hash)))
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                        }
                    }
                    if (info.signatureTS != null)
                    {
                        ret.SignerTimestamp = CSPLibNET.CSP.GetTSResponseInfo(info.signatureTS);
                        if (validateSigner && (ret.SignerTimestamp == null || !CSPLibNET.CSP.CheckTSHash(info.signatureTS, ret.SignerTimestamp.hash)))
                        {
                            return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                        }
                    }
                    if (info.ocsps.Length > 0)
                    {
                        foreach (var ocsp in info.ocsps)
                        {
                            if (ocsp == null || ocsp.Length == 0)
                                continue;
                            var ocspInfo = CSPLibNET.CSP.GetOCSPResponseInfo(ocsp);
                            // A response is taken as this signer's when its certID equals the
                            // certificate serial number; the first match ends the scan.
                            if (ocspInfo.certID == ret.Info.serialNumber)
                            {
                                if (CheckSignatureOCSPResponse(ret.Info, ocsp, ocspInfo))
                                {
                                    ret.SignerOCSP = new UAOCSPCertInfo
                                    {
                                        certID = ocspInfo.certID,
                                        certStatus = ocspInfo.certStatus,
                                        revocationDate = ocspInfo.revocationDate,
                                        crlReason = ocspInfo.crlReason,
                                        thisUpdate = ocspInfo.thisUpdate,
                                        issuerNameHash = ocspInfo.issuerNameHash,
                                        issuerKeyHash = ocspInfo.issuerKeyHash
                                    };
                                }
                                else if (validateSigner)
                                {
                                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                                }

                                break;
                            }
                        }
                    }

                }
                else
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_SIGN);
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при перевірці зовнішнього підпису");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Reads the first signer's certificate, timestamps and embedded OCSP status from a
        /// signature without verifying anything. OCSP responses are copied without a signature
        /// check, and timestamps are parsed without a hash check. With zero signers the result
        /// succeeds and keeps its defaults, with Cert and Info null.
        /// </summary>
        public CryptoExternalSignResult CadesExternalInfo(byte[] sign)
        {
            var ret = new CryptoExternalSignResult
            {
                ContentTimestamp = new UATSInfo { status = -1 },
                SignerTimestamp = new UATSInfo { status = -1 },
                SignerOCSP = new UAOCSPCertInfo { certStatus = 2 },
            };
            try
            {
                var cades = new CADES(sign);
                var signsCount = cades.getSignerCount();
                if (signsCount > 0)
                {
                    var info = cades.getInfo(0);

                    ret.Cert = info.getSignerCert();
                    ret.Info = GetCertInfo(ret.Cert);
                    if (info.contentTS != null)
                    {
                        ret.ContentTimestamp = CSPLibNET.CSP.GetTSResponseInfo(info.contentTS);
                    }
                    if (info.signatureTS != null)
                    {
                        ret.SignerTimestamp = CSPLibNET.CSP.GetTSResponseInfo(info.signatureTS);
                    }
                    if (info.ocsps.Length > 0)
                    {
                        foreach (var ocsp in info.ocsps)
                        {
                            if (ocsp == null || ocsp.Length == 0)
                                continue;
                            var ocspInfo = CSPLibNET.CSP.GetOCSPResponseInfo(ocsp);
                            if (ocspInfo.certID == ret.Info.serialNumber)
                            {
                                ret.SignerOCSP = new UAOCSPCertInfo
                                {
                                    certID = ocspInfo.certID,
                                    certStatus = ocspInfo.certStatus,
                                    revocationDate = ocspInfo.revocationDate,
                                    crlReason = ocspInfo.crlReason,
                                    thisUpdate = ocspInfo.thisUpdate,
                                    issuerNameHash = ocspInfo.issuerNameHash,
                                    issuerKeyHash = ocspInfo.issuerKeyHash
                                };
                                break;
                            }
                        }
                    }

                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при перевірці зовнішнього підпису");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Splits a CAdES into its original content plus one detached, single-signer envelope per
        /// signer, in signer order. Input that is not signed data is returned as Origin with no
        /// pieces. Signed data with zero signers returns only its content.
        /// </summary>
        public CryptoP7SResult P7SFromCades(byte[] data)
        {
            var ret = new CryptoP7SResult();
            try
            {
                var type = GetEnvelopeType(data);
                if (type != (int)CPEnvelopType.ceSignedData)
                {
                    ret.Origin = data;
                    return ret;
                }
                var cades = new CADES(data);
                ret.Origin = cades.getContent();
                var signsCount = cades.getSignerCount();
                if(signsCount == 0)
                {
                    return ret;
                }

                // The content is removed once, so every piece built from crypData is already
                // detached.
                cades.removeContent();
                var crypData = cades.getBytes();
                for (int i = 0; i < signsCount; i++)
                {
                    // Each pass starts again from the full detached envelope and removes every
                    // signer except signer i.
                    cades = new CADES(crypData);
                    int signerIndex = 0;
                    for(int j = 0; j < signsCount; j++)
                    {
                        if (j == i) continue;
                        // Signers before i are always at index 0 once the earlier ones are gone,
                        // and signers after i are removed from the end down. For 3 signers and i =
                        // 1: j = 0 removes index 0, which leaves the old signers 1 and 2, then j =
                        // 2 removes index 3 - 2 = 1, which leaves only old signer 1.
                        signerIndex = j > i ? signsCount - j : 0;
                        cades.removeSignature(signerIndex, 1);
                    }
                    if(ret.P7SList == null)
                    {
                        ret.P7SList = new List<byte[]>();
                    }
                    ret.P7SList.Add(cades.getBytes());
                }


            }
            catch(CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при конвертації CADES в P7S");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }
            
            return ret;
        }

        /// <summary>
        /// Joins detached single-signer pieces into one signature and attaches doc as its content.
        /// Two or more pieces are merged by the library with the checkGostHash setting. A single
        /// piece is used as it is, and an empty sequence gives USC_BUFFER_EMPTY. The sequence is
        /// enumerated more than once, so it must yield the same items each time.
        /// </summary>
        public CryptoSignResult MergeSignedData(byte[] doc, IEnumerable<byte[]> p7sSigns, bool checkGostHash)
        {
            var ret = new CryptoSignResult();
            try
            {
                byte[] mergedSign = null;
                if (p7sSigns.Count() > 1)
                {
                    mergedSign = CSPLibNET.CSP.MergeSignedData(p7sSigns.ToArray(), checkGostHash);
                }
                else if (p7sSigns.Count() == 1)
                {
                    mergedSign = p7sSigns.First();
                }
                else
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BUFFER_EMPTY);
                }
                // Only the empty case fills an error before this point, so the attach step is
                // skipped just for that case.
                if(ret.IsSuccess)
                {
                    var cades = new CADES(mergedSign);
                    cades.addContent(doc);
                    ret.Data = cades.getBytes();
                }
            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка при конвертації P7S в CADES");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Encrypts data for all recipient certificates with the sender's key and certificate. The
        /// flag becomes the library's last argument as 2 or 0, and the other fixed arguments are
        /// passed as they stand.
        /// </summary>
        public CryptoEncryptResult CadesEncrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[][] recipients, bool includeOriginatorCertificate = true)
        {
            var ret = new CryptoEncryptResult();
            try
            {
                ret.Data = CSPLibNET.CSP.EncryptDataForRecipientsSp(data, key, TextUtil.GetBytes(pwd), cert, recipients, null, -1, includeOriginatorCertificate ? 2 : 0);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Encrypts through the remote service: the operation is queued in a RemoteContext for the
        /// sender certificate and sent in one DoOperationsRemote call. The envelope is read back by
        /// its request id once the response is loaded.
        /// </summary>
        public async Task<CryptoEncryptResult> CadesRemoteEncrypt(byte[] data, byte[] cert, string pwd, byte[][] recipients, bool includeOriginatorCertificate = true)
        {
            var ret = new CryptoEncryptResult();
            try
            {
                var context = new RemoteContext(cert);
                var requestIdHex = context.RequestEncrypted(data, recipients, null, -1, includeOriginatorCertificate ? 2 : 0);
                var request = context.GetRequest();
                var ci = GetCertInfo(cert);
                var res = await _smartId.DoOperationsRemote(ci.subjectKeyIdentifier, pwd, request);
                if (!res.IsSuccess)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, res.Code, res.Message);
                }

                context.LoadResponse(res.Data);

                ret.Data = context.GetEncrypted(requestIdHex);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Decrypts with a local key. The originator certificate is taken from the caller when
        /// given, otherwise it is read from the envelope at index 0, and it is returned in
        /// CryptCert either way.
        /// </summary>
        public CryptoDecryptResult CadesDecrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[] certOriginator = null)
        {
            var ret = new CryptoDecryptResult();
            try
            {
                if (certOriginator != null)
                {
                    ret.CryptCert = certOriginator;
                }
                else
                {
                    ret.CryptCert = CSPLibNET.CSP.GetOriginatorCertificate(data, 0);
                }
                ret.Data = CSPLibNET.CSP.DecryptData(data, key, TextUtil.GetBytes(pwd), ret.CryptCert, cert, null);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Remote version of CadesDecrypt: it finds the originator certificate the same way, then
        /// queues the decrypt in a RemoteContext and reads the plaintext back by request id after
        /// one remote call.
        /// </summary>
        public async Task<CryptoDecryptResult> CadesRemoteDecrypt(byte[] data, byte[] cert, string pwd, byte[] certOriginator = null)
        {
            var ret = new CryptoDecryptResult();
            try
            {
                if (certOriginator != null)
                {
                    ret.CryptCert = certOriginator;
                }
                else
                {
                    ret.CryptCert = CSPLibNET.CSP.GetOriginatorCertificate(data, 0);
                }

                var context = new RemoteContext(cert);
                var requestIdHex = context.RequestDecrypted(data, ret.CryptCert, null);
                var request = context.GetRequest();
                var ci = GetCertInfo(cert);
                var res = await _smartId.DoOperationsRemote(ci.subjectKeyIdentifier, pwd, request);
                if (!res.IsSuccess)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, res.Code, res.Message);
                }

                context.LoadResponse(res.Data);

                ret.Data = context.GetDecrypted(requestIdHex);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Puts the sender certificate in front of a buffer in the layout cCERTCRYPT marker, 4-byte
        /// certificate length, certificate, then the first InOutSize bytes of InOutBuf. For
        /// example, a 300-byte certificate and InOutSize 500 give marker + 804 bytes. Without a
        /// certificate, the buffer is only cut to InOutSize.
        /// </summary>
        public void AddCertCrypt(byte[] SenderCertBuf, ref byte[] InOutBuf, int InOutSize)
        {
            if (SenderCertBuf != null && SenderCertBuf.Length > 0)
            {
                byte[] btmp, sizeBuf;
                int sizeOffs = 0;
                btmp = new byte[InOutSize + USCBuffTypes.cCERTCRYPT.Length + 4 + SenderCertBuf.Length];
                System.Buffer.BlockCopy(USCBuffTypes.cCERTCRYPT, 0, btmp, sizeOffs, USCBuffTypes.cCERTCRYPT.Length);
                sizeOffs += USCBuffTypes.cCERTCRYPT.Length;
                sizeBuf = BitConverter.GetBytes(SenderCertBuf.Length);
                System.Buffer.BlockCopy(sizeBuf, 0, btmp, sizeOffs, sizeBuf.Length);
                sizeOffs += sizeBuf.Length;
                System.Buffer.BlockCopy(SenderCertBuf, 0, btmp, sizeOffs, SenderCertBuf.Length);
                sizeOffs += SenderCertBuf.Length;

                // Only InOutSize bytes are copied, so any extra bytes at the end of InOutBuf are
                // dropped.
                System.Buffer.BlockCopy(InOutBuf, 0, btmp, sizeOffs, InOutSize);
                InOutBuf = btmp;
            }
            else
            {
                /* set actual InOutSize */
                if (InOutBuf.Length != InOutSize) Array.Resize(ref InOutBuf, InOutSize);
                return;
            }
        }

        /// <summary>
        /// Removes the cCERTCRYPT prefix that AddCertCrypt writes: it returns the embedded
        /// certificate and shifts the rest of buf to the front of the array. The length is read at
        /// offset 10 and the certificate starts at offset 14, so the code treats the first 10 bytes
        /// as the marker.
        /// </summary>
        public CPReturnCodes GetCryptCert(ref byte[] buf, out byte[] cryptCert)
        {
            if (BufferGetType(buf) != USCBuffType.BUF_USC_CERTCRYPT)
            {
                cryptCert = null;
                return CPReturnCodes.USC_BAD_BUFFER;
            }
            int size = buf.Length;
            if (14 > size)
            {
                cryptCert = null;
                return CPReturnCodes.USC_BUFFER_CORRUPT;
            }
            // The length must be non-negative and must fit in the buffer. A buffer of 814 bytes
            // with a stored length of 300 passes, because 300 + 14 = 314 is not more than 814.
            var len = BitConverter.ToInt32(buf, 10);
            if (len < 0 || len + 14 > size)
            {
                cryptCert = null;
                return CPReturnCodes.USC_BUFFER_CORRUPT;
            }
            cryptCert = new byte[len];
            Buffer.BlockCopy(buf, 14, cryptCert, 0, len);
            // What remains is the payload after the certificate. In the 814-byte example it is 814
            // - 300 - 14 = 500 bytes, moved to the start of buf before the array is cut to that
            // size.
            size = size - len - 14;
            Buffer.BlockCopy(buf, len + 14, buf, 0, size);
            Array.Resize(ref buf, size);
            return CPReturnCodes.USC_OK;
        }

        /// <summary>
        /// Reads the originator certificate of a CAdES envelope through the library, and turns a
        /// library error code into a CPReturnCodes value through TranslateError.
        /// </summary>
        public CPReturnCodes CadesGetCryptCert(ref byte[] buf, out byte[] cryptCert)
        {
            try
            {
                cryptCert = CSPLibNET.CSP.GetOriginatorCertificate(buf, 0);
            }
            catch (CryptoLibException ex)
            {
                cryptCert = null;
                return CryptoCspErrors.TranslateError(ex.getErrorCode());
            }
            return CPReturnCodes.USC_OK;
        }

        /// <summary>
        /// Lists the recipients of an encrypted buffer, either a Dfs-wrapped envelope with its
        /// marker and length stripped, or a plain CAdES envelope. Each entry holds only the key
        /// identifier, the issuer serial number (stored as issuerID) and the certificate serial
        /// number. Any other buffer type returns success with an empty list.
        /// </summary>
        public CryptoResult GetCryptInfo(byte[] inBuf, out List<UACertificateInfo> infoList)
        {
            var ret = new CryptoResult();
            infoList = new List<UACertificateInfo>();
            try
            {
                UAExchangeInfo[] infos = null;
                USCBuffType type = BufferGetType(inBuf);
                if (type == USCBuffType.BUF_UNI_CRYPT)
                {
                    var iBuf = new byte[inBuf.Length - USCBuffTypes.cUNI_CRYPT.Length - 4];
                    Array.Copy(inBuf, USCBuffTypes.cUNI_CRYPT.Length + 4, iBuf, 0, iBuf.Length);
                    infos = CSPLibNET.CSP.EnumerateExchanges(iBuf);
                }
                else if (type == USCBuffType.BUF_CADES_CRYPT)
                {
                    infos = CSPLibNET.CSP.EnumerateExchanges(inBuf);
                }
                if (infos != null)
                {
                    for (var i = 0; i < infos.Length; i++)
                    {
                        var info = new UACertificateInfo();

                        info.setSubjectKeyIdentifier(infos[i].recipient.getKeyId());
                        info.setIssuerID(infos[i].recipient.getIssuerName().getSerialNumber());
                        info.setSerialNumber(infos[i].recipient.getSerialNumber());

                        infoList.Add(info);
                    }
                }


            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Two certificate infos match when their subject key identifiers are equal, or, when the
        /// first has no identifier, when issuerID and serial number are both present and equal.
        /// Only cryptCert's fields are tested for emptiness, so the argument order matters.
        /// </summary>
        public bool IsCryptCert(UACertificateInfo cryptCert, UACertificateInfo certInfo)
        {
            if (!string.IsNullOrEmpty(cryptCert.subjectKeyIdentifier) && cryptCert.subjectKeyIdentifier == certInfo.subjectKeyIdentifier)
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(cryptCert.issuerID) && !string.IsNullOrEmpty(cryptCert.serialNumber) && cryptCert.issuerID == certInfo.issuerID && cryptCert.serialNumber == certInfo.serialNumber)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the full Dfs encrypted form in two layers: the envelope is wrapped with the
        /// cUNI_CRYPT marker and length, and the sender certificate is then put in front of it with
        /// AddCertCrypt. The result reads cCERTCRYPT, length, certificate, cUNI_CRYPT, length,
        /// envelope.
        /// </summary>
        public CryptoEncryptResult DfsEncrypt(byte[] data, byte[] cert, byte[] key, string pwd, byte[][] recipients)
        {
            var ret = new CryptoEncryptResult();
            try
            {
                var oBuf = CSPLibNET.CSP.EncryptDataForRecipientsSp(data, key, TextUtil.GetBytes(pwd), cert, recipients, null, -1, 0);
                BufferAddType(USCBuffTypes.cUNI_CRYPT, ref oBuf);
                AddCertCrypt(cert, ref oBuf, oBuf.Length);
                ret.Data = oBuf;
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Undoes DfsEncrypt: GetCryptCert strips the outer certificate layer and returns the
        /// sender certificate. Then another 14 bytes are stripped, the cUNI_CRYPT marker and its
        /// length, before the envelope is decrypted with that certificate as originator.
        /// </summary>
        public CryptoDecryptResult DfsDecrypt(byte[] data, byte[] cert, byte[] key, string pwd)
        {
            var ret = new CryptoDecryptResult();
            try
            {
                var err = GetCryptCert(ref data, out var dfsCryptCert);
                if (err != CPReturnCodes.USC_OK)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, err);
                }
                ret.CryptCert = dfsCryptCert;
                // Assumes the inner cUNI_CRYPT header has the same 14-byte size that GetCryptCert
                // uses for the outer one.
                int size = data.Length - 14;
                Buffer.BlockCopy(data, 14, data, 0, size);
                Array.Resize(ref data, size);

                ret.Data = CSPLibNET.CSP.DecryptData(data, key, TextUtil.GetBytes(pwd), dfsCryptCert, cert, null);


            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Builds a CMP certificate request for one or two subject key identifiers given as hex
        /// strings; other counts give USC_BAD_BUFFER. The request structure is turned into raw
        /// bytes by marshalling and then wrapped by MakeIITCMPMessage.
        /// </summary>
        public CryptoResult CreateCMPRequest(string[] keyId, out byte[] req)
        {
            var ret = new CryptoResult();
            req = null;
            if(keyId == null || keyId.Length < 1 || keyId.Length > 2)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
            }

            try
            {
                // The fixed field values are written exactly as shown; only the key identifier
                // fields depend on the input.
                var request = new CmpRequestKeyId { Code = 13, UnknownIITCode2 = 1, UnknownIITCode3 = 1, CertCount = 1, SubjectKeyIdentifier1 = CSPLibNET.Codec.fromHexString(keyId[0]) };
                if (keyId.Length > 1)
                    request.SubjectKeyIdentifier2 = CSPLibNET.Codec.fromHexString(keyId[1]);
                else
                    request.SubjectKeyIdentifier2 = new byte[32];
                // The second identifier and this buffer are filled with 32 zero bytes when they
                // are not used.
                request.UnknownIITBuffer1 = new byte[32];
                // Marshals the structure into unmanaged memory and copies it out, which gives its
                // bytes in the marshalled layout and size.
                var structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(request));
                Marshal.StructureToPtr(request, structPtr, false);
                var buffer = new byte[Marshal.SizeOf(request)];
                Marshal.Copy(structPtr, buffer, 0, buffer.Length);
                Marshal.FreeHGlobal(structPtr);
                req = CSPLibNET.CSP.MakeIITCMPMessage(buffer);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Unwraps a CMP response and collects the certificates whose subject key identifier
        /// matches one of keyId, compared case-insensitively. The unwrapped message must be at
        /// least 8 bytes, and the integer at offset 4 must equal the signed-data envelope type,
        /// otherwise USC_BAD_BUFFER is returned. The signed data starts at offset 8, and its
        /// certificates are decoded from Base64. certs stays null when nothing matches, and also
        /// when the payload after the header is empty.
        /// </summary>
        public CryptoResult ParseCMPResponse(byte[] resp, string[] keyId, out List<byte[]> certs)
        {
            var ret = new CryptoResult();
            certs = null;
            try
            {
                resp = CSPLibNET.CSP.ParseIITCMPMessage(resp);
                if((resp?.Length ?? 0) < 8)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
                }

                // Despite its name, len is compared with an envelope type code, not used as a
                // length.
                var len = BitConverter.ToInt32(resp, 4);
                if (len == (int)CPEnvelopType.ceSignedData)
                {
                    var l = resp.Length - 8;
                    if (l == 0) return ret;
                    var envelope = new byte[l];
                    Buffer.BlockCopy(resp, 8, envelope, 0, l);
                    var cades = new CADES(envelope);
                    var signerCerts = cades.getCertificates();
                    if(signerCerts?.Length > 0)
                    {
                        foreach(var itemCert in signerCerts)
                        {
                            var cert = Convert.FromBase64String(itemCert);
                            var certInfo = CSPLibNET.CSP.GetCertificateInfo(cert);
                            // A certificate is added once for every id it matches, so a duplicate
                            // id in keyId adds the same certificate twice.
                            foreach(var itemId in keyId)
                            {
                                if (string.Compare(itemId, certInfo.subjectKeyIdentifier, true) == 0)
                                {
                                    if (certs == null)
                                    {
                                        certs = new List<byte[]>();
                                    }
                                    certs.Add(cert);
                                }
                            }
                        }
                    }
                }
                else
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_BUFFER);
                }
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Checks that an OCSP response was signed by a certificate in root storage. With a signer
        /// key identifier, one certificate is looked up by identifier and by the signer name's
        /// serial number. Without one, every stored certificate with the OCSP extended key usage
        /// and that serial number is tried until one verifies. Library exceptions during a check
        /// count as failure. A failure is logged as a warning, with the certificate's OCSP address
        /// and identifiers in the log scope.
        /// </summary>
        private bool CheckSignatureOCSPResponse(UACertificateInfo ci, byte[] ocspResponse, UAOCSPResponseInfo ocspInfo)
        {
            var checkResult = false;
            if(!string.IsNullOrEmpty(ocspInfo.signerKeyIdentifier))
            {
                checkResult = Storage.FindBySubjKeyID(ocspInfo.signerKeyIdentifier, ocspInfo.signerName?.serialNumber, out var root);
                if (checkResult)
                {
                    bool checkResult2;
                    try
                    {
                        checkResult2 = CSPLibNET.CSP.CheckSignatureOCSPResponse(ocspResponse, root);
                    }
                    catch { checkResult2 = false; }
                    if (!checkResult2)
                    {
                        checkResult = false;
                    }
                }
            }
            else
            {
                var nmr = 0;
                // nmr is the iteration cursor that IterateByExtKeyUsage advances; the loop ends
                // when no candidate is left or at the first one that verifies.
                while(Storage.IterateByExtKeyUsage(ref nmr, TenExtKeyUsage.enEKuOCSP, null, ocspInfo.signerName?.serialNumber, out var root))
                {
                    bool checkResult2;
                    try
                    {
                        checkResult2 = CSPLibNET.CSP.CheckSignatureOCSPResponse(ocspResponse, root);
                    }
                    catch { checkResult2 = false; }
                    if (!checkResult2)
                    {
                        continue;
                    }
                    checkResult = true;
                    break;
                }
                
            }
            if(!checkResult)
            {
                using var scope = _logger.BeginScope(new Dictionary<string, object> { { "accessOCSP", ci.accessOCSP }, { "subjectKeyIdentifier", ci.subjectKeyIdentifier }, { "issuer", ci.issuer }, { "issuerID", ci.issuerID }, { "serialNumber", ci.serialNumber } });
                _logger.LogWarning("Помилка при перевірці підпису OCSP відповіді кореневим сертифікатом");
            }

            return checkResult;
        }

        /// <summary>
        /// Asks the certificate's OCSP service for its status, checks the response signature
        /// against the stored roots, and maps the result to an OcspCertStatus with a user message
        /// and title. A certificate without an OCSP address fails with status Unknown, unless a
        /// test CMP host is configured. A transport failure keeps the code from CenterRequest and
        /// sets a message telling the user to retry later.
        /// </summary>
        public async Task<CryptoGetOcspResult> GetOCSPAsync(byte[] cert)
        {
            var ret = new CryptoGetOcspResult();
            try
            {
                var ci = GetCertInfo(cert);
                if(string.IsNullOrEmpty(ci.accessOCSP))
                {
                    if (_config.TestCmp != null)
                    {
                        // In test mode, the OCSP address is built from the test host's scheme and
                        // host name with the fixed port written in the code.
                        var uri = new Uri(_config.TestCmp.Host);
                        ci.accessOCSP = $"{uri.Scheme}://{uri.Host}:{2560}/";
                    }
                    else
                    {
                        ret.Info.Status = OcspCertStatus.Unknown;
                        ret.Code = CPReturnCodes.USC_BAD_CERT;
                        ret.Message = "Статус сертифікату не визначено. Виберіть інший сертифікат.";
                        ret.Title = "Статус сертифікату не визначено.";
                        return ret;
                    }
                }
                ret.CertInfo = ci;
                var req = CSPLibNET.CSP.CreateOCSPRequest(new byte[][] { cert });
                // The OCSP-specific timeout and content type are used; the request covers just
                // this one certificate.
                var res = await CenterRequest(ci.accessOCSP, req, _config.OCSPTimeout, "application/ocsp-request");
                if (res.IsSuccess)
                {
                    ret.OcspResponse = res.Response;
                    var ocspInfo = CSPLibNET.CSP.GetOCSPResponseInfo(ret.OcspResponse);

                    // An answer whose signature cannot be traced to a stored root is rejected as
                    // USC_CHK_ROOT_CERT before its status is read.
                    if (!CheckSignatureOCSPResponse(ci, ret.OcspResponse, ocspInfo))
                    {
                        CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                        ret.Title = "Статус сертифікату не визначено.";
                        using var scope = _logger.BeginScope(new Dictionary<string, object> { { "accessOCSP", ci.accessOCSP }, { "subjectKeyIdentifier", ci.subjectKeyIdentifier }, { "issuer", ci.issuer }, { "issuerID", ci.issuerID }, { "serialNumber", ci.serialNumber } });
                        _logger.LogError(ret.Message);
                        return ret;
                    }

                    ret.Info.Status = (OcspCertStatus)ocspInfo.status;
                    // A revocation date after 2 January 1970 turns an Ok status into Revoked. For
                    // example, status Ok with a revocation date of 1 March 2021 is reported as
                    // Revoked.
                    if (ocspInfo.revocationDateLocal > new DateTime(1970, 1, 2) && ret.Info.Status == OcspCertStatus.Ok)
                        ret.Info.Status = OcspCertStatus.Revoked;
                    // Dates in 1970 or earlier count as no revocation date and are returned as
                    // null.
                    ret.Info.RevokationDate = ocspInfo.revocationDateLocal?.Year <= 1970 ? null : ocspInfo.revocationDateLocal;
                    ret.Info.CrlReason = ocspInfo.crlReason;
                    if (ret.Info.Status == OcspCertStatus.Revoked)
                    {
                        ret.Message = "Сертифікат заблоковано/відкликано. Виберіть інший сертифікат.";
                        ret.Title = "Сертифікат заблоковано/відкликано.";
                    }
                    else if (ret.Info.Status == OcspCertStatus.Unknown)
                    {
                        ret.Message = "Статус сертифікату не визначено. Виберіть інший сертифікат.";
                        ret.Title = "Статус сертифікату не визначено.";
                    }
                }
                else
                {
                    ret.OcspResponse = null;
                    ret.Code = res.Code;
                    ret.Message = "Неможливо перевірити статус сертифіката:\nСервіс перевірки статусу сертифікатів тимчасово недоступний.\nСпробуйте підписати повторно через 15 хвилин.";
                    ret.Title = "Сервіс перевірки статусу сертифікатів тимчасово недоступний.";
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка перевірки статусу сертифікату");
                CryptoCspErrors.FillCryptoResult(ret, ex);
                ret.Message = "Статус сертифікату не визначено. Виберіть інший сертифікат.";
                ret.Title = "Статус сертифікату не визначено.";
            }

            return ret;
        }

        /// <summary>
        /// Extends the status check to the issuer when issuer is true and the certificate's own
        /// check gave Ok. The issuer and root come from storage by the authority key identifier.
        /// The issuer must also get Ok from OCSP, and then the issuer certificate, its OCSP
        /// response and the root certificate are added to the result. Any earlier failure, a non-Ok
        /// status or issuer set to false returns the first result unchanged.
        /// </summary>
        public async Task<CryptoGetOcspResult> GetOCSPAsync(byte[] cert, bool issuer)
        {
            var ret = await GetOCSPAsync(cert);
            if(!ret.IsSuccess || ret.Info.Status != OcspCertStatus.Ok || !issuer)
            {
                return ret;
            }

            if (!Storage.GetCertIssuer(ret.CertInfo.authorityKeyIdentifier, out var certIssuer, out var certRoot))
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
            }

            var ocspIssuerData = await GetOCSPAsync(certIssuer);
            if (!ocspIssuerData.IsSuccess || ocspIssuerData.Info.Status != OcspCertStatus.Ok)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_CERT, $"Перевірка статусу кореневого сертифікату:\n {ocspIssuerData.Message}");
            }

            ret.IssuerCert = certIssuer;
            ret.IssuerOcspResponse = ocspIssuerData.OcspResponse;

            ret.RootCert = certRoot;

            return ret;
        }


        /// <summary>
        /// Sends a timestamp request and accepts the answer only when it parses, its hash check
        /// passes, and its signature verifies against a stored timestamp certificate. That
        /// certificate is found by signer key identifier, or else by signer serial number, or else
        /// by trying every stored certificate with the TSP extended key usage. An answer that
        /// cannot be matched to a stored certificate gives USC_CHK_ROOT_CERT and is logged as an
        /// error.
        /// </summary>
        public async Task<CryptoGetSignTSResult> GetSignTSAsync(byte[] tsHash, string accessTimeStamping)
        {
            var ret = new CryptoGetSignTSResult();
            try
            {
                var res = await CenterRequest(accessTimeStamping, tsHash, _config.TimeStampTimeout, "application/timestamp-query");
                if (res.IsSuccess)
                {
                    ret.SignTSResponse = res.Response;
                    var tsInfo = CSPLibNET.CSP.GetTSResponseInfo(res.Response);
                    // A response that cannot be parsed, or whose hash check fails, is reported as
                    // USC_INTERNAL_ERR rather than as a certificate problem.
                    if (tsInfo == null || !CSPLibNET.CSP.CheckTSHash(res.Response, tsInfo.hash))
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_INTERNAL_ERR);
                    }

                    bool found = false;
                    if(!string.IsNullOrEmpty(tsInfo.signerKeyIdentifier))
                    {
                        found = Storage.FindBySubjKeyID(tsInfo.signerKeyIdentifier, tsInfo.signerIssuer?.serialNumber, out var root);
                        // When the response embeds a certificate, a stored candidate of a
                        // different byte length is rejected before the signature check is
                        // attempted.
                        if(found && tsInfo.includedCert != null && tsInfo.includedCert.Length != root.Length)
                        {
                            found = false;
                        }
                        if(found)
                        {
                            bool checkResult;
                            try
                            {
                                checkResult = CSPLibNET.CSP.CheckSignatureTSResponse(ret.SignTSResponse, root);
                            }
                            catch { checkResult = false; }
                            if (!checkResult)
                            {
                                found = false;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(tsInfo.signerSerialNumber))
                    {
                        // Fallback when the answer has no signer key identifier: the lookup uses
                        // the signer serial number together with the issuer's serial number.
                        found = Storage.FindBySN(tsInfo.signerSerialNumber, tsInfo.signerIssuer?.serialNumber, out var root);
                        if (found && tsInfo.includedCert != null && tsInfo.includedCert.Length != root.Length)
                        {
                            found = false;
                        }
                        if (found)
                        {
                            bool checkResult;
                            try
                            {
                                checkResult = CSPLibNET.CSP.CheckSignatureTSResponse(ret.SignTSResponse, root);
                            }
                            catch { checkResult = false; }
                            if (!checkResult)
                            {
                                found = false;
                            }
                        }
                    }
                    else
                    {
                        var nmr = 0;
                        // Last fallback: it walks the stored timestamp certificates for the
                        // signer's issuer and takes the first one that passes both the length
                        // filter and the signature check.
                        while (Storage.IterateByExtKeyUsage(ref nmr, TenExtKeyUsage.enEKuTSP, tsInfo.signerIssuer?.serialNumber, null, out var root))
                        {
                            if (tsInfo.includedCert != null && tsInfo.includedCert.Length != root.Length)
                            {
                                continue;
                            }
                            bool checkResult;
                            try
                            {
                                checkResult = CSPLibNET.CSP.CheckSignatureTSResponse(ret.SignTSResponse, root);
                            }
                            catch { checkResult = false; }
                            if (!checkResult)
                            {
                                continue;
                            }
                            found = true;
                            break;
                        }

                    }

                    if(!found)
                    {
                        CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                        _logger.LogError(ret.Message);
                        return ret;
                    }

                    ret.SignTSInfo = tsInfo;
                }
                else
                {
                    ret.Code = res.Code;
                    ret.Message = res.Message;
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка отримання позначки часу");
                CryptoCspErrors.FillCryptoResult(ret, ex);
                ret.Message = "Помилка отримання позначки часу";
            }

            return ret;
        }
        /// <summary>
        /// Parses a certificate and fills DRFO and EDRPOU from each other when one of them is
        /// empty, then runs both through ConvertLatinPassport. Every method in this class that
        /// needs certificate fields goes through here, so they all see the same normalised values.
        /// </summary>
        UACertificateInfo GetCertInfo(byte[] cert)
        {
            var ci = CSPLibNET.CSP.GetCertificateInfo(cert);
            if (string.IsNullOrEmpty(ci.subject.DRFO)) ci.subject.DRFO = ci.subject.EDRPOU;
            if (string.IsNullOrEmpty(ci.subject.EDRPOU)) ci.subject.EDRPOU = ci.subject.DRFO;
            ci.subject.DRFO = TextUtil.ConvertLatinPassport(ci.subject.DRFO);
            ci.subject.EDRPOU = TextUtil.ConvertLatinPassport(ci.subject.EDRPOU);
            return ci;
        }

        /// <summary>
        /// Parses a certificate and, with validate, also requires that its issuer is in root
        /// storage and really signed it; a failure of either gives USC_CHK_ROOT_CERT.
        /// </summary>
        public CryptoGetCertInfoResult GetCertificateInfo(byte[] cert, bool validate = false)
        {
            var ret = new CryptoGetCertInfoResult();
            try
            {
                ret.Info = GetCertInfo(cert);
                if(validate)
                {
                    if (!Storage.GetCertIssuer(ret.Info.authorityKeyIdentifier, out var certIssuer, out var certRoot) || !CSPLibNET.CSP.CheckSignatureCertificate(cert, certIssuer))
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_CHK_ROOT_CERT);
                    }
                }
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }
        /// <summary>
        /// Parses a certificate request through the library, and turns library errors into result
        /// codes.
        /// </summary>
        public CryptoGetCertRequestResult GetUARequestInfo(byte[] req)
        {
            var ret = new CryptoGetCertRequestResult();
            try
            {
                ret.RequestInfo = CSPLibNET.CSP.GetUARequestInfo(req);
            }
            catch (CryptoLibException ex)
            {
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Opens a key container and returns its keys as hex id and key byte pairs, attaching
        /// matching certificates where the container holds them. Files with the .jks extension are
        /// first converted to PFX. A PFX that rejects the password gives USC_BAD_PASSWORD. Input
        /// that is not a PFX is tried as another container type, then by its header bytes.
        /// </summary>
        public CryptoOpenKeyResult OpenSecretKey(byte[] keyData, string keyFileExt, string pwd)
        {
            var ret = new CryptoOpenKeyResult();
            var pwdBytes = TextUtil.GetBytes(pwd);
            var isPfx = false;
            // The extension is compared case-insensitively, so ".JKS" converts as well.
            if (string.Compare(keyFileExt, ".jks", true) == 0)
            {
                try
                {
                    keyData = CSP.ConvertPBKeyToPfx(keyData, pwdBytes);
                }
                catch (CryptoLibException ex)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, ex);
                }
            }

            // PfxVerify returning false means the data is a PFX but the password is wrong; a
            // library exception is taken to mean the data is not a PFX at all.
            try
            {
                if (!CSP.PfxVerify(keyData, pwdBytes))
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_PASSWORD);
                }
                isPfx = true;
            }
            catch (CryptoLibException)
            {
                isPfx = false;
            }

            if (isPfx)
            {
                int fileCount;
                try
                {
                    // Key entries are counted and read with selector 2, and certificate entries
                    // with selector 3. A PFX with no key entries gives USC_SK_CORRUPT.
                    fileCount = CSP.PfxGetFileCount(keyData, pwdBytes, 2);
                }
                catch (CryptoLibException ex)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, ex);
                }
                if (fileCount == 0)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
                }
                for (int i = 0; i < fileCount; ++i)
                {
                    byte[] keyBytes, idBytes;
                    try
                    {
                        keyBytes = CSP.PfxGetFile(keyData, pwdBytes, 2, i);
                    }
                    catch (CryptoLibException ex)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, ex);
                    }
                    if (keyBytes == null)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
                    }

                    try
                    {
                        idBytes = CSP.PfxGetId(keyData, pwdBytes, 2, i);
                    }
                    catch (CryptoLibException ex)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, ex);
                    }
                    // Every key entry must come with a non-empty id; the hex form of that id is
                    // later compared with certificate subject key identifiers.
                    if (idBytes == null || !idBytes.Any())
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
                    }
                    if (ret.Keys == null)
                    {
                        ret.Keys = new List<CryptoSecretKey>();
                    }
                    ret.Keys.Add(new CryptoSecretKey { Id = CSPLibNET.Codec.toHexString(idBytes), Key = keyBytes });
                }

                if (ret.Keys != null && ret.Keys.Any())
                {
                    // Each embedded certificate is attached to the first key whose id equals its
                    // subject key identifier; certificates without a matching key are ignored.
                    var fileCount2 = CSP.PfxGetFileCount(keyData, pwdBytes, 3);
                    for (int i = 0; i < fileCount2; ++i)
                    {
                        var cert = CSP.PfxGetFile(keyData, pwdBytes, 3, i);
                        if (cert != null)
                        {
                            var certInfo = GetCertInfo(cert);
                            if (certInfo != null)
                            {
                                var subjectKeyIdentifier = certInfo.getSubjectKeyIdentifier();
                                foreach (var item in ret.Keys)
                                {
                                    if (item.Id == subjectKeyIdentifier)
                                    {
                                        item.Cert = cert;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                byte[][] keys1;
                int code = 0;
                try
                {
                    // Returns a flat array of key and id pairs. A library error with code 0x3F8 is
                    // returned to the caller at once, and any other error falls through to the
                    // header check below.
                    keys1 = CSP.ConvertIITContainerToQL(keyData, pwdBytes);
                }
                catch (CryptoLibException ex)
                {
                    code = ex.getErrorCode();
                    if (code == 0x3F8)
                    {
                        _ = CryptoCspErrors.FillCryptoResult(ret, ex);
                        return ret;
                    }
                    else
                    {
                        keys1 = null;
                    }
                }
                if (code == 0 && keys1 != null && keys1.Any())
                {
                    // Even positions hold keys and the following odd positions their ids. For 4
                    // entries, keys come from positions 0 and 2 and ids from 1 and 3.
                    for (int i = 0; i < keys1.Length; i += 2)
                    {
                        ret.Keys.Add(new CryptoSecretKey { Id = CSPLibNET.Codec.toHexString(keys1[i + 1]), Key = keys1[i] });
                    }
                }
                else
                {
                    // The last attempt accepts data that starts with the two fixed header bytes
                    // checked here and parses it with OpenQlKey; anything else gives
                    // USC_SK_CORRUPT.
                    if (keyData != null && keyData.Length > 2 && keyData[0] == 0x51 && keyData[1] == 0x4C)
                        ret = OpenQlKey(keyData);
                    else
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
                }
            }
            return ret;

        }

        /// <summary>
        /// Turns a key container and password into a token through the library, and leaves token
        /// null on failure.
        /// </summary>
        public CryptoResult LoadKeystorage(byte[] container, byte[] password, out byte[] token)
        {
            var ret = new CryptoResult();
            try
            {
                token = CSP.LoadKeystorage(container, password);
            }
            catch (CryptoLibException ex)
            {
                token = null;
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Checks that a key, opened with the UTF-8 bytes of the password, belongs to the
        /// certificate. An empty key gives USC_SK_CORRUPT and an empty certificate gives
        /// USC_BAD_CERT. A pair that does not match is reported as USC_BAD_PASSWORD.
        /// </summary>
        public CryptoResult CheckCertKey(byte[] cert, byte[] key, string pwd)
        {
            var ret = new CryptoResult();
            if (key == null || !key.Any())
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
            }
            if (cert == null || !cert.Any())
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_CERT);
            }

            try
            {
                if (!CSPLibNET.CSP.CheckKeyPair(cert, key, Encoding.UTF8.GetBytes(pwd)))
                {
                    CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_BAD_PASSWORD);
                }
            }
            catch (CryptoLibException ex)
            {
                return CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Attaches cert to the first key whose Id equals the certificate's subject key identifier,
        /// and returns the same list. A library error while parsing leaves the list untouched.
        /// </summary>
        public List<CryptoSecretKey> MatchCert(List<CryptoSecretKey> keys, byte[] cert)
        {
            try
            {
                var ci = GetCertInfo(cert);
                if(ci != null)
                {
                    foreach (var item in keys)
                    {
                        if (item.Id == ci.subjectKeyIdentifier)
                        {
                            item.Cert = cert;
                            break;
                        }
                    }
                }
            }
            catch (CryptoLibException)
            {
            }
            return keys;
        }

        #region Secret keys
        /// <summary>
        /// Parses a container laid out as a 2-byte header, a 4-byte key length, the key, a 4-byte
        /// id length and the id. Each length must be non-negative and must fit in the bytes that
        /// remain, otherwise USC_SK_CORRUPT is returned.
        /// </summary>
        CryptoOpenKeyResult OpenQlKey(byte[] key)
        {
            var ret = new CryptoOpenKeyResult();

            int len, offs = 2/*Header*/;

            /* Private key */
            len = BitConverter.ToInt32(key, offs);
            offs += 4;
            if (len < 0 || len > key.Length - offs)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
            }
            byte[] privateKeyBytes = key.Skip(offs).Take(len).ToArray();
            offs += len;

            /* Id */
            len = BitConverter.ToInt32(key, offs);
            offs += 4;
            if (len < 0 || len > key.Length - offs)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_SK_CORRUPT);
            }
            // Takes len - 1 bytes, so the last byte of the id field is left out of the id. For an
            // id field of 33 bytes, 32 bytes are hex-encoded.
            byte[] idBytes = key.Skip(offs).Take(len-1).ToArray();

            ret.Keys.Add(new CryptoSecretKey
            {
                Key = privateKeyBytes, Id = CSPLibNET.Codec.toHexString(idBytes)
            });

            return ret;
        }
        #endregion

        /// <summary>
        /// Passes straight through to CryptoCspErrors for a readable description of a return code.
        /// </summary>
        public string GetCPReturnCodeDescCrypto(CPReturnCodes code, CPTokenReturnCodes cspCode = CPTokenReturnCodes.CKR_OK)
        {
            return CryptoCspErrors.GetReturnCodeDesc(code, cspCode);
        }

        /// <summary>
        /// Loads the server certificate and key, from inline Base64 or from files, on first use. It
        /// warns when the certificate is close to expiry, opens the key, and keeps the key whose id
        /// equals the certificate's subject key identifier. The key is turned into a keystorage
        /// token before it is cached, together with the certificate and its parsed info. Any
        /// failure is logged and gives null, and the next call tries again.
        /// </summary>
        private CryptoSecretKey GetServerKey()
        {
            if(_serverKey == null && _config.ServerKey != null)
            {
                try
                {
                    var cert = _config.ServerKey.Cert != null ? Convert.FromBase64String(_config.ServerKey.Cert) : System.IO.File.ReadAllBytes(_config.ServerKey.CertFile);
                    if (cert != null)
                    {
                        var certInfoResult = GetCertificateInfo(cert);
                        if (!certInfoResult.IsSuccess)
                        {
                            _logger.LogError(certInfoResult.Message);
                            return null;
                        }

                        // Days are counted from now to the certificate's end of validity. 3 days
                        // left logs an error, 20 days logs a warning, and 45 days logs nothing. A
                        // missing end date counts as 0 days and logs an error.
                        var daysLeft = (certInfoResult.Info.validBeforeLocal - DateTime.Now)?.Days ?? 0;
                        if (daysLeft < 5)
                        {
                            _logger.LogError("Серверний сертифікат '{Name}' дійсний до {validBefore}", certInfoResult.Info.subject.commonName, certInfoResult.Info.validBeforeLocal?.ToShortDateString());
                        }
                        else if (daysLeft < 30)
                        {
                            _logger.LogWarning("Серверний сертифікат '{Name}' закінчується {validBefore} (залишилось {daysLeft} днів)", certInfoResult.Info.subject.commonName, certInfoResult.Info.validBeforeLocal?.ToShortDateString(), daysLeft);
                        }

                        var key = _config.ServerKey.Key != null ? Convert.FromBase64String(_config.ServerKey.Key) : System.IO.File.ReadAllBytes(_config.ServerKey.KeyFile);
                        if (key != null)
                        {
                            // An empty extension skips the .jks conversion, so the configured key
                            // must already be a PFX or one of the other accepted containers.
                            var openResult = OpenSecretKey(key, string.Empty, _config.ServerKey.Password);
                            if (!openResult.IsSuccess)
                            {
                                _logger.LogError(openResult.Message);
                                return null;
                            }

                            var keySecret = openResult.Keys.FirstOrDefault(x => x.Id == certInfoResult.Info.subjectKeyIdentifier);
                            if (keySecret == null)
                            {
                                _logger.LogError(CryptoCspErrors.GetReturnCodeDesc(CPReturnCodes.USC_SK_NOT_MATCH));
                            }
                            else
                            {
                                // The cached key is the keystorage token, not the raw key, and
                                // Password is stored as null; the server operations below pass
                                // key.Password along to the library in that state.
                                var keyStorage = CSPLibNET.CSP.LoadKeystorage(keySecret.Key, TextUtil.GetBytes(_config.ServerKey.Password));
                                lock(_syncServerKey)
                                {
                                    _serverKey = new CryptoSecretKey() { Id = certInfoResult.Info.subjectKeyIdentifier, Cert = cert, Key = keyStorage, Password = null, Info = certInfoResult.Info };
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, "Помилка при завантаженні серверного ключа");
                }
            }
            return _serverKey;
        }

        /// <summary>
        /// Loads every configured previous server key in the same way as GetServerKey, but an entry
        /// that fails is logged and skipped instead of ending the load. The list is cached only
        /// when at least one entry loads, so an all-failed configuration is tried again on every
        /// call.
        /// </summary>
        private List<CryptoSecretKey> GetPreviousServerKeys()
        {
            if (_previousServerKeys == null && _config.PreviousServerKeys != null)
            {
                try
                {
                    List<CryptoSecretKey> result = null;
                    foreach(var item in _config.PreviousServerKeys)
                    {
                        var cert = item.Cert != null ? Convert.FromBase64String(item.Cert) : System.IO.File.ReadAllBytes(item.CertFile);
                        if (cert != null)
                        {
                            var certInfoResult = GetCertificateInfo(cert);
                            if (!certInfoResult.IsSuccess)
                            {
                                _logger.LogError(certInfoResult.Message);
                                continue;
                            }
                            var key = item.Key != null ? Convert.FromBase64String(item.Key) : System.IO.File.ReadAllBytes(item.KeyFile);
                            if (key != null)
                            {
                                var openResult = OpenSecretKey(key, string.Empty, item.Password);
                                if (!openResult.IsSuccess)
                                {
                                    _logger.LogError(openResult.Message);
                                    continue;
                                }

                                var keySecret = openResult.Keys.FirstOrDefault(x => x.Id == certInfoResult.Info.subjectKeyIdentifier);
                                if (keySecret == null)
                                {
                                    _logger.LogError(CryptoCspErrors.GetReturnCodeDesc(CPReturnCodes.USC_SK_NOT_MATCH));
                                    continue;
                                }
                                if (result == null)
                                {
                                    result = new List<CryptoSecretKey>();
                                }
                                var keyStorage = CSPLibNET.CSP.LoadKeystorage(keySecret.Key, TextUtil.GetBytes(item.Password));
                                result.Add(new CryptoSecretKey() { Id = certInfoResult.Info.subjectKeyIdentifier, Cert = cert, Key = keyStorage, Password = null, Info = certInfoResult.Info });
                            }
                        }
                    }

                    if (result != null)
                    {
                        lock (_syncPreviousServerKeys)
                        {
                            _previousServerKeys = result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка при завантаженні попередніх серверних ключів");
                }
            }
            return _previousServerKeys;
        }

        /// <summary>
        /// Returns the server certificate, or null when the server key cannot be loaded.
        /// </summary>
        public byte[] GetServerCert()
        {
            var key = GetServerKey();
            if(key != null)
            {
                return key.Cert;
            }
            return null;
        }

        /// <summary>
        /// Returns the parsed server certificate info, or null when the server key cannot be
        /// loaded.
        /// </summary>
        public UACertificateInfo GetServerCertInfo()
        {
            var key = GetServerKey();
            if (key != null)
            {
                return key.Info;
            }
            return null;

        }

        /// <summary>
        /// Decrypts with the server key. When cryptInfoList is given and does not name the current
        /// server certificate, the first previous server key that matches one of its entries is
        /// used instead. USC_NO_FILE_SK covers both a missing server key and the case where no key
        /// matches.
        /// </summary>
        public CryptoDecryptResult ServerDecrypt(byte[] data, byte[] certOriginator = null, IEnumerable<UACertificateInfo> cryptInfoList = null)
        {
            var ret = new CryptoDecryptResult();
            try
            {
                var key = GetServerKey();
                if(key == null)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
                }

                // IsCryptCert is called with the server key's info first, so the key identifier
                // test, and the issuer and serial test, run on the server certificate's fields.
                if (cryptInfoList != null && !cryptInfoList.Any(x => IsCryptCert(key.Info, x)))
                {
                    var keysPrevious = GetPreviousServerKeys();
                    key = keysPrevious?.FirstOrDefault(x => cryptInfoList.Any(y => IsCryptCert(x.Info, y)));
                    if (key == null)
                    {
                        return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
                    }
                }

                if (certOriginator != null)
                {
                    ret.CryptCert = certOriginator;
                }
                else
                {
                    ret.CryptCert = CSPLibNET.CSP.GetOriginatorCertificate(data, 0);
                }
                ret.Data = CSPLibNET.CSP.DecryptData(data, key.Key, TextUtil.GetBytes(key.Password), ret.CryptCert, key.Cert, null);
            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка розшифрування серверним сертифікатом");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Decrypts data that the server encrypted for itself, with the server certificate acting
        /// as both originator and recipient, as ServerSelfEncrypt produces.
        /// </summary>
        public CryptoDecryptResult ServerSelfDecrypt(byte[] data)
        {
            var ret = new CryptoDecryptResult();
            try
            {
                var key = GetServerKey();
                if (key == null)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
                }
                ret.Data = CSPLibNET.CSP.DecryptData(data, key.Key, TextUtil.GetBytes(key.Password), key.Cert, key.Cert, null);
            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка розшифрування серверним сертифікатом");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Encrypts from the server certificate to the given recipients, with the same
        /// include-originator mapping to 2 or 0 as CadesEncrypt.
        /// </summary>
        public CryptoEncryptResult ServerEncrypt(byte[] data, byte[][] recipients, bool includeOriginatorCertificate = false)
        {
            var ret = new CryptoEncryptResult();
            try
            {
                var key = GetServerKey();
                if (key == null)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
                }
                ret.Data = CSPLibNET.CSP.EncryptDataForRecipientsSp(data, key.Key, TextUtil.GetBytes(key.Password), key.Cert, recipients, null, -1, includeOriginatorCertificate ? 2 : 0);
            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка шифрування серверним сертифікатом");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }



        /// <summary>
        /// Wraps a single recipient certificate in an array and forwards to the list overload.
        /// </summary>
        public CryptoEncryptResult ServerEncrypt(byte[] data, byte[] recipient, bool includeOriginatorCertificate = false)
        {
            return ServerEncrypt(data, new byte[][] { recipient }, includeOriginatorCertificate);
        }

        /// <summary>
        /// Encrypts data with the server certificate as both sender and only recipient, so that
        /// only ServerSelfDecrypt with the same key can read it.
        /// </summary>
        public CryptoEncryptResult ServerSelfEncrypt(byte[] data)
        {
            var ret = new CryptoEncryptResult();
            try
            {
                var key = GetServerKey();
                if (key == null)
                {
                    return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
                }
                ret.Data = CSPLibNET.CSP.EncryptDataForRecipientsSp(data, key.Key, TextUtil.GetBytes(key.Password), key.Cert, new byte[][] { key.Cert }, null, -1, 0);
            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка шифрування серверним сертифікатом");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

        /// <summary>
        /// Signs with the server key. With isCades, existing CAdES signed data gets a co-signature
        /// and any other data gets a new envelope, returned without a Dfs prefix. Otherwise a new
        /// single-signer envelope is always made, even over signed data, and wrapped with the
        /// cUNI_SIGN marker. No timestamp or OCSP data is added on either path.
        /// </summary>
        public CryptoSignResult ServerSign(byte[] data, bool isCades)
        {
            var ret = new CryptoSignResult();
            // GetServerKey catches its own exceptions, so calling it outside the try block cannot
            // throw a loading error here.
            var key = GetServerKey();
            if (key == null)
            {
                return CryptoCspErrors.FillCryptoResult(ret, CPReturnCodes.USC_NO_FILE_SK);
            }

            try
            {
                ret.Info = key.Info;

                var cadesInfo = new UACADESInfo();
                if (isCades)
                {
                    var type = GetEnvelopeType(data);
                    CADES cades;
                    if (type == (int)CPEnvelopType.ceSignedData)
                    {
                        cades = new CADES(data);
                        cades.addSignature(key.Cert, key.Key, TextUtil.GetBytes(key.Password), cadesInfo);
                    }
                    else
                    {
                        cades = new CADES(data, key.Cert, key.Key, TextUtil.GetBytes(key.Password), cadesInfo, true);
                    }
                    ret.Data = cades.getBytes();
                }
                else
                {
                    var cades = new CADES(data, key.Cert, key.Key, TextUtil.GetBytes(key.Password), cadesInfo, true);
                    var res = cades.getBytes();
                    BufferAddType(USCBuffTypes.cUNI_SIGN, ref res);
                    ret.Data = res;
                }

            }
            catch (CryptoLibException ex)
            {
                _logger.LogError(ex, "Помилка підпису серверним сертифікатом");
                CryptoCspErrors.FillCryptoResult(ret, ex);
            }

            return ret;
        }

    }
}
