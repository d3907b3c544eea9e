// Stand-in for the CA's OCSP responder (RFC 6960 over HTTP, application/ocsp-request): good for
// certificates the test CA issued, unknown for any other; signed by the test OCSP key.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;

namespace CryptoServers;

public static class Ocsp
{
    public static byte[] Reply(TestCa ca, byte[] request)
    {
        OcspReq req;
        try
        {
            req = new OcspReq(request);
        }
        catch (Exception)
        {
            return new OCSPRespGenerator().Generate(OcspRespStatus.MalformedRequest, null).GetEncoded();
        }
        var nameHash = SHA1.HashData(ca.Root.SubjectName.RawData);
        // The issuer key is named by its SHA-1 hash (RFC 6960) or by the CA's key id.
        var keyHashes = new[] { SHA1.HashData(ca.Root.PublicKey.EncodedKeyValue.RawData), Convert.FromHexString(TestCa.KeyId(ca.Root)) };
        var gen = new BasicOcspRespGenerator(new RespID(X509Name.GetInstance(ca.Ocsp.SubjectName.RawData)));
        foreach (var one in req.GetRequestList())
        {
            var id = one.GetCertID();
            bool ours = id.GetIssuerNameHash().AsSpan().SequenceEqual(nameHash)
                && keyHashes.Any(h => h.AsSpan().SequenceEqual(id.GetIssuerKeyHash()));
            gen.AddResponse(id, ours && ca.IsIssued(id.SerialNumber.ToByteArrayUnsigned()) ? CertificateStatus.Good : new UnknownStatus());
        }
        using var key = ca.Ocsp.GetECDsaPrivateKey();
        var signer = new Asn1SignatureFactory("SHA256WITHECDSA", PrivateKeyFactory.CreateKey(key.ExportPkcs8PrivateKey()));
        var chain = new[] { new Org.BouncyCastle.X509.X509Certificate(ca.Ocsp.RawData) };
        var basic = gen.Generate(signer, chain, DateTime.UtcNow);
        return new OCSPRespGenerator().Generate(OcspRespStatus.Successful, basic).GetEncoded();
    }
}
