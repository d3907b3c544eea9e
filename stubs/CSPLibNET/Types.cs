// Stand-in for CSPLibNET, the qualified e-signature crypto library (not served): the data types
// its callers read. Compiled into CryptoServices because it uses CryptoServices types.
using System;

namespace CSPLibNET
{
    public class CryptoLibException : Exception
    {
        private readonly int _code;

        public CryptoLibException(int code, Exception inner = null) : base($"Помилка криптобібліотеки {code}", inner)
        {
            _code = code;
        }

        public int getErrorCode() => _code;
    }

    public enum CPEnvelopType
    {
        ceSignedData = 1,
        ceEnvelopedData = 2
    }

    public class UASubjectInfo
    {
        public string commonName, surname, givenName, organizationName, organizationalUnitName, title, serialNumber,
            locality, province, address, postalCode, DRFO, EDRPOU;
    }

    public class UACertificateInfo
    {
        public string serialNumber, subjectKeyIdentifier, authorityKeyIdentifier, issuer, issuerID, accessOCSP, accessTimeStamping;
        public UASubjectInfo subject = new UASubjectInfo();
        public string[] extKeyUsageExt;
        public int keyUsage;
        public DateTime? validBeforeLocal, validAfterLocal;

        public string getAccessTimeStamping() => accessTimeStamping;
        public string getSubjectKeyIdentifier() => subjectKeyIdentifier;
        public void setSubjectKeyIdentifier(string v) => subjectKeyIdentifier = v;
        public void setIssuerID(string v) => issuerID = v;
        public void setSerialNumber(string v) => serialNumber = v;
    }

    public class UATSInfo
    {
        public int status;
        public byte[] hash;
        public string signerKeyIdentifier, signerSerialNumber, genTime;
        public UASubjectInfo signerIssuer;
        public byte[] includedCert;
        public DateTime? genTimeLocal;
    }

    public class UAOCSPCertInfo
    {
        public string certID;
        public int certStatus;
        public int crlReason;
        public string revocationDate, thisUpdate, issuerNameHash, issuerKeyHash;
    }

    public class UAOCSPResponseInfo : UAOCSPCertInfo
    {
        public int status;
        public DateTime? revocationDateLocal;
        public string signerKeyIdentifier;
        public UASubjectInfo signerName;
    }

    public class UAIssuerName
    {
        private readonly string _serialNumber;
        public UAIssuerName(string serialNumber) { _serialNumber = serialNumber; }
        public string getSerialNumber() => _serialNumber;
    }

    public class UARecipientInfo
    {
        private readonly string _keyId, _serialNumber;
        private readonly UAIssuerName _issuer;
        public UARecipientInfo(string keyId, UAIssuerName issuer, string serialNumber) { _keyId = keyId; _issuer = issuer; _serialNumber = serialNumber; }
        public string getKeyId() => _keyId;
        public UAIssuerName getIssuerName() => _issuer;
        public string getSerialNumber() => _serialNumber;
    }

    public class UAExchangeInfo
    {
        public UARecipientInfo recipient;
    }

    public class UARequestInfo
    {
        public string subject;
        public byte[] publicKey;
    }

    public class UACADESInfo
    {
        internal byte[] contentTS;
        public void setContentTS(byte[] ts) => contentTS = ts;
    }

    public class UACADESCompleteCertInfo
    {
        internal byte[] cert;
        internal byte[][] ocsps;
        public void setCert(byte[] c) => cert = c;
        public void setOcsps(byte[][] o) => ocsps = o;
    }

    public class ContRequestBlock
    {
        private readonly byte[] _request, _container;
        public ContRequestBlock(byte[] request, byte[] container) { _request = request; _container = container; }
        public byte[] getRequest() => _request;
        public byte[] getContainer() => _container;
    }

    public class CertStorageItem
    {
        public UACertificateInfo Info { get; }
        public byte[] Cert { get; }
        public CertStorageItem(UACertificateInfo ci, byte[] cert) { Info = ci; Cert = cert; }
    }

    /// <summary>
    /// Batch for the cloud signer in its own wire format; that format is not available here.
    /// </summary>
    public class RemoteContext
    {
        public RemoteContext(byte[] cert) { }
        static CryptoLibException NotSupported() => new CryptoLibException(CryptoServices.CryptoCspErrors.CryptoLibErrors.ERROR_CONTEXT);
        public byte[] RequestCADES(byte[] data, UACADESInfo info) => throw NotSupported();
        public byte[] RequestCADESAddSignature(CADES cades, UACADESInfo info) => throw NotSupported();
        public byte[] RequestEncrypted(byte[] data, byte[][] recipients, object p, int i, int flags) => throw NotSupported();
        public byte[] RequestDecrypted(byte[] data, byte[] cryptCert, object p) => throw NotSupported();
        public byte[] GetRequest() => throw NotSupported();
        public void LoadResponse(byte[] resp) => throw NotSupported();
        public CADES GetCADES(byte[] id) => throw NotSupported();
        public byte[] GetEncrypted(byte[] id) => throw NotSupported();
        public byte[] GetDecrypted(byte[] id) => throw NotSupported();
    }

    public static class Codec
    {
        public static string toHexString(byte[] data) => data == null ? null : Convert.ToHexString(data);
        public static byte[] fromHexString(string hex) => Util.Wrap(() => Convert.FromHexString(hex));
    }
}

// Namespaces of the same library family that callers import without using any of their types.
namespace CSPLibNET6 { }
namespace CSPLibNET6.Classes { }
namespace CSPLibNET6.Data.Imp.Pgsql { }
namespace CSPLibNET6.Extentions { }
namespace CSPLibCore6Net { }
