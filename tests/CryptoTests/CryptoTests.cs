/*
 * Exercises the Crypto service and PackedXml with throwaway RSA keys. MakeKey creates self-signed
 * certificates with their PFX, and Open loads them back through OpenSecretKey. Each test then
 * signs, encrypts or inspects with the loaded keys. Signer and Other are static, so their keys are
 * generated once and shared by every test. Every PFX is protected with Pwd.
 */
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using CryptoPackedXml;
using CryptoServices;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

public class CryptoTests
{
    const string Pwd = "secret";
    static readonly byte[] Data = Encoding.UTF8.GetBytes("<DECLAR>report body</DECLAR>");

    /// <summary>
    /// Certificate storage is turned off in the configuration; the other two dependencies are
    /// passed as null.
    /// </summary>
    static readonly Crypto Crypto = new Crypto(NullLogger<Crypto>.Instance, Options.Create(new CryptoServices.CryptoConfig { CertStorage = false }), null, null);

    /// <summary>A self-signed RSA certificate and its PFX; extensions are added to the certificate.</summary>
    static (byte[] cert, byte[] pfx) MakeKey(string subject, params X509Extension[] extensions)
    {
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment, false));
        foreach (var e in extensions)
            req.CertificateExtensions.Add(e);
        // Validity starts a day back, so the certificate is already valid when used at once, and
        // it lasts a year.
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // RawData is the bare DER certificate; the PKCS#12 export also carries the private key,
        // protected by Pwd.
        return (cert.RawData, cert.Export(X509ContentType.Pkcs12, Pwd));
    }

    static readonly (byte[] cert, byte[] pfx) Signer = MakeKey("CN=Петренко Петро, SERIALNUMBER=TINUA-1234567890");
    static readonly (byte[] cert, byte[] pfx) Other = MakeKey("CN=Other");

    /// <summary>
    /// Fails the test with the service's message if the key does not open, and Single also fails
    /// unless exactly one key is returned.
    /// </summary>
    static CryptoSecretKey Open((byte[] cert, byte[] pfx) k)
    {
        var r = Crypto.OpenSecretKey(k.pfx, ".pfx", Pwd);
        Assert.True(r.IsSuccess, r.Message);
        return r.Keys.Single();
    }

    [Fact]
    public void LargeBufferSurvivesPackingAndSmallIsLeftAlone()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Ten bytes past the threshold, cycling through 97 values, so the buffer is long enough to
        // be packed and repetitive enough to shrink.
        var big = Enumerable.Range(0, PackedXml.MAX_LENGTH_NOT_PACK_BUFF + 10).Select(i => (byte)(i % 97)).ToArray();
        var packed = PackedXml.PackSignBuffIfNeeded(big);
        Assert.True(packed.Length < big.Length);
        Assert.Equal(big, PackedXml.UnPackSignBuffIfNeeded(packed));
        // A buffer under the threshold comes back as the same instance, not a copy.
        Assert.Same(Data, PackedXml.PackSignBuffIfNeeded(Data));
    }

    [Fact]
    public async Task SignedBufferVerifiesAndNamesSigner()
    {
        var key = Open(Signer);
        var signed = await Crypto.DfsSign(Data, key.Cert, key.Key, Pwd);
        Assert.True(signed.IsSuccess, signed.Message);

        var check = Crypto.DfsCheckSign(signed.Data, out _, out var info, out var content);
        Assert.True(check.IsSuccess, check.Message);
        Assert.Equal(Data, content);
        // The common name is taken from CN alone, without the SERIALNUMBER part of the subject.
        Assert.Equal("Петренко Петро", info.subject.commonName);

        var cades = await Crypto.CadesSign(Data, key.Cert, key.Key, Pwd);
        Assert.True(Crypto.CadesCheckSign(cades.Data, out var certs, out _, out content).IsSuccess);
        Assert.Equal(Data, content);
        // The CAdES check returns exactly one certificate, byte for byte the signer's.
        Assert.Equal(key.Cert, certs.Single());
    }

    [Fact]
    public async Task TamperedBufferIsRefused()
    {
        var key = Open(Signer);
        var signed = (await Crypto.DfsSign(Data, key.Cert, key.Key, Pwd)).Data;
        // Finds the report body inside the signed bytes, where it is carried unchanged, and flips
        // the lowest bit of its third byte.
        var at = signed.AsSpan().IndexOf(Data);
        signed[at + 2] ^= 1;
        // The damaged buffer must be refused with the bad-signature code in particular, not just
        // any failure.
        Assert.Equal(CPReturnCodes.USC_BAD_SIGN, Crypto.DfsCheckSign(signed, out _, out CSPLibNET.UACertificateInfo _, out _).Code);
    }

    [Fact]
    public void EncryptedDataOpensOnlyWithRecipientKey()
    {
        var sender = Open(Signer);
        var recipient = Open(Other);
        var env = Crypto.CadesEncrypt(Data, sender.Cert, sender.Key, Pwd, new[] { recipient.Cert });
        Assert.True(env.IsSuccess, env.Message);

        Assert.True(Crypto.GetCryptInfo(env.Data, out var recipients).IsSuccess);
        // The envelope's single recipient entry must match the recipient certificate's parsed
        // info.
        Assert.True(Crypto.IsCryptCert(recipients.Single(), Crypto.GetCertificateInfo(recipient.Cert).Info));

        var dec = Crypto.CadesDecrypt(env.Data, recipient.Cert, recipient.Key, Pwd);
        Assert.True(dec.IsSuccess, dec.Message);
        Assert.Equal(Data, dec.Data);
        // Decryption also returns the sender's certificate.
        Assert.Equal(sender.Cert, dec.CryptCert);

        // Only the recipient was listed, so the sender cannot open the envelope, and the
        // recipient's certificate paired with the wrong private key fails too.
        Assert.False(Crypto.CadesDecrypt(env.Data, sender.Cert, sender.Key, Pwd).IsSuccess);
        Assert.False(Crypto.CadesDecrypt(env.Data, recipient.Cert, sender.Key, Pwd).IsSuccess);
    }

    [Fact]
    public void WrongPasswordDoesNotOpenKey()
    {
        Assert.Equal(CPReturnCodes.USC_BAD_PASSWORD, Crypto.OpenSecretKey(Signer.pfx, ".pfx", "wrong").Code);
    }

    [Fact]
    public void CertificateInfoReadsEdrpouAndDrfo()
    {
        // subjectDirectoryAttributes with the EDRPOU code; DRFO comes from SERIALNUMBER "TINUA-...".
        var w = new AsnWriter(AsnEncodingRules.DER);
        // An outer SEQUENCE holding one attribute: its OID followed by a SET with the code as a
        // PrintableString.
        using (w.PushSequence())
        using (w.PushSequence())
        {
            w.WriteObjectIdentifier("1.2.804.2.1.1.1.11.1.4.2.1");
            using (w.PushSetOf())
                w.WriteCharacterString(UniversalTagNumber.PrintableString, "12345678");
        }
        var cert = MakeKey("CN=ТОВ Тест, SERIALNUMBER=TINUA-1234567890", new X509Extension("2.5.29.9", w.Encode(), false)).cert;

        var info = Crypto.GetCertificateInfo(cert).Info;
        Assert.Equal("12345678", info.subject.EDRPOU);
        // Only the digits after the TINUA- prefix are expected as DRFO.
        Assert.Equal("1234567890", info.subject.DRFO);
    }
}
