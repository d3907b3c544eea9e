/*
 * Converts byte buffers to and from a packed container. The container is an 11-byte "PACKED_XML\0"
 * marker, an Int32 unpacked length, and an LZMA payload. UnPackXML checks the marker and reads the
 * length. It then restores the payload in place, using EncodeV1 or ptree depending on the value
 * GetVer derives from the payload's tail, and LZMA-decodes it from offset 14. The public
 * *SignBuffIfNeeded wrappers never throw. On any failure or unmatched marker, they return the
 * caller's array unchanged.
 */
namespace CryptoPackedXml
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    using SevenZip.Compression.LZMA;

    public static partial class PackedXml
    {

        public const string PACKED_XML = "PACKED_XML\0";
        /// <summary>
        /// Size threshold (10 MiB) at or above which PackSignBuffIfNeeded attempts packing.
        /// </summary>
        public const int MAX_LENGTH_NOT_PACK_BUFF = 10 * 1024 * 1024;
        private static readonly byte[] XOR_DATA = new byte[]
                        {0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                         0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                         0x00, 0x00, 0x00, 0x00 };

        public static byte[] PackSignBuffIfNeeded(byte[] inBuff)
        {
            byte[] resBuf;
            
            // Buffers below the threshold are returned as the same array, not a copy.
            if (inBuff.Length >= MAX_LENGTH_NOT_PACK_BUFF)
            {
                try
                {
                    using (var ms = new MemoryStream(inBuff))
                    {
                        var packedBuf = new MemoryStream();
                        var res = PackedXml.PackXML(ms, ref packedBuf);
                        // When PackXML reports failure, the unpacked input is kept instead of a
                        // partial result.
                        if (res)
                            resBuf = packedBuf.ToArray();
                        else
                            resBuf = inBuff;

                        packedBuf.Dispose();
                    }

                }
                catch (Exception )
                {
                    resBuf = inBuff;
                }
            }
            else
            {
                resBuf = inBuff;
            }

            return resBuf;
        }

        public static byte[] UnPackSignBuffIfNeeded(byte[] inBuff)
        {
            byte[] resBuf;


            // Any input is attempted, since UnPackXML rejects data without the marker by returning
            // false. Short or malformed data that throws is caught below.
            try
            {
                using (var ms = new MemoryStream(inBuff))
                {
                    var unpackBuf = new MemoryStream();
                    var res = PackedXml.UnPackXML(ms, ref unpackBuf);
                    if (res)
                        resBuf = unpackBuf.ToArray();
                    else
                        resBuf = inBuff;


                    unpackBuf.Dispose();
                }

            }
            catch (Exception)
            {
                resBuf = inBuff;
            }

            return resBuf;
        }

        /// <summary>
        /// Reads little-endian 16-bit values from the last two bytes and from the two bytes 24 back
        /// from the end, and XORs them. pBuf needs at least 25 bytes or indexing throws.
        /// </summary>
        static bool GetVer(byte[] pBuf, out short pVer)
        {
            var lResVer = (short)(pBuf[pBuf.Length - 1] << 8);
            lResVer |= pBuf[pBuf.Length - 2];

            var lSignVer = (short)(pBuf[pBuf.Length - 10 - 1 - 2 - 10 - 1] << 8);
            lSignVer |= pBuf[pBuf.Length - 10 - 1 - 2 - 10 - 2];

            pVer = (short)(lResVer ^ lSignVer);

            return true;
        }

        /// <summary>
        /// Unmasks the first iHalf bytes in place. Example: a 113-byte payload gives d = 100 and
        /// iHalf = 50. Bytes 0..49 are XORed with bytes 50..99 and with the byte at index 110.
        /// </summary>
        private static void EncodeV1(byte[] pBuf)
        {
            var numcheck = pBuf[pBuf.Length - 1 - 2];
            var d = pBuf.Length - 10 - 1 - 2;

            // Caps the masked span at 512 bytes for large payloads.
            if (d > 1024)
                d = 1024;

            var iHalf = d / 2;

            var encBuf = pBuf;
            var signData = pBuf.Skip(pBuf.Length - 10 - 1 - 2 - iHalf).ToArray();

            for (var x = 0; x < iHalf; x++)
                    encBuf[x] ^= (byte)(signData[x] ^ numcheck);
            
        }

        /// <summary>
        /// XORs at most the first 160 bytes with XOR_DATA, repeating it cyclically.
        /// </summary>
        private static void ptree(byte[] pBuffer, int pSize)
        {
            var l = (byte)(pSize > 160 ? 160 : pSize);
            for (byte i = 0; i < l; i++)
                pBuffer[i] = (byte)(pBuffer[i] ^ XOR_DATA[i % XOR_DATA.Length]);
        }

        public static bool UnPackXML(Stream stream, ref MemoryStream unpack_buff)
        {
            var sign = new byte[PACKED_XML.Length];

            var lRes = stream.Read(sign, 0, sign.Length);

            if (lRes != sign.Length)
                return false;

            if (Encoding.GetEncoding("windows-1251").GetString(sign) != PACKED_XML)
                return false;

            var binRead = new BinaryReader(stream);

            // Expected unpacked size, later passed to the decoder as the output length.
            var Length = binRead.ReadInt32();

            // Everything after the marker and length field is treated as payload.
            sign = new byte[stream.Length - sign.Length - 4];
            stream.Read(sign, 0, sign.Length);

            if (GetVer(sign, out var ver) && (ver == 1 || ver == 239))
            {
                EncodeV1(sign);
            }
            else
            {
                ptree(sign, sign.Length);
            }

            var decode = new MemoryStream(sign);

            // The first 14 payload bytes are skipped, and the decoder input size is reduced to
            // match.
            decode.Seek(14, SeekOrigin.Begin);
            
            var decoder = new SevenZip.Compression.LZMA.Decoder();
            var pProperties = new byte[] { 0x5d, 0x00, 0x00, 0x80, 0x00 };

            decoder.SetDecoderProperties(pProperties);

            unpack_buff = new MemoryStream();
            decoder.Code(decode, unpack_buff, sign.Length - 14, Length, null);
 
            // An empty result counts as failure, so callers fall back to the original buffer.
            if (unpack_buff.Length <= 0)
                return false;

            // Rewinds the result so callers can read it from the start.
            unpack_buff.Seek(0, SeekOrigin.Begin);
            return true;
        }
    }
}
