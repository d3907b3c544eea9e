// Stand-in for CSPLibNET (qualified e-signature crypto library): shared helpers over .NET crypto.
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Errors = CryptoServices.CryptoCspErrors.CryptoLibErrors;

namespace CSPLibNET
{
    internal static class Util
    {
        /// <summary>Runs f, turning any failure of the crypto or ASN.1 code into CryptoLibException(code).</summary>
        public static T Wrap<T>(Func<T> f, int code = Errors.ERROR_FORMAT)
        {
            try
            {
                return f();
            }
            catch (CryptoLibException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CryptoLibException(code, ex);
            }
        }

        public static string Pwd(byte[] pwd) => pwd == null ? null : Encoding.UTF8.GetString(pwd);

        public static X509Certificate2 Cert(byte[] der) => Wrap(() => X509CertificateLoader.LoadCertificate(der));

        /// <summary>Opens a PKCS#8 private key, encrypted with pwd when pwd is given.</summary>
        public static AsymmetricAlgorithm Key(byte[] key, byte[] pwd)
        {
            if (key == null)
                throw new CryptoLibException(Errors.BAD_KEYSTORAGE);
            Pkcs8PrivateKeyInfo info;
            try
            {
                info = pwd == null ? Pkcs8PrivateKeyInfo.Decode(key, out _) : Pkcs8PrivateKeyInfo.DecryptAndDecode(pwd, key, out _);
            }
            catch (Exception ex)
            {
                throw new CryptoLibException(pwd == null ? Errors.BAD_KEYSTORAGE : Errors.BAD_PASSWORD, ex);
            }
            return Wrap<AsymmetricAlgorithm>(() =>
            {
                var plain = info.Encode();
                switch (info.AlgorithmId.Value)
                {
                    case "1.2.840.113549.1.1.1":
                        var rsa = RSA.Create();
                        rsa.ImportPkcs8PrivateKey(plain, out _);
                        return rsa;
                    case "1.2.840.10045.2.1":
                        var ec = ECDsa.Create();
                        ec.ImportPkcs8PrivateKey(plain, out _);
                        return ec;
                    default:
                        throw new CryptoLibException(Errors.WRONG_PRIVATE_KEY_ALGORITHM);
                }
            }, Errors.BAD_KEYSTORAGE);
        }

        /// <summary>PKCS#8 form of a key: encrypted with pwd when given, plain otherwise.</summary>
        public static byte[] ExportKey(AsymmetricAlgorithm key, byte[] pwd)
        {
            return pwd == null ? key.ExportPkcs8PrivateKey()
                : key.ExportEncryptedPkcs8PrivateKey(pwd, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 10000));
        }

        public static byte[] PublicKeyInfo(AsymmetricAlgorithm key) => key switch
        {
            RSA rsa => rsa.ExportSubjectPublicKeyInfo(),
            ECDsa ec => ec.ExportSubjectPublicKeyInfo(),
            _ => throw new CryptoLibException(Errors.WRONG_PUBLIC_KEY_ALGORITHM)
        };

        /// <summary>Subject key id: the extension, else SHA-1 of the public key (as RFC 5280 method 1).</summary>
        public static string Ski(X509Certificate2 cert)
        {
            var ext = cert.Extensions.OfType<X509SubjectKeyIdentifierExtension>().FirstOrDefault();
            if (ext != null)
                return ext.SubjectKeyIdentifier;
            return Convert.ToHexString(SHA1.HashData(cert.PublicKey.EncodedKeyValue.RawData));
        }

        public static string Aki(X509Certificate2 cert)
        {
            var ext = cert.Extensions.OfType<X509AuthorityKeyIdentifierExtension>().FirstOrDefault();
            return ext?.KeyIdentifier is ReadOnlyMemory<byte> id ? Convert.ToHexString(id.Span) : null;
        }

