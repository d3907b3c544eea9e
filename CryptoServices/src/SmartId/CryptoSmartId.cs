/*
 * Client for a remote signing service that also lists an organisation's cloud certificates.
 * DownloadCerts posts an organisation code to a separate URL and parses the pipe-delimited rows it
 * gets back. GenerateKeys, DoOperationsRemote and DoSetSignaturesRemote each submit a JSON request
 * through SendRemoteRequest and then poll for the result with the returned RequestId, GenerateKeys
 * through its own loop and the other two through GetRemoteProcessingResult. When SmartIdEncrypt is
 * set, the submission is wrapped in an envelope encrypted between a self-signed session key and
 * the service's encryption certificate, and both are cached on the instance. Every HTTP exchange
 * goes through PostCmd as gzip-compressed JSON, and most failures come back as CryptographyError
 * results rather than as exceptions.
 */
namespace CryptoServices.SmartId
{
    using CSPLibNET;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// CryptoServices.SmartId робота з SmartId
    /// Example
    /// CryptoSmartId.DoOperationsRemote(SubjectKeyIdentifier, CryptoInfo.Key.Pwd, TransportEncoding.GetBytesASN1(SignedInfo));
    /// </summary>
    public class CryptoSmartId : ICryptoSmartId
    {
        private readonly ILogger<CryptoSmartId> _logger;
        private readonly CryptoConfig _config;
        private readonly IHttpClientFactory _clientFactory;
        private readonly string _version;
        /// <summary>
        /// Local self-signed certificate and container. GetSessionKey creates it once and it is
        /// then reused for every encrypted request this instance makes.
        /// </summary>
        private SessionKey _sessionKey;
        /// <summary>
        /// The service's encryption certificate and its cache expiry. SendRemoteRequest sets it to
        /// null on DataValidationError so that the next call fetches it again.
        /// </summary>
        private SessionKey _sessionKeyRemote;
        private readonly object _syncSessionKey = new object();
        private readonly object _syncSessionKeyRemote = new object();
        /// <summary>
        /// These options are shared by every serialize and deserialize call. A null naming policy
        /// keeps C# property names such as "Password" unchanged in the JSON, and MaskPassword's
        /// pattern matches that exact key.
        /// </summary>
        private readonly JsonSerializerOptions _serializerOptions;

        /// <summary>
        /// Конфігурація <see cref="CryptoConfig"/>
        /// </summary>
        /// <param name="logger">логує <see cref="ILogger{CryptoSmartId}"/> </param>
        /// <param name="config">конфігурація <see cref="IOptions{CryptoConfig}"/> </param>
        public CryptoSmartId(ILogger<CryptoSmartId> logger, IOptions<CryptoConfig> config, IHttpClientFactory clientFactory)
        {
            _logger = logger;
            _config = config.Value;
            _clientFactory = clientFactory;
            // The assembly version goes into the User-Agent product token of every outgoing
            // request.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = null
            };
        }

