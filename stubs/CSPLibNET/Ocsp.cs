// Stand-in for CSPLibNET (qualified e-signature crypto library): OCSP requests and responses
// (RFC 6960), read with BouncyCastle.
using System;
using System.Formats.Asn1;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Errors = CryptoServices.CryptoCspErrors.CryptoLibErrors;

namespace CSPLibNET
{
    internal static class Ocsp
    {
        public static byte[] Request(byte[][] certs)
        {
            var w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            using (w.PushSequence())
            using (w.PushSequence())
            {
                foreach (var der in certs)
                {
                    var cert = Util.Cert(der);
                    var aki = Util.Aki(cert) ?? throw new CryptoLibException(Errors.WRONG_PARAMETERS);
                    using (w.PushSequence())
                    using (w.PushSequence())
                    {
                        using (w.PushSequence())
                        {
                            w.WriteObjectIdentifier("1.3.14.3.2.26");
                            w.WriteNull();
                        }
                        w.WriteOctetString(SHA1.HashData(cert.IssuerName.RawData));
                        w.WriteOctetString(Convert.FromHexString(aki));
                        w.WriteInteger(cert.SerialNumberBytes.Span);
                    }
                }
            }
            return w.Encode();
        }

        /// <summary>The BasicOCSPResponse of an OCSPResponse, or the input when it is one already.</summary>
        public static byte[] Basic(byte[] ocsp) => Util.Wrap(() => BasicResp(ocsp).GetEncoded());

        static BasicOcspResp BasicResp(byte[] ocsp)
        {
            var seq = (Asn1Sequence)Asn1Object.FromByteArray(ocsp);
            if (seq[0] is DerEnumerated)
            {
                var resp = new OcspResp(OcspResponse.GetInstance(seq));
                if (resp.Status != 0)
                    throw new CryptoLibException(Errors.NO_INFO);
                return (BasicOcspResp)resp.GetResponseObject();
            }
            return new BasicOcspResp(BasicOcspResponse.GetInstance(seq));
        }

        public static UAOCSPResponseInfo Info(byte[] ocsp)
        {
            return Util.Wrap(() =>
            {
                var basic = BasicResp(ocsp);
                var single = basic.Responses[0];
                var id = single.GetCertID();
                var info = new UAOCSPResponseInfo
                {
                    certID = Convert.ToHexString(id.SerialNumber.ToByteArray()),
                    issuerNameHash = Convert.ToHexString(id.GetIssuerNameHash()),
                    issuerKeyHash = Convert.ToHexString(id.GetIssuerKeyHash()),
                    thisUpdate = single.ThisUpdate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
                };
                switch (single.GetCertStatus())
                {
                    case null:
                        info.certStatus = 0;
                        break;
                    case RevokedStatus revoked:
                        info.certStatus = 1;
                        info.revocationDateLocal = revoked.RevocationTime.ToLocalTime();
                        info.revocationDate = revoked.RevocationTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
                        info.crlReason = revoked.HasRevocationReason ? revoked.RevocationReason : 0;
                        break;
                    default:
                        info.certStatus = 2;
                        break;
                }
                info.status = info.certStatus;
                var responder = basic.ResponderId.ToAsn1Object();
                if (responder.Name != null)
                    info.signerName = Util.Subject(new X500DistinguishedName(responder.Name.GetEncoded()));
                else
                    info.signerKeyIdentifier = Convert.ToHexString(responder.GetKeyHash());
                return info;
            });
        }

        public static bool CheckSignature(byte[] ocsp, byte[] signerCert)
        {
            return Util.Wrap(() =>
            {
                var cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(signerCert);
                return BasicResp(ocsp).Verify(cert.GetPublicKey());
            });
        }
    }
}
