// Stand-in for CSPLibNET (qualified e-signature crypto library): the static entry points its
// callers use, on .NET crypto, System.Security.Cryptography.Pkcs and BouncyCastle. RSA and ECDSA
// keys; envelopes use RSA key transport.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Errors = CryptoServices.CryptoCspErrors.CryptoLibErrors;

namespace CSPLibNET
{
    public static class CSP
    {
        static readonly byte[] CmpTag = Encoding.ASCII.GetBytes("CMPMSG\0");

        #region Certificates
        public static UACertificateInfo GetCertificateInfo(byte[] der)
        {
            var cert = Util.Cert(der);
            return Util.Wrap(() =>
            {
                var ci = new UACertificateInfo
                {
                    serialNumber = cert.SerialNumber,
                    subjectKeyIdentifier = Util.Ski(cert),
                    authorityKeyIdentifier = Util.Aki(cert),
                    issuer = Util.Rdn(cert.IssuerName, "2.5.4.3") ?? cert.Issuer,
                    issuerID = Util.IssuerId(cert.IssuerName),
                    accessOCSP = Util.AccessUri(cert, "1.3.6.1.5.5.7.1.1", "1.3.6.1.5.5.7.48.1"),
                    accessTimeStamping = Util.AccessUri(cert, "1.3.6.1.5.5.7.1.11", "1.3.6.1.5.5.7.48.3"),
                    subject = Util.Subject(cert.SubjectName),
                    extKeyUsageExt = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault()?.EnhancedKeyUsages.Cast<Oid>().Select(o => o.Value).ToArray(),
                    keyUsage = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault() is X509KeyUsageExtension ku ? (int)ku.KeyUsages : -1,
                    validAfterLocal = cert.NotBefore,
                    validBeforeLocal = cert.NotAfter,
                };
                Util.DirectoryAttributes(cert, ci.subject);
                return ci;
            });
        }