        /// <summary>
        /// Завантаження списоку сертифікатів CloudKey по ЗКПО організації
        /// </summary>
        /// <param name="edrpou">ЗКПО організації</param>
        /// <returns>Об'єкт <see cref="IEnumerable{SmartIdCert}"/>  в разі успіху і <see cref="Enumerable.Empty{TResult}"/> якщо сертифікати недоступні </returns>
        public async Task<IEnumerable<SmartIdCert>> DownloadCerts(string edrpou)
        {
            try
            {
                // Each call takes a fresh client from the factory and sets its own timeout and
                // User-Agent, so settings from one call are not shared with other calls.
                HttpClient client = _clientFactory.CreateClient("ICryptoSmartId");
                client.Timeout = TimeSpan.FromSeconds(_config.SmartIdCmpTimeout);
                client.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("CryptoServices", _version));
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _config.SmartIdCmpUrl)
                {
                    Content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("edrpou", edrpou) })
                };
                HttpResponseMessage response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Rows are separated by the two-character sequence "\n\r" and columns by
                        // '|'. The column order is: 0 file id, 1 file hash, 2 owner name, 3 issue
                        // date, 4 expiry date, 5 base64 certificate. Extra columns are ignored,
                        // and missing columns leave their fields unset.
                        string[] rows = json.Split(new string[] { "\n\r" }, StringSplitOptions.None);
                        if (rows is not null && rows.Length > 0)
                        {
                            var certs = new List<SmartIdCert>();
                            for (int j = 0; j < rows.Length; j++)
                            {
                                string[] cols = rows[j].Split('|');
                                if (cols is not null && cols.Length > 0)
                                {
                                    var c = new SmartIdCert();
                                    var data = new SmartIdCertData();
                                    for (int i = 0; i < cols.Length; i++)
                                    {
                                        switch (i)
                                        {
                                            case 0:
                                                data.FileId = cols[i];
                                                break;
                                            case 1:
                                                data.FileHash = cols[i];
                                                break;
                                            case 2:
                                                c.OwnerName = cols[i];
                                                break;
                                            case 3:
                                                // Dates must be in exactly dd.MM.yy form, and a
                                                // base64 column must decode. If either fails, the
                                                // exception goes to the outer catch and the whole
                                                // list is dropped in favour of an empty sequence.
                                                c.IssuedDate = DateTime.ParseExact(cols[i], "dd.MM.yy", CultureInfo.InvariantCulture);
                                                break;
                                            case 4:
                                                c.ExpirationDate = DateTime.ParseExact(cols[i], "dd.MM.yy", CultureInfo.InvariantCulture);
                                                break;
                                            case 5:
                                                data.Cert = Convert.FromBase64String(cols[i]);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    // Rows without an owner name are skipped. For example, a
                                    // trailing empty row splits into one empty column, sets only
                                    // FileId, and is discarded.
                                    if (!string.IsNullOrEmpty(c.OwnerName))
                                    {
                                        // A row is compared only with the last entry added. Rows
                                        // that match an owner (by IsEquals) add their data to that
                                        // entry's Certs, but matching rows with another owner
                                        // between them become separate entries.
                                        if (j > 0 && certs[certs.Count-1].IsEquals(c))
                                        {
                                            certs[certs.Count-1].Certs.Add(data);
                                        }
                                        else
                                        {
                                            c.Certs.Add(data);
                                            certs.Add(c);
                                        }
                                    }
                                }
                            }
                            // A non-empty response with no usable rows still returns an empty list
                            // here. An empty body falls through to Enumerable.Empty below.
                            return certs;
                        }
                    }
                }
                else
                {
                    // A non-success status is only logged at Debug level and gives the same empty
                    // result as "no certificates", so callers cannot tell the two apart.
                    _logger.LogDebug("Помилка {StatusCode} при завантаженні списоку CloudKey сертифікатів організації {Edrpou}, {Url}",
                        response.StatusCode, edrpou, _config.SmartIdCmpUrl);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при завантаженні списоку CloudKey сертифікатів організації {Edrpou}, {Url}",
                    edrpou, _config.SmartIdCmpUrl);
            }
            return Enumerable.Empty<SmartIdCert>();
        }

        /// <summary>
        /// Отримання публічного ключа шифру для захисту трафіку
        /// </summary>
        public async Task<byte[]> GetEncryptCertRemote()
        {
            // The cache check is made without the lock, so concurrent callers that find it missing
            // or expired may each fetch the certificate. The last one to write wins.
            if (_sessionKeyRemote is null || _sessionKeyRemote.ValidBefore < DateTime.Now)
            {
                try
                {
                    var req = new RequestGetEncryptCert();
                    // PostCmd returns null on transport errors, non-success statuses and logged
                    // exceptions. A null gets exactly one retry, while a non-null response with an
                    // error code does not.
                    ResponseGetEncryptCert ret = await PostCmd<ResponseGetEncryptCert>(req);
                    if (ret is null)
                    {
                        ret = await PostCmd<ResponseGetEncryptCert>(req);
                    }
                    if (ret is not null && ret.ErrorCode == ErrorCode.Ok)
                    {
                        lock (_syncSessionKeyRemote)
                        {
                            UACertificateInfo ci = CSP.GetCertificateInfo(ret.Data);
                            // The cache lifetime is the earlier of 12 hours from now and the
                            // certificate's own local expiry. For example, a certificate that
                            // expires in 3 hours is cached for 3 hours.
                            DateTime dt = DateTime.Now.AddHours(12);
                            if (ci.validBeforeLocal is not null && dt > ci.validBeforeLocal){
                                dt = (DateTime)ci.validBeforeLocal;
                            }
                            _sessionKeyRemote = new SessionKey
                            {
                                Cert =  ret.Data,
                                ValidBefore =  dt
                            };
                        }
                        return ret.Data;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "SmartId помилка виклику {url}", _config.SmartIdUrl);
                }
                // Null tells SendRemoteRequest that no encryption certificate is available, and it
                // then returns CryptographyError without sending anything.
                return null;
            }
            return _sessionKeyRemote.Cert;
        }

        /// <summary>
        /// Отримання випадкового тимчасового сертифікату і приватного ключа для захищень з'єднання з SmartId
        /// </summary>
        public SessionKey GetSessionKey()
        {
            // Double-checked locking: the outer check avoids taking the lock once the key exists,
            // and the inner check stops two threads that both saw null from creating two keys.
            if (_sessionKey is null)
            {
                lock (_syncSessionKey)
                {
                    if (_sessionKey is null)
                    {
                        // The container is created with a null password, and that same null is
                        // stored in the SessionKey so later encrypt and decrypt calls pass the
                        // matching password.
                        byte[] password = null;
                        ContRequestBlock crb = CSP.CreateSelfSignedCertificate(null, 0, password);
                        _sessionKey = new SessionKey
                        {
                            Cert = crb.getRequest(),
                            Key = crb.getContainer(),
                            Password = password
                        };
                    }
                }
            }
            return _sessionKey;
        }

        /// <summary>
        /// Створення заявки на отримання в хмарі SmartId ключів . Кожен крок і помилка детально зафіксовано в логах.
        /// </summary>
        /// <param name="request">Запит <see cref="CryptoGenerateKeysRequest"/> </param>
        /// <returns><see cref="CryptoGenerateKeysResult"/></returns>
        public async Task<CryptoGenerateKeysResult> GenerateKeys(CryptoGenerateKeysRequest request)
        {
            try
            {
                // This submits the key-generation request. If submission fails, its code and
                // message go back directly and no polling takes place.
                ResponseDoOperations sendResult = await SendRemoteRequest(new RequestGenerateKeys(request));
                if (sendResult.ErrorCode != ErrorCode.Ok)
                {
                    return new CryptoGenerateKeysResult(sendResult.ErrorCode, sendResult.ErrorMessage);
                }
                // The loop is seeded with RequestProcessing so it runs at least once, and every
                // poll waits SmartIdSleep milliseconds first. There is no SmartIdMaxRetry cap
                // here: the loop ends only on another code, a null response or an exception.
                ResponseGenerateKeysResult ret = new ResponseGenerateKeysResult(ErrorCode.RequestProcessing);
                while (ret.ErrorCode == ErrorCode.RequestProcessing || ret.ErrorCode == ErrorCode.WaitingForUserConfirmation)
                {
                    await Task.Delay(_config.SmartIdSleep);
                    var req = new RequestGenerateKeysResult
                    {
                        RequestId = sendResult.RequestId
                    };
                    // Polls are posted through PostCmd directly, so they travel unencrypted even
                    // when SmartIdEncrypt is set.
                    ret = await PostCmd<ResponseGenerateKeysResult>(req);
                    if (ret is null)
                    {
                        ret = new ResponseGenerateKeysResult(ErrorCode.CryptographyError);
                        break;
                    }
                    if (_config.SmartIdTrace)
                    {
                        _logger.LogDebug("SmartId запит \n {RequestJson} \n відповідь \n {ResponseJson}",
                            JsonSerializer.Serialize(req, _serializerOptions),
                            JsonSerializer.Serialize(ret, _serializerOptions));
                    }
                    // This relies on ErrorCode's numeric order: any value greater than
                    // WaitingForUserConfirmation ends polling as a failure. Ok ends the loop
                    // through the while condition instead.
                    if (ret.ErrorCode > ErrorCode.WaitingForUserConfirmation)
                    {
                        _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}", ret.ErrorCode, ret.ErrorMessage);
                        break;
                    }
                }
                if (ret.ErrorCode != ErrorCode.Ok)
                {
                    return new CryptoGenerateKeysResult(ret.ErrorCode, ret.ErrorMessage);
                }
                // The response's GetResult builds the public result with the key name, P10
                // requests and key identifiers.
                return ret.GetResult();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "SmartId помилка створення заявки і секретних ключів");
            }
            // Any exception ends up here. CryptographyError has no case in CPReturnCode, so the
            // result's Code becomes USC_INTERNAL_ERR and its Message becomes "Помилка
            // криптографічних функцій".
            return new CryptoGenerateKeysResult(ErrorCode.CryptographyError);
        }

        /// <summary>
        /// Підпис або розшифрування в хмарі SmartId . Кожен крок і помилка детально зафіксовано в логах.
        /// </summary>
        /// <param name="keyId">Унікальний ідентифікатор секретного ключа</param>
        /// <param name="pwd">Пароль захисту секретного ключа. null якщо паролю немає</param>
        /// <param name="request">Дані для обробки</param>
        public async Task<CryptoRemoteResult> DoOperationsRemote(string keyId, string pwd, byte[] request)
        {
            try
            {
                // Exactly one data item is sent, under index 0 of keyId. The response is then
                // looked up under the same key id and index.
                int idx = 0;
                var requestDoOperations = new RequestDoOperations
                {
                    RemoteRequests = new Dictionary<string, OperRemoteRequest>
                    {
                        { keyId, new OperRemoteRequest
                            {
                                Password = pwd,
                                RemoteRequestData = new Dictionary<int, OperRemoteRequestData>
                                {
                                    { idx, new OperRemoteRequestData{Data = request} }
                                }
                            }
                        }
                    }
                };
                ResponseDoOperations sendResult = await SendRemoteRequest(requestDoOperations);
                if (sendResult.ErrorCode != ErrorCode.Ok)
                {
                    return new CryptoRemoteResult(sendResult.ErrorCode, sendResult.ErrorMessage);
                }
                // The poll request carries the RequestId from the submission and lists the key ids
                // whose results should be returned.
                var request1 = new RequestDoOperationsResult();
                request1.RequestId = sendResult.RequestId;
                request1.SubjectKeyIds = new[] { keyId };

                ResponseDoOperationsResult ret = await GetRemoteProcessingResult(request1, _config.SmartIdSleep);
                if (ret.ErrorCode != ErrorCode.Ok)
                {
                    return new CryptoRemoteResult(ret.ErrorCode, ret.ErrorMessage);
                }
                // If the response lacks keyId or index 0, neither branch returns, and the method
                // falls through to the CryptographyError result at the end.
                if (ret.RemoteRequest.ContainsKey(keyId))
                {
                    if (ret.RemoteRequest[keyId].ErrorCode != ErrorCode.Ok)
                    {
                        _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}", 
                            ret.RemoteRequest[keyId].ErrorCode, ret.RemoteRequest[keyId].ErrorMessage);
                        return new CryptoRemoteResult(ret.RemoteRequest[keyId].ErrorCode, 
                            ret.RemoteRequest[keyId].ErrorMessage);
                    }
                    if (ret.RemoteRequest[keyId].RemoteRequestData.ContainsKey(idx))
                    {
                        // A nonzero CryptResult is a crypto library return code. It is cast to
                        // CPReturnCodes and returned with the service's message in place of data.
                        if (ret.RemoteRequest[keyId].RemoteRequestData[idx].CryptResult != 0)
                        {
                            _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}",
                                (CPReturnCodes)ret.RemoteRequest[keyId].RemoteRequestData[idx].CryptResult,
                                ret.RemoteRequest[keyId].RemoteRequestData[idx].CryptMessage);
                            return new CryptoRemoteResult((CPReturnCodes)ret.RemoteRequest[keyId].RemoteRequestData[idx].CryptResult,
                                ret.RemoteRequest[keyId].RemoteRequestData[idx].CryptMessage);
                        }
                        // On success the result carries only the raw bytes the service produced
                        // for the item, such as a signature or decrypted data.
                        return new CryptoRemoteResult 
                        {
                            Data = ret.RemoteRequest[keyId].RemoteRequestData[idx].RemoteRequestResponse 
                        };
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "SmartId помилка виклику {url}", _config.SmartIdUrl);
            }
            return new CryptoRemoteResult(ErrorCode.CryptographyError);
        }

        /// <summary>
        /// Підпис хешів в хмарі SmartId з додаванням таймстампів і ocsp відповідей. Кожен крок і помилка детально зафіксовано в логах.
        /// </summary>
        /// <param name="keyId">Унікальний ідентифікатор секретного ключа</param>
        /// <param name="pwd">Пароль захисту секретного ключа. null якщо паролю немає</param>
        /// <param name="hashes">Хеші даних для підпису</param>
        ///<param name="setContentTimestamp">Встановити таймстемп на дату підпису</param>
        ///<param name="setSignatureTimestamp">Встановити таймстемп на підпис</param>
        ///<param name="setSignatureOcsp">Встановити ocsp відповіді на підпис</param>
        ///<param name="setIssuerCertificate">Встановити ланцюжок сертифікаціх центрів найвного сертифіката</param>
        ///<param name="setIssuerCertificateOcsp">Встановити ocsp відповіді на ланцюжок  сертифікаціх центрів найвного сертифіката</param>
        ///<param name="setCzoCertificate">Встановити ланцюжок сертифікаціх центрів сертифікату сесійного ключа</param>
        public async Task<CryptoRemoteSignaturesResult> DoSetSignaturesRemote(string keyId, string pwd, List<byte[]> hashes,
            bool setContentTimestamp = false, bool setSignatureTimestamp = false, bool setSignatureOcsp = false,
            bool setIssuerCertificate = false, bool setIssuerCertificateOcsp = false, bool setCzoCertificate = false)

        {
            try
            {
                // Each hash is keyed by its position and gets the same set of flags. With an empty
                // list, the request is still sent, but the empty signature list afterwards makes
                // the method return CryptographyError.
                var signaturesData = new Dictionary<int, OperSetSignatureData>();
                for (int idx = 0; idx < hashes.Count; idx++)
                {
                    signaturesData.Add(idx, new OperSetSignatureData
                    {
                        Hash = hashes[idx],
                        SetContentTimestamp = setContentTimestamp,
                        SetSignatureTimestamp = setSignatureTimestamp,
                        SetSignatureOcsp = setSignatureOcsp,
                        SetIssuerCertificate = setIssuerCertificate,
                        SetIssuerCertificateOcsp = setIssuerCertificateOcsp,
                        SetCzoCertificate = setCzoCertificate
                    });
                }
                var requestDoOperations = new RequestDoOperations
                {
                    SetSignatures = new Dictionary<string, OperSetSignature>
                    {
                        { keyId, new OperSetSignature
                            {
                                Password = pwd,
                                SetSignaturesData = signaturesData
                            }
                        }
                    }
                };
                ResponseDoOperations sendResult = await SendRemoteRequest(requestDoOperations);
                if (sendResult.ErrorCode != ErrorCode.Ok) {
                    return new CryptoRemoteSignaturesResult(sendResult.ErrorCode, sendResult.ErrorMessage);
                }
                var request1 = new RequestDoOperationsResult();
                request1.RequestId = sendResult.RequestId;
                request1.SubjectKeyIds = new[] { keyId };

                // Asking for issuer OCSP switches to the longer SmartIdSetIssuerSleep interval.
                // The retry cap stays the same, so with an interval of 200 ms and 10 retries the
                // polling waits about 2 seconds before giving up.
                ResponseDoOperationsResult ret = await GetRemoteProcessingResult(request1, 
                    setIssuerCertificateOcsp ? _config.SmartIdSetIssuerSleep : _config.SmartIdSleep);
                if (ret.ErrorCode != ErrorCode.Ok) {
                    return new CryptoRemoteSignaturesResult(ret.ErrorCode, ret.ErrorMessage);
                }
                if (ret.SetSignatures.ContainsKey(keyId))
                {
                    if (ret.SetSignatures[keyId].ErrorCode != ErrorCode.Ok)
                    {
                        _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}",
                            ret.SetSignatures[keyId].ErrorCode, ret.SetSignatures[keyId].ErrorMessage);
                        return new CryptoRemoteSignaturesResult(ret.SetSignatures[keyId].ErrorCode,
                            ret.SetSignatures[keyId].ErrorMessage);
                    }
                    var signatures = new List<byte[]>();
                    // An index missing from SignData ends the call as CryptographyError, so the
                    // returned list always lines up position for position with the input.
                    for (int idx = 0; idx < hashes.Count; idx++)
                    {
                        // The first item with a nonzero CryptResult aborts the whole batch, and
                        // any signatures already collected are discarded.
                        if (ret.SetSignatures[keyId].SignData.ContainsKey(idx))
                        {
                            if (ret.SetSignatures[keyId].SignData[idx].CryptResult != 0)
                            {
                                _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}",
                                    (CPReturnCodes)ret.SetSignatures[keyId].SignData[idx].CryptResult,
                                    ret.SetSignatures[keyId].SignData[idx].CryptMessage);
                                return new CryptoRemoteSignaturesResult((CPReturnCodes)ret.SetSignatures[keyId].SignData[idx].CryptResult,
                                    ret.SetSignatures[keyId].SignData[idx].CryptMessage);
                            }
                            signatures.Add(ret.SetSignatures[keyId].SignData[idx].Signature);
                        }
                        else
                        {
                            return new CryptoRemoteSignaturesResult(ErrorCode.CryptographyError);
                        }
                    }
                    // The count can be zero only when hashes was empty, since every other path
                    // fills one signature per hash or returns early.
                    if (signatures.Count > 0) {
                        return new CryptoRemoteSignaturesResult{ Signatures = signatures  };
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "SmartId помилка виклику {Url}", _config.SmartIdUrl);
            }
            return new CryptoRemoteSignaturesResult(ErrorCode.CryptographyError);
        }

        /// <summary>
        /// Відправка запиту і отримання відповіді 
        /// </summary>
        private async Task<ResponseDoOperations> SendRemoteRequest(object request)
        {
            // The request is serialized once. That JSON is both the payload to encrypt or send
            // and, after masking, the text written to the trace log.
            string json = JsonSerializer.Serialize(request, _serializerOptions);
            if (_config.SmartIdEncrypt)
            {
                try
                {
                    // Both keys come from their caches. Only the service certificate can be
                    // missing, in which case nothing is sent and the method ends with
                    // CryptographyError.
                    var session = GetSessionKey();
                    byte[] encryptCert = await GetEncryptCertRemote();
                    if (encryptCert is not null)
                    {
                        var data = Encoding.UTF8.GetBytes(json);
                        // The JSON is encrypted from the local session key to the service's
                        // certificate. The envelope also sends the session certificate so the
                        // service can encrypt its reply back to it.
                        var encrypted = CSP.EncryptDataSp(data, session.Key, session.Password, 
                            session.Cert, encryptCert, null, 1, 0);
                        if (encrypted is not null)
                        {
                            ResponseDoOperations resp = await PostCmd<ResponseDoOperations>(new Request
                            {
                                Cert = session.Cert,
                                Encrypted = encrypted
                            });
                            if (resp is not null)
                            {
                                if (resp.ErrorCode != ErrorCode.Ok)
                                {
                                    // DataValidationError clears the cached service certificate so
                                    // that the next request fetches a fresh one. This request
                                    // still fails.
                                    if (resp.ErrorCode == ErrorCode.DataValidationError)
                                    {
                                        lock (_syncSessionKeyRemote)
                                        {
                                            _sessionKeyRemote = null;
                                        }
                                    }
                                    _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}", resp.ErrorCode, resp.ErrorMessage);
                                    // Only the error code is passed on. The service's message
                                    // reaches the log above but not the caller.
                                    return new ResponseDoOperations(resp.ErrorCode);
                                }
                                if (resp.Encrypted is not null) {
                                    // Decryption reverses the roles: the service certificate is
                                    // the sender and the session certificate is the recipient. A
                                    // null result falls through to CryptographyError.
                                    data = CSP.DecryptData(resp.Encrypted, session.Key, session.Password, encryptCert, session.Cert, null);
                                    if (data is not null)
                                    {
                                        string responseJson = Encoding.UTF8.GetString(data);
                                        if (_config.SmartIdTrace)
                                        {
                                            // MaskPassword replaces each "Password" string value,
                                            // including values with escaped quotes, with null
                                            // before the JSON is logged. The decrypted response is
                                            // logged unchanged.
                                            _logger.LogDebug("SmartId запит \n {RequestJson} \n відповідь \n {ResponseJson}", MaskPassword(json), responseJson);
                                        }
                                        return JsonSerializer.Deserialize<ResponseDoOperations>(responseJson, _serializerOptions);
                                    }
                                } 
                                else
                                {
                                    // A successful response with no Encrypted field is taken to be
                                    // the plain result itself and returned as it is.
                                    if (_config.SmartIdTrace)
                                    {
                                        _logger.LogDebug("SmartId запит \n {RequestJson} \n відповідь \n {ResponseJson}", MaskPassword(json), JsonSerializer.Serialize(resp, _serializerOptions));
                                    }
                                    return resp;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "SmartId помилка при виконанні шифрованого запиту");
                }
            }
            else
            {
                // In plain mode the request object is posted directly. A non-Ok code is logged but
                // still returned to the caller along with the service's message.
                ResponseDoOperations ret = await PostCmd<ResponseDoOperations>(request);
                if (ret is not null)
                {
                    if (_config.SmartIdTrace)
                    {
                        _logger.LogDebug("SmartId запит \n {RequestJson} \n відповідь \n {ResponseJson}",
                            MaskPassword(json), JsonSerializer.Serialize(ret, _serializerOptions));
                    }
                    if (ret.ErrorCode != ErrorCode.Ok)
                    {
                        _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}", ret.ErrorCode, ret.ErrorMessage);
                    }
                    return ret;
                }
            }
            return new ResponseDoOperations(ErrorCode.CryptographyError);
        }

        /// <summary>
        /// Копія JSON запиту для журналу без значень паролів
        /// </summary>
        private static string MaskPassword(string json) =>
            System.Text.RegularExpressions.Regex.Replace(json, "\"Password\":\"(?:[^\"\\\\]|\\\\.)*\"", "\"Password\":null");

        /// <summary>
        /// Вичитування результату виконання запиту
        /// </summary>
        private async Task<ResponseDoOperationsResult> GetRemoteProcessingResult(object request, int delay)
        {
            // The result is seeded with RequestProcessing so the loop runs at least once. With
            // SmartIdMaxRetry set to 0 the cap check fires at once and no poll is sent.
            var ret = new ResponseDoOperationsResult(ErrorCode.RequestProcessing);
            try
            {
                int retry = 0;
                while (ret.ErrorCode == ErrorCode.RequestProcessing)
                {
                    // The cap is checked before each wait, so at most SmartIdMaxRetry polls are
                    // sent. For example, with 10 the loop polls 10 times and then returns
                    // CryptographyError.
                    if (retry == _config.SmartIdMaxRetry)
                    {
                        ret = new ResponseDoOperationsResult(ErrorCode.CryptographyError);
                        _logger.LogWarning("SmartId досягнута максимально дозволена кількість повторних запитів результату {MaxRetry}", _config.SmartIdMaxRetry);
                        break;
                    }
                    await Task.Delay(delay);
                    ret = await PostCmd<ResponseDoOperationsResult>(request);
                    if (ret is null)
                    {
                        ret = new ResponseDoOperationsResult(ErrorCode.CryptographyError);
                        break;
                    }
                    if (_config.SmartIdTrace)
                    {
                        _logger.LogDebug("SmartId запит \n {RequestJson} \n відповідь \n {ResponseJson}",
                             JsonSerializer.Serialize(request, _serializerOptions),
                             JsonSerializer.Serialize(ret, _serializerOptions));
                    }
                    // Values greater than RequestProcessing end polling as failures. Ok, or any
                    // lower code, ends the loop through the while condition and is returned as it
                    // is.
                    if (ret.ErrorCode > ErrorCode.RequestProcessing)
                    {
                        _logger.LogWarning("SmartId помилка {ErrorCode}, {ErrorMessage}", ret.ErrorCode, ret.ErrorMessage);
                        break;
                    }
                    retry++;
                }
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "SmartId помилка виклику {Url}", _config.SmartIdUrl);
                ret = new ResponseDoOperationsResult(ErrorCode.CryptographyError);
            }
            return ret;
        }

        /// <summary>
        /// Відправка запиту і отримання відповіді 
        /// </summary>
        private async Task<T> PostCmd<T>(object sendData)
        {
            // Serialization happens outside the try, so a serialization exception goes to the
            // caller's own catch block and is not logged here.
            var json = JsonSerializer.Serialize(sendData, _serializerOptions);
            try
            {
                byte[] sdata = Encoding.UTF8.GetBytes(json);
                using (var resultStream = new MemoryStream())
                {
                    // The gzip stream must be disposed before ToArray so that its final block is
                    // written. ToArray still works on the MemoryStream after GZipStream has closed
                    // it.
                    using (var compressionStream = new GZipStream(resultStream, CompressionMode.Compress))
                        compressionStream.Write(sdata, 0, sdata.Length);
                    sdata = resultStream.ToArray();
                }
                HttpClient client = _clientFactory.CreateClient("ICryptoSmartId");
                client.Timeout = TimeSpan.FromSeconds(_config.SmartIdTimeout);
                client.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("CryptoServices", _version));
                var content = new ByteArrayContent(sdata);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                // The Content-Encoding header tells the service that the JSON body is
                // gzip-compressed. The response body is decoded as UTF-8 JSON as received.
                content.Headers.ContentEncoding.Add("gzip");
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _config.SmartIdUrl)
                {
                    Content = content
                };
                HttpResponseMessage response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    byte[] data = await response.Content.ReadAsByteArrayAsync();
                    if (data is not null)
                    {
                        json = Encoding.UTF8.GetString(data);
                        // Deserialization may return null, for example for a literal null body.
                        // Callers treat null the same as the default returned on failure.
                        return JsonSerializer.Deserialize<T>(json, _serializerOptions);
                    }
                }
                else
                {
                    _logger.LogDebug("SmartId помилка виклику {Url}, відповідь {StatusCode}", 
                        _config.SmartIdUrl, response.StatusCode);
                }
            }
            catch (WebException we) when (we.Status == WebExceptionStatus.ProtocolError)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "SmartId помилка виклику {Url}", _config.SmartIdUrl);
            }
            return default;
        }
    }
}
