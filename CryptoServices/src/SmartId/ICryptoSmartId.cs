/*
 * Declares remote-key operations: downloading certificates by edrpou, fetching the remote
 * encryption certificate and reading the session key. It also covers generating keys, running a
 * request against a stored key with its password, and asking for signatures over a list of hashes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CryptoServices.SmartId
{
    public interface ICryptoSmartId
    {
        Task<IEnumerable<SmartIdCert>> DownloadCerts(string edrpou);
        Task<byte[]> GetEncryptCertRemote();
        SessionKey GetSessionKey();
        Task<CryptoGenerateKeysResult> GenerateKeys(CryptoGenerateKeysRequest request);
        Task<CryptoRemoteResult> DoOperationsRemote(string keyId, string pwd, byte[] request);
        /// <summary>
        /// Every option flag defaults to false, and all hashes go in as one list.
        /// </summary>
        Task<CryptoRemoteSignaturesResult> DoSetSignaturesRemote(string keyId, string pwd, List<byte[]> hashes, bool setContentTimestamp = false, bool setSignatureTimestamp = false,
            bool setSignatureOcsp = false, bool setIssuerCertificate = false, bool setIssuerCertificateOcsp = false, bool setCzoCertificate = false);
    }
}