        public static bool CheckSignatureCertificate(byte[] cert, byte[] issuer)
        {
            if (cert == null || issuer == null)
                return false;
            try
            {
                var parser = new Org.BouncyCastle.X509.X509CertificateParser();
                parser.ReadCertificate(cert).Verify(parser.ReadCertificate(issuer).GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static UARequestInfo GetUARequestInfo(byte[] p10)
        {
            return Util.Wrap(() =>
            {
                var req = CertificateRequest.LoadSigningRequest(p10, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.Default);
                return new UARequestInfo { subject = req.SubjectName.Name, publicKey = req.PublicKey.ExportSubjectPublicKeyInfo() };
            });
        }

        /// <summary>A temporary self-signed RSA certificate and its PKCS#8 key (encrypted when pwd is given).</summary>
        public static ContRequestBlock CreateSelfSignedCertificate(object param, int kind, byte[] pwd)
        {
            // This stub ignores param and kind. It always makes an RSA 2048 key with a self-signed
            // certificate valid from five minutes ago to one day ahead.
            return Util.Wrap(() =>
            {
                using var rsa = RSA.Create(2048);
                var req = new CertificateRequest("CN=Session " + Guid.NewGuid().ToString("N"), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment, false));
                using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
                return new ContRequestBlock(cert.RawData, Util.ExportKey(rsa, pwd));
            }, Errors.ERROR_KEY_GENERATE);
        }
        #endregion

        #region Envelopes
        public static int GetEnvelopeType(byte[] data)
        {
            return Util.Wrap(() =>
            {
                var ci = new AsnReader(data, AsnEncodingRules.BER).ReadSequence();
                switch (ci.ReadObjectIdentifier())
                {
                    case "1.2.840.113549.1.7.2": return (int)CPEnvelopType.ceSignedData;
                    case "1.2.840.113549.1.7.3": return (int)CPEnvelopType.ceEnvelopedData;
                    default: return 0;
                }
            });
        }

        public static byte[] HashBlockData(byte[] data, byte[] cert = null)
        {
            // In this stub, only a certificate whose key OID starts with this prefix gets the
            // BouncyCastle Gost3411Digest. Any other key, and a null cert, give SHA-256.
            if (cert != null && Util.Cert(cert).PublicKey.Oid.Value.StartsWith("1.2.804.2.1.1.1.1.3.1"))
            {
                var d = new Org.BouncyCastle.Crypto.Digests.Gost3411Digest();
                d.BlockUpdate(data, 0, data.Length);
                var h = new byte[d.GetDigestSize()];
                d.DoFinal(h, 0);
                return h;
            }
            return SHA256.HashData(data);
        }

        /// <summary>One detached SignedData holding the signers, certificates and digest algorithms of all inputs.</summary>
        public static byte[] MergeSignedData(byte[][] p7s, bool checkGostHash)
        {
            return Util.Wrap(() =>
            {
                var all = p7s.Select(p => new CmsSignedData(p)).ToList();
                var signers = all.SelectMany(s => s.GetSignerInfos().GetSigners()).ToList();
                if (checkGostHash && signers.Select(s => s.DigestAlgOid).Distinct().Count() > 1)
                    throw new CryptoLibException(Errors.WRONG_DIGEST);
                var certs = all.SelectMany(s => s.GetCertificates().EnumerateMatches(null))
                    .GroupBy(c => Convert.ToBase64String(c.GetEncoded())).Select(g => g.First()).ToList();
                var merged = CmsSignedData.ReplaceSigners(all[0], new SignerInformationStore(signers));
                merged = CmsSignedData.ReplaceCertificatesAndCrls(merged, CollectionUtilities.CreateStore(certs), all[0].GetCrls(), all[0].GetAttributeCertificates());
                return merged.GetEncoded();
            }, Errors.ERROR_SIGNEDDATA_FORMAT);
        }

        public static byte[] EncryptDataForRecipientsSp(byte[] data, byte[] key, byte[] pwd, byte[] senderCert, byte[][] recipients, object param, int index, int flags)
        {
            // This stub ignores key, pwd, param and index, and reads only bit 2 of flags, which
            // embeds senderCert. It accepts only RSA recipients and wraps the content key for them
            // with OAEP SHA-256.
            if (recipients == null || recipients.Length == 0)
                throw new CryptoLibException(Errors.NO_RECIPIENT);
            var list = new CmsRecipientCollection();
            foreach (var r in recipients)
            {
                var cert = Util.Cert(r);
                if (cert.GetRSAPublicKey() == null)
                    throw new CryptoLibException(Errors.WRONG_PUBLIC_KEY_ALGORITHM);
                list.Add(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, cert, RSAEncryptionPadding.OaepSHA256));
            }
            return Util.Wrap(() =>
            {
                var env = new EnvelopedCms(new ContentInfo(data), new AlgorithmIdentifier(new Oid("2.16.840.1.101.3.4.1.42")));
                if ((flags & 2) != 0 && senderCert != null)
                    env.Certificates.Add(Util.Cert(senderCert));
                env.Encrypt(list);
                return env.Encode();
            }, Errors.ERROR_ENCRYPT);
        }

        public static byte[] EncryptDataSp(byte[] data, byte[] key, byte[] pwd, byte[] senderCert, byte[] recipientCert, object param, int index, int flags)
        {
            return EncryptDataForRecipientsSp(data, key, pwd, senderCert, new[] { recipientCert }, param, index, flags);
        }

        static EnvelopedCms Enveloped(byte[] env)
        {
            return Util.Wrap(() =>
            {
                var e = new EnvelopedCms();
                e.Decode(env);
                return e;
            });
        }

        public static byte[] GetOriginatorCertificate(byte[] env, int idx)
        {
            var e = Enveloped(env);
            return idx >= 0 && idx < e.Certificates.Count ? e.Certificates[idx].RawData : null;
        }

        static bool Matches(SubjectIdentifier id, X509Certificate2 cert)
        {
            return id.Value switch
            {
                X509IssuerSerial s => s.SerialNumber == cert.SerialNumber && s.IssuerName == cert.Issuer,
                string ski => ski == Util.Ski(cert),
                _ => false
            };
        }

        public static byte[] DecryptData(byte[] env, byte[] key, byte[] pwd, byte[] originatorCert, byte[] recipientCert, object param)
        {
            // This stub ignores originatorCert and param. With no recipientCert, it decrypts for
            // the first recipient listed in the envelope.
            var e = Enveloped(env);
            var cert = recipientCert != null ? Util.Cert(recipientCert) : null;
            var ri = e.RecipientInfos.Cast<RecipientInfo>().FirstOrDefault(r => cert == null || Matches(r.RecipientIdentifier, cert))
                ?? throw new CryptoLibException(Errors.NO_RECIPIENT);
            using var k = Util.Key(key, pwd);
            return Util.Wrap(() =>
            {
                e.Decrypt(ri, k);
                return e.ContentInfo.Content;
            }, Errors.ERROR_DECRYPT);
        }

        public static UAExchangeInfo[] EnumerateExchanges(byte[] env)
        {
            var e = Enveloped(env);
            return e.RecipientInfos.Cast<RecipientInfo>().Select(r =>
            {
                var rec = r.RecipientIdentifier.Value switch
                {
                    X509IssuerSerial s => new UARecipientInfo(null, new UAIssuerName(Util.IssuerId(new X500DistinguishedName(s.IssuerName))), s.SerialNumber),
                    string ski => new UARecipientInfo(ski, new UAIssuerName(null), null),
                    _ => new UARecipientInfo(null, new UAIssuerName(null), null)
                };
                return new UAExchangeInfo { recipient = rec };
            }).ToArray();
        }
        #endregion

        #region Time stamps and OCSP
        public static UATSInfo GetTSResponseInfo(byte[] ts) => TS.Info(ts);

        public static bool CheckTSHash(byte[] ts, byte[] hash) => TS.CheckHash(ts, hash);

        public static bool CheckSignatureTSResponse(byte[] ts, byte[] tsaCert) => TS.CheckSignature(ts, tsaCert);

        public static byte[] CreateDataTSRequest(byte[] data, byte[] cert)
        {
            // This stub ignores cert. The request hashes data with SHA-256, carries a random
            // 8-byte nonce and asks the TSA to return its certificate.
            return Util.Wrap(() => Rfc3161TimestampRequest.CreateFromData(data, HashAlgorithmName.SHA256, null, RandomNumberGenerator.GetBytes(8), true).Encode());
        }

        public static DateTimeOffset? StringToDate(string s)
        {
            if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d))
                return d.ToUniversalTime();
            return null;
        }

