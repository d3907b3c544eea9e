// Stand-in for the LZMA SDK's SevenZip.Compression.LZMA.Decoder (not served as a package):
// hands on to SharpCompress's LZMA decoder, which has the same SetDecoderProperties/Code members.
namespace SevenZip.Compression.LZMA
{
    public class Decoder : SharpCompress.Compressors.LZMA.Decoder
    {
    }
}
