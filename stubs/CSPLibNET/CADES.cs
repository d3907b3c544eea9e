// Stand-in for CSPLibNET (qualified e-signature crypto library): the CMS SignedData / CAdES object,
// built on System.Security.Cryptography.Pkcs.SignedCms.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Errors = CryptoServices.CryptoCspErrors.CryptoLibErrors;

namespace CSPLibNET
{
    public class CADES
    {
        internal const string OidContentTS = "1.2.840.113549.1.9.16.2.20";
        internal const string OidSignatureTS = "1.2.840.113549.1.9.16.2.14";
        internal const string OidCertValues = "1.2.840.113549.1.9.16.2.23";
        internal const string OidRevocationValues = "1.2.840.113549.1.9.16.2.24";
        const string OidSigningCertV2 = "1.2.840.113549.1.9.16.2.47";

        private SignedCms _cms;

        public CADES(byte[] cms)
        {
            _cms = Decode(cms);
        }

        /// <summary>
        /// This stub always digests with SHA-256 and reads only contentTS from info, whatever else
        /// the caller sets in it.
        /// </summary>
        public CADES(byte[] data, byte[] cert, byte[] key, byte[] pwd, UACADESInfo info, bool attached)
        {
            _cms = new SignedCms(new ContentInfo(data ?? Array.Empty<byte>()), !attached);
            Sign(cert, key, pwd, info);
        }

        static SignedCms Decode(byte[] cms)
        {
            return Util.Wrap(() =>
            {
                var s = new SignedCms();
                s.Decode(cms);
                return s;
            }, Errors.ERROR_SIGNEDDATA_FORMAT);
        }