        public static byte[] CreateOCSPRequest(byte[][] certs) => Util.Wrap(() => Ocsp.Request(certs));

        public static UAOCSPResponseInfo GetOCSPResponseInfo(byte[] ocsp) => Ocsp.Info(ocsp);

        public static bool CheckSignatureOCSPResponse(byte[] ocsp, byte[] signerCert) => Ocsp.CheckSignature(ocsp, signerCert);
        #endregion

        #region Key containers
        static Pkcs12Info Pfx(byte[] c) => Util.Wrap(() => Pkcs12Info.Decode(c, out _));

        static X509Certificate2Collection PfxContent(byte[] c, byte[] pwd)
        {
            return Util.Wrap(() => X509CertificateLoader.LoadPkcs12Collection(c, Util.Pwd(pwd), X509KeyStorageFlags.Exportable), Errors.BAD_PASSWORD);
        }

        public static bool PfxVerify(byte[] c, byte[] pwd)
        {
            var pfx = Pfx(c);
            if (pfx.IntegrityMode != Pkcs12IntegrityMode.Password)
                return true;
            return pfx.VerifyMac(Util.Pwd(pwd)) || pwd == null && pfx.VerifyMac("");
        }

        /// <summary>kind 2: private keys (those with a certificate), kind 3: certificates.</summary>
        static X509Certificate2[] PfxItems(byte[] c, byte[] pwd, int kind)
        {
            var all = PfxContent(c, pwd).Cast<X509Certificate2>();
            return (kind == 2 ? all.Where(x => x.HasPrivateKey) : all).ToArray();
        }

