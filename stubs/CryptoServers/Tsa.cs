// Stand-in for the CA's time-stamp authority (RFC 3161 over HTTP, application/timestamp-query):
// answers a TimeStampReq with a TimeStampResp whose token the test TSA key signs.
using System.Formats.Asn1;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace CryptoServers;

public static class Tsa
{
    const string Policy = "2.999.3161";
    static long _serial = DateTime.UtcNow.Ticks;

    public static byte[] Reply(TestCa ca, byte[] query)
    {
        if (!Rfc3161TimestampRequest.TryDecode(query, out var req, out _))
            return Status(2);
        // Any hash algorithm is accepted and any policy the request names is echoed into the
        // token; an RFC 3161 TSA may instead reject these with the badAlg or unacceptedPolicy
        // failure codes.
        var info = new Rfc3161TimestampTokenInfo(
            req.RequestedPolicyId ?? new Oid(Policy),
            req.HashAlgorithmId,
            req.GetMessageHash(),
            new BigInteger(Interlocked.Increment(ref _serial)).ToByteArray(isUnsigned: true, isBigEndian: true),
            DateTimeOffset.UtcNow,
            nonce: req.GetNonce());
        var cms = new SignedCms(new ContentInfo(new Oid("1.2.840.113549.1.9.16.1.4"), info.Encode()), false);
        using var key = ca.Tsa.GetECDsaPrivateKey();
        var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, ca.Tsa, key)
        {
            DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
            IncludeOption = req.RequestSignerCertificate ? X509IncludeOption.EndCertOnly : X509IncludeOption.None
        };
        // ESS signing-certificate-v2 (SHA-256 of the TSA certificate): RFC 3161 readers require it.
        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        using (w.PushSequence())
        using (w.PushSequence())
            w.WriteOctetString(SHA256.HashData(ca.Tsa.RawData));
        signer.SignedAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.16.2.47", w.Encode()));
        cms.ComputeSignature(signer);
        return Status(0, cms.Encode());
    }

    /// <summary>TimeStampResp: PKIStatusInfo (0 granted, 2 rejection) and the token when granted.</summary>
    static byte[] Status(int status, byte[] token = null)
    {
        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        {
            using (w.PushSequence())
                w.WriteInteger(status);
            if (token != null)
                w.WriteEncodedValue(token);
        }
        return w.Encode();
    }
}