        public static string Rdn(X500DistinguishedName name, string oid)
        {
            foreach (var rdn in name.EnumerateRelativeDistinguishedNames())
            {
                if (!rdn.HasMultipleElements && rdn.GetSingleElementType().Value == oid)
                    return rdn.GetSingleElementValue();
            }
            return null;
        }

        /// <summary>Issuer id as recipients and OCSP/TSA lookups compare it: SERIALNUMBER of the issuer, else the issuer DN.</summary>
        public static string IssuerId(X500DistinguishedName issuer) => Rdn(issuer, "2.5.4.5") ?? issuer.Name;

        public static UASubjectInfo Subject(X500DistinguishedName name)
        {
            var s = new UASubjectInfo
            {
                commonName = Rdn(name, "2.5.4.3"),
                surname = Rdn(name, "2.5.4.4"),
                givenName = Rdn(name, "2.5.4.42"),
                organizationName = Rdn(name, "2.5.4.10"),
                organizationalUnitName = Rdn(name, "2.5.4.11"),
                title = Rdn(name, "2.5.4.12"),
                serialNumber = Rdn(name, "2.5.4.5"),
                locality = Rdn(name, "2.5.4.7"),
                province = Rdn(name, "2.5.4.8"),
                address = Rdn(name, "2.5.4.9"),
                postalCode = Rdn(name, "2.5.4.17"),
            };
            if (s.serialNumber?.StartsWith("TINUA-") == true)
                s.DRFO = s.serialNumber.Substring(6);
            var orgId = Rdn(name, "2.5.4.97");
            if (orgId?.StartsWith("NTRUA-") == true)
                s.EDRPOU = orgId.Substring(6);
            return s;
        }

        /// <summary>Reads DRFO and EDRPOU codes from the subjectDirectoryAttributes extension.</summary>
        public static void DirectoryAttributes(X509Certificate2 cert, UASubjectInfo s)
        {
            var ext = cert.Extensions["2.5.29.9"];
            if (ext == null)
                return;
            var attrs = new AsnReader(ext.RawData, AsnEncodingRules.DER).ReadSequence();
            while (attrs.HasData)
            {
                var attr = attrs.ReadSequence();
                var oid = attr.ReadObjectIdentifier();
                var values = attr.ReadSetOf();
                if (!values.HasData)
                    continue;
                var tag = values.PeekTag();
                var value = tag.TagClass == TagClass.Universal && tag.TagValue != (int)UniversalTagNumber.OctetString
                    ? values.ReadCharacterString((UniversalTagNumber)tag.TagValue)
                    : null;
                if (oid == "1.2.804.2.1.1.1.11.1.4.1.1")
                    s.DRFO = value;
                else if (oid == "1.2.804.2.1.1.1.11.1.4.2.1")
                    s.EDRPOU = value;
            }
        }

        /// <summary>URI of the given access method in an AIA/SIA-style extension.</summary>
        public static string AccessUri(X509Certificate2 cert, string extOid, string methodOid)
        {
            var ext = cert.Extensions[extOid];
            if (ext == null)
                return null;
            var seq = new AsnReader(ext.RawData, AsnEncodingRules.DER).ReadSequence();
            while (seq.HasData)
            {
                var ad = seq.ReadSequence();
                var method = ad.ReadObjectIdentifier();
                var tag = ad.PeekTag();
                if (method == methodOid && tag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 6)))
                    return ad.ReadCharacterString(UniversalTagNumber.IA5String, new Asn1Tag(TagClass.ContextSpecific, 6));
            }
            return null;
        }

        public static string Hex(ReadOnlySpan<byte> b) => Convert.ToHexString(b);

        /// <summary>Hash algorithm named by a digest OID.</summary>
        public static HashAlgorithmName HashName(string oid) => oid switch
        {
            "1.3.14.3.2.26" => HashAlgorithmName.SHA1,
            "2.16.840.1.101.3.4.2.1" => HashAlgorithmName.SHA256,
            "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
            "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
            _ => throw new CryptoLibException(Errors.UNKNOWN_DIGEST)
        };
    }
}