        static X509Certificate2 PfxItem(byte[] c, byte[] pwd, int kind, int i)
        {
            var items = PfxItems(c, pwd, kind);
            if (i < 0 || i >= items.Length)
                throw new CryptoLibException(Errors.WRONG_INDEX);
            return items[i];
        }

        public static int PfxGetFileCount(byte[] c, byte[] pwd, int kind) => PfxItems(c, pwd, kind).Length;

        /// <summary>kind 2: key i as PKCS#8 protected by pwd; kind 3: certificate i.</summary>
        public static byte[] PfxGetFile(byte[] c, byte[] pwd, int kind, int i)
        {
            var item = PfxItem(c, pwd, kind, i);
            if (kind != 2)
                return item.RawData;
            return Util.Wrap(() =>
            {
                using AsymmetricAlgorithm key = (AsymmetricAlgorithm)item.GetRSAPrivateKey() ?? item.GetECDsaPrivateKey()
                    ?? throw new CryptoLibException(Errors.WRONG_PRIVATE_KEY_ALGORITHM);
                return Util.ExportKey(key, pwd);
            }, Errors.BAD_KEYSTORAGE);
        }

        /// <summary>Id of key i: the subject key id of its certificate.</summary>
        public static byte[] PfxGetId(byte[] c, byte[] pwd, int kind, int i) => Convert.FromHexString(Util.Ski(PfxItem(c, pwd, kind, i)));

        /// <summary>The key with its password removed, for use with pwd = null.</summary>
        public static byte[] LoadKeystorage(byte[] key, byte[] pwd)
        {
            using var k = Util.Key(key, pwd);
            return Util.ExportKey(k, null);
        }

        public static bool CheckKeyPair(byte[] cert, byte[] key, byte[] pwd)
        {
            var c = Util.Cert(cert);
            using var k = Util.Key(key, pwd);
            return Util.PublicKeyInfo(k).AsSpan().SequenceEqual(c.PublicKey.ExportSubjectPublicKeyInfo());
        }

        /// <summary>
        /// This stub throws ERROR_FORMAT for any input, so no key store is ever converted here.
        /// </summary>
        public static byte[] ConvertPBKeyToPfx(byte[] jks, byte[] pwd) => throw new CryptoLibException(Errors.ERROR_FORMAT);

        /// <summary>
        /// This stub also throws ERROR_FORMAT for any input and never returns containers.
        /// </summary>
        public static byte[][] ConvertIITContainerToQL(byte[] c, byte[] pwd) => throw new CryptoLibException(Errors.ERROR_FORMAT);
        #endregion

        #region CMP
        /// <summary>Frames a CMP request body: tag, int32 length, body.</summary>
        public static byte[] MakeIITCMPMessage(byte[] body)
        {
            return CmpTag.Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        /// <summary>Unframes a CMP reply written as MakeIITCMPMessage writes.</summary>
        public static byte[] ParseIITCMPMessage(byte[] resp)
        {
            if (resp == null || resp.Length < CmpTag.Length + 4 || !resp.AsSpan(0, CmpTag.Length).SequenceEqual(CmpTag))
                throw new CryptoLibException(Errors.ERROR_FORMAT);
            var len = BitConverter.ToInt32(resp, CmpTag.Length);
            if (len < 0 || len > resp.Length - CmpTag.Length - 4)
                throw new CryptoLibException(Errors.ERROR_FORMAT);
            return resp.AsSpan(CmpTag.Length + 4, len).ToArray();
        }
        #endregion
    }
}
