namespace CryptoPackedXml
{
    using System.IO;
    using System.Text;

    using SharpCompress.Compressors.LZMA;

    public static partial class PackedXml
    {
        /// <summary>
        /// Writes the form UnPackXML reads: "PACKED_XML\0", the unpacked length, a 14-byte header,
        /// the raw LZMA stream (properties 5D 00 00 80 00) and a 26-byte trailer of version 0.
        /// </summary>
        public static bool PackXML(Stream stream, ref MemoryStream pack_buff)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            if (data.Length == 0)
                return false;

            pack_buff = new MemoryStream();
            pack_buff.Write(Encoding.GetEncoding("windows-1251").GetBytes(PACKED_XML));
            pack_buff.Write(System.BitConverter.GetBytes((int)data.Length));
            pack_buff.Write(new byte[14]);

            using (var lzma = new LzmaStream(new LzmaEncoderProperties(false, 1 << 23), false, pack_buff))
            {
                data.Position = 0;
                data.CopyTo(lzma);
            }

            pack_buff.Write(new byte[26]);
            pack_buff.Seek(0, SeekOrigin.Begin);
            return true;
        }
    }
}