        void Sign(byte[] cert, byte[] key, byte[] pwd, UACADESInfo info)
        {
            var c = Util.Cert(cert);
            using var k = Util.Key(key, pwd);
            Util.Wrap(() =>
            {
                var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, c, k)
                {
                    DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
                    IncludeOption = X509IncludeOption.EndCertOnly
                };
                signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));
                // ESS signing-certificate-v2 with the default SHA-256 hash of the signer certificate.
                var w = new AsnWriter(AsnEncodingRules.DER);
                using (w.PushSequence())
                using (w.PushSequence())
                using (w.PushSequence())
                    w.WriteOctetString(SHA256.HashData(c.RawData));
                signer.SignedAttributes.Add(new AsnEncodedData(OidSigningCertV2, w.Encode()));
                if (info?.contentTS != null)
                    signer.SignedAttributes.Add(new AsnEncodedData(OidContentTS, TS.Token(info.contentTS)));
                _cms.ComputeSignature(signer, true);
                return 0;
            }, Errors.ERROR_EVAL_SIGNATURE);
        }

        public void addSignature(byte[] cert, byte[] key, byte[] pwd, UACADESInfo info) => Sign(cert, key, pwd, info);

        SignerInfo Signer(int i)
        {
            if (i < 0 || i >= _cms.SignerInfos.Count)
                throw new CryptoLibException(Errors.WRONG_INDEX);
            return _cms.SignerInfos[i];
        }

        static int Check(SignerInfo si, X509Certificate2Collection extra = null)
        {
            if (si.Certificate == null && (extra == null || extra.Count == 0))
                return Errors.NO_SIGNER_CERTIFICATE;
            try
            {
                if (extra == null)
                    si.CheckSignature(true);
                else
                    si.CheckSignature(extra, true);
                return 0;
            }
            catch (CryptographicException)
            {
                return Errors.ERROR_VERIFY_SIGNATURE;
            }
        }

        /// <summary>One result per signer: 0 when the signature holds, else a library error number.</summary>
        public int[] verify() => _cms.SignerInfos.Cast<SignerInfo>().Select(si => Check(si)).ToArray();

        public int[] verifyExternal(byte[] data)
        {
            var cms = Util.Wrap(() =>
            {
                var s = new SignedCms(new ContentInfo(data), true);
                s.Decode(_cms.Encode());
                return s;
            }, Errors.ERROR_SIGNEDDATA_FORMAT);
            return cms.SignerInfos.Cast<SignerInfo>().Select(si => Check(si)).ToArray();
        }

        public int getSignerCount() => _cms.SignerInfos.Count;

        /// <summary>
        /// For a detached CMS, getContent gives null, so the signer info built here carries no
        /// content either.
        /// </summary>
        public CADESSignerInfo getInfo(int i) => new CADESSignerInfo(Signer(i), getContent());

        public CADESSignerInfo[] getInfos() => Enumerable.Range(0, getSignerCount()).Select(getInfo).ToArray();

        public byte[] getContent() => _cms.Detached ? null : _cms.ContentInfo.Content;

        public byte[] getBytes() => Util.Wrap(() => _cms.Encode());

        public byte[] createSignatureTSRequest(int i, byte[] cert)
        {
            // This stub ignores cert. The request always uses SHA-256 over this signer's signature
            // value, a random 8-byte nonce, and asks the TSA to return its certificate.
            var si = Signer(i);
            return Util.Wrap(() => Rfc3161TimestampRequest.CreateFromSignerInfo(si, HashAlgorithmName.SHA256, null, RandomNumberGenerator.GetBytes(8), true).Encode());
        }

        public void addSignatureTS(int i, byte[] tsResp)
        {
            var token = TS.Token(tsResp);
            var si = Signer(i);
            Util.Wrap(() => { si.AddUnsignedAttribute(new AsnEncodedData(OidSignatureTS, token)); return 0; });
        }

        /// <summary>CAdES-X-Long values for signer i: certValues and revocationValues (OCSP).</summary>
        public void setCompleteInfo(UACADESCompleteCertInfo[] values, bool flag, int i)
        {
            // This stub ignores flag. Every non-null cert and OCSP response in values goes into
            // the certValues and revocationValues attributes of signer i.
            var si = Signer(i);
            Util.Wrap(() =>
            {
                var certs = values.Where(v => v.cert != null).Select(v => v.cert).ToList();
                if (certs.Count > 0)
                {
                    var w = new AsnWriter(AsnEncodingRules.DER);
                    using (w.PushSequence())
                        certs.ForEach(c => w.WriteEncodedValue(c));
                    si.AddUnsignedAttribute(new AsnEncodedData(OidCertValues, w.Encode()));
                    si = Signer(i);
                }
                var ocsps = values.Where(v => v.ocsps != null).SelectMany(v => v.ocsps).Where(o => o != null).Select(Ocsp.Basic).ToList();
                if (ocsps.Count > 0)
                {
                    var w = new AsnWriter(AsnEncodingRules.DER);
                    using (w.PushSequence())
                    using (w.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 1)))
                    using (w.PushSequence())
                        ocsps.ForEach(o => w.WriteEncodedValue(o));
                    si.AddUnsignedAttribute(new AsnEncodedData(OidRevocationValues, w.Encode()));
                }
                return 0;
            });
        }

        public void removeContent() => _cms = Decode(ReplaceContent(getBytes(), null));

        public void addContent(byte[] content) => _cms = Decode(ReplaceContent(getBytes(), content ?? Array.Empty<byte>()));

        public void removeSignature(int index, int count)
        {
            // This stub ignores count and removes only the one signer at index. Signer runs first
            // so that a bad index gives WRONG_INDEX.
            Signer(index);
            Util.Wrap(() => { _cms.RemoveSignature(index); return 0; });
        }

        public string[] getCertificates() => _cms.Certificates.Cast<X509Certificate2>().Select(c => Convert.ToBase64String(c.RawData)).ToArray();

        /// <summary>Re-encodes a SignedData with eContent dropped (content null) or set.</summary>
        static byte[] ReplaceContent(byte[] cms, byte[] content)
        {
            return Util.Wrap(() =>
            {
                var ci = new AsnReader(cms, AsnEncodingRules.BER).ReadSequence();
                var ciType = ci.ReadObjectIdentifier();
                var sd = ci.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)).ReadSequence();
                var version = sd.ReadEncodedValue();
                var digestAlgs = sd.ReadEncodedValue();
                var encap = sd.ReadSequence();
                var eType = encap.ReadObjectIdentifier();
                var w = new AsnWriter(AsnEncodingRules.DER);
                using (w.PushSequence())
                {
                    w.WriteObjectIdentifier(ciType);
                    using (w.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0)))
                    using (w.PushSequence())
                    {
                        w.WriteEncodedValue(version.Span);
                        w.WriteEncodedValue(digestAlgs.Span);
                        using (w.PushSequence())
                        {
                            w.WriteObjectIdentifier(eType);
                            if (content != null)
                            {
                                using (w.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0)))
                                    w.WriteOctetString(content);
                            }
                        }
                        while (sd.HasData)
                            w.WriteEncodedValue(sd.ReadEncodedValue().Span);
                    }
                }
                return w.Encode();
            }, Errors.ERROR_SIGNEDDATA_FORMAT);
        }
    }

    /// <summary>One signer of a CADES: its certificate, content and CAdES attributes.</summary>
    public class CADESSignerInfo
    {
        private readonly SignerInfo _si;
        private readonly byte[] _content;
        public byte[] contentTS;
        public byte[] signatureTS;
        public byte[][] ocsps = Array.Empty<byte[]>();
        public byte[][] certs;

        internal CADESSignerInfo(SignerInfo si, byte[] content)
        {
            _si = si;
            _content = content;
            contentTS = Attr(si.SignedAttributes, CADES.OidContentTS);
            signatureTS = Attr(si.UnsignedAttributes, CADES.OidSignatureTS);
            var certValues = Attr(si.UnsignedAttributes, CADES.OidCertValues);
            if (certValues != null)
            {
                var r = new AsnReader(certValues, AsnEncodingRules.BER).ReadSequence();
                var list = new List<byte[]>();
                while (r.HasData)
                    list.Add(r.ReadEncodedValue().ToArray());
                certs = list.ToArray();
            }
            var revValues = Attr(si.UnsignedAttributes, CADES.OidRevocationValues);
            if (revValues != null)
            {
                var r = new AsnReader(revValues, AsnEncodingRules.BER).ReadSequence();
                var list = new List<byte[]>();
                while (r.HasData)
                {
                    var tag = r.PeekTag();
                    if (tag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 1)))
                    {
                        var seq = r.ReadSequence(tag).ReadSequence();
                        while (seq.HasData)
                            list.Add(seq.ReadEncodedValue().ToArray());
                    }
                    else
                        r.ReadEncodedValue();
                }
                ocsps = list.ToArray();
            }
        }

        static byte[] Attr(CryptographicAttributeObjectCollection attrs, string oid)
        {
            foreach (var a in attrs)
            {
                if (a.Oid.Value == oid && a.Values.Count > 0)
                    return a.Values[0].RawData;
            }
            return null;
        }

        public byte[] getSignerCert() => _si.Certificate?.RawData ?? throw new CryptoLibException(Errors.NO_SIGNER_CERTIFICATE);

        public byte[] getContent() => _content;
    }
}
