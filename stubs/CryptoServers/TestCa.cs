// Stand-in for the accredited key certification centre (CA) whose time-stamp, OCSP and CMP
// servers the crypto services call: a test CA with its own TSA and OCSP keys, kept in a folder.
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CryptoServers;

/// <summary>
/// Test CA. On first start it makes a root CA, a TSA certificate and an OCSP responder
/// certificate (ECDSA P-256) and writes them to the folder as .pfx (keys) and .cer (the files the
/// crypto services' CertStorage folder loads); later starts reuse them. The root and every issued
/// certificate name this server's /ocsp and /tsp addresses; issued certificates are kept in the
/// folder's "issued" sub-folder, where the OCSP and CMP servers look them up.
/// </summary>
public class TestCa
{
    public X509Certificate2 Root { get; }
    public X509Certificate2 Tsa { get; }
    public X509Certificate2 Ocsp { get; }
    public string Url { get; }
    readonly string _issued;

    public TestCa(string url, string folder)
    {
        Url = url.TrimEnd('/');
        Directory.CreateDirectory(folder);
        _issued = Path.Combine(folder, "issued");
        Directory.CreateDirectory(_issued);
        Root = LoadOrMake(folder, "ca", () => MakeRoot());
        Tsa = LoadOrMake(folder, "tsa", () => Make(new X500DistinguishedName("CN=Test TSA, O=Test CA"), X509KeyUsageFlags.DigitalSignature, "1.3.6.1.5.5.7.3.8"));
        Ocsp = LoadOrMake(folder, "ocsp", () => Make(new X500DistinguishedName("CN=Test OCSP, O=Test CA"), X509KeyUsageFlags.DigitalSignature, "1.3.6.1.5.5.7.3.9"));
    }

    static X509Certificate2 LoadOrMake(string folder, string name, Func<X509Certificate2> make)
    {
        var pfx = Path.Combine(folder, name + ".pfx");
        if (File.Exists(pfx))
            return X509CertificateLoader.LoadPkcs12FromFile(pfx, null, X509KeyStorageFlags.Exportable);
        var cert = make();
        File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pfx));
        File.WriteAllBytes(Path.Combine(folder, name + ".cer"), cert.RawData);
        return cert;
    }

    /// <summary>Subject key id: SHA-256 of the public key (32 bytes, the length CMP requests carry).</summary>
    static X509SubjectKeyIdentifierExtension Ski(PublicKey key) => new(SHA256.HashData(key.EncodedKeyValue.RawData), false);

    X509Certificate2 MakeRoot()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=Test CA, O=Test CA", key, HashAlgorithmName.SHA256);
        var ski = Ski(req.PublicKey);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(ski);
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromSubjectKeyIdentifier(ski));
        req.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension([Url + "/ocsp"], null));
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
    }

    X509Certificate2 Make(X500DistinguishedName subject, X509KeyUsageFlags usage, string eku, bool user = false)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
        if (eku != null)
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(eku) }, true));
        req.CertificateExtensions.Add(Ski(req.PublicKey));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Root, true, false));
        req.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension([Url + "/ocsp"], null));
        if (user)
            req.CertificateExtensions.Add(TimeStampingAccess(Url + "/tsp"));
        // Positive and minimal, so every reader spells the serial number the same way.
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] = (byte)(serial[0] & 0x3F | 0x40);
        using var cert = req.Create(Root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2), serial);
        return X509CertificateLoader.LoadPkcs12(cert.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
    }

    /// <summary>subjectInfoAccess (1.3.6.1.5.5.7.1.11) with the time-stamping access method.</summary>
    static X509Extension TimeStampingAccess(string uri)
    {
        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        using (w.PushSequence())
        {
            w.WriteObjectIdentifier("1.3.6.1.5.5.7.48.3");
            w.WriteCharacterString(UniversalTagNumber.IA5String, uri, new Asn1Tag(TagClass.ContextSpecific, 6));
        }
        return new X509Extension("1.3.6.1.5.5.7.1.11", w.Encode(), false);
    }

    /// <summary>
    /// A signer's certificate and key, as a CA hands them out: CN, taxpayer number (SERIALNUMBER
    /// TINUA-…) and organisation code (organizationIdentifier NTRUA-…), naming this server's OCSP
    /// and TSA addresses.
    /// </summary>
    public X509Certificate2 Issue(string commonName, string drfo = null, string edrpou = null, string organization = null)
    {
        var b = new X500DistinguishedNameBuilder();
        b.AddCommonName(commonName);
        if (!string.IsNullOrEmpty(organization))
            b.AddOrganizationName(organization);
        if (!string.IsNullOrEmpty(drfo))
            b.Add("2.5.4.5", "TINUA-" + drfo, UniversalTagNumber.PrintableString);
        if (!string.IsNullOrEmpty(edrpou))
            b.Add("2.5.4.97", "NTRUA-" + edrpou, UniversalTagNumber.PrintableString);
        var cert = Make(b.Build(), X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, null, true);
        File.WriteAllBytes(Path.Combine(_issued, KeyId(cert) + ".cer"), cert.RawData);
        return cert;
    }

    public static string KeyId(X509Certificate2 cert) => cert.Extensions.OfType<X509SubjectKeyIdentifierExtension>().First().SubjectKeyIdentifier;

    /// <summary>A certificate this CA issued, by its subject key id.</summary>
    public X509Certificate2 FindIssued(string keyId)
    {
        var file = Path.Combine(_issued, keyId.ToUpperInvariant() + ".cer");
        return File.Exists(file) ? X509CertificateLoader.LoadCertificateFromFile(file) : null;
    }

    /// <summary>Whether a certificate with this serial number was issued here (or is one of the CA's own).</summary>
    public bool IsIssued(byte[] serial)
    {
        // Compared without leading zero bytes, which DER adds to a serial whose first bit is set.
        var hex = Convert.ToHexString(serial).TrimStart('0');
        return new[] { Root, Tsa, Ocsp }.Any(c => c.SerialNumber.TrimStart('0') == hex)
            || Directory.EnumerateFiles(_issued, "*.cer").Any(f => X509CertificateLoader.LoadCertificateFromFile(f).SerialNumber.TrimStart('0') == hex);
    }
}
