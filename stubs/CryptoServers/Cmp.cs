// Stand-in for the CA's CMP server as the crypto library's own framing carries it (the framing is
// the CSPLibNET stand-in's): a request names up to two key ids; the reply holds the certificates
// the test CA issued for them, in a certificates-only CMS SignedData.
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using System.Text;

namespace CryptoServers;

public static class Cmp
{
    static readonly byte[] Tag = Encoding.ASCII.GetBytes("CMPMSG\0");
    const int Header = 16, KeyIdLength = 32, SignedData = 1;

    public static byte[] Reply(TestCa ca, byte[] request)
    {
        var body = Unframe(request);
        if (body == null || body.Length < Header + 2 * KeyIdLength)
            return null;
        var certs = new List<Org.BouncyCastle.X509.X509Certificate>();
        for (int i = 0; i < 2; i++)
        {
            var id = body.AsSpan(Header + i * KeyIdLength, KeyIdLength);
            if (id.IndexOfAnyExcept((byte)0) < 0)
                continue;
            var cert = ca.FindIssued(Convert.ToHexString(id));
            if (cert != null)
                certs.Add(new Org.BouncyCastle.X509.X509Certificate(cert.RawData));
        }
        var reply = new byte[8];
        BitConverter.GetBytes(SignedData).CopyTo(reply, 4);
        if (certs.Count > 0)
        {
            var gen = new CmsSignedDataGenerator();
            gen.AddCertificates(CollectionUtilities.CreateStore(certs));
            reply = reply.Concat(gen.Generate(new CmsProcessableByteArray([]), false).GetEncoded()).ToArray();
        }
        return Tag.Concat(BitConverter.GetBytes(reply.Length)).Concat(reply).ToArray();
    }

    static byte[] Unframe(byte[] msg)
    {
        if (msg == null || msg.Length < Tag.Length + 4 || !msg.AsSpan(0, Tag.Length).SequenceEqual(Tag))
            return null;
        var len = BitConverter.ToInt32(msg, Tag.Length);
        return len < 0 || len > msg.Length - Tag.Length - 4 ? null : msg.AsSpan(Tag.Length + 4, len).ToArray();
    }
}
