/*
 * Decides whether uploaded content belongs to one of a set of allowed file kinds by walking a
 * static table of formats in order. Each entry pairs a kind with its extensions, zero or more
 * 4-byte little-endian header signatures and an optional content validator. A candidate passes
 * when its kind is allowed, its signature matches (or the entry lists none) and its validator, if
 * present, accepts the stream. The stream overload also requires the file name's extension to be
 * in the entry, while the byte-array overload skips that check. Validators read from the stream's
 * start, so callers position it at zero first, and GetAllowedFileExtensions reads the same table
 * to list extensions for messages.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Xml;

using Microsoft.AspNetCore.Http;

namespace ComponentsCommon.Validation.FileTypes;

/// <summary>
/// Determines if a file matches a set of allowed file types based on its extension and binary header signature.
/// </summary>
public static class FileTypeDetector
{
    /// <summary>
    /// Returns a comma-separated string of allowed file extensions for the specified file types.
    /// </summary>
    public static string GetAllowedFileExtensions(FileTypeKind[] types)
    {
        // The set collapses duplicates, so passing the same kind twice lists its extensions once.
        HashSet<string> exts = [];
        for (int i = 0; i < FileTypeRegistry.All.Length; i++)
        {
            ref FileTypeFormat format = ref FileTypeRegistry.All[i];
            foreach (FileTypeKind t in types)
            {
                if (format.Kind != t)
                {
                    continue;
                }

                foreach (string e in format.Extensions)
                {
                    _ = exts.Add(e);
                }
            }
        }
        // For Jpeg and Pdf the set holds .jpg, .jpeg and .pdf, joined by commas with no spaces.
        return string.Join(",", exts);
    }

    /// <summary>
    /// Validates that the specified byte array matches one of the allowed file types.
    /// </summary>
    public static bool IsFileType(byte[] data, FileTypeKind[] allowed)
    {
        // Fewer than four bytes cannot form a signature, so short or null input is rejected before
        // any table lookup.
        if (data == null || data.Length < 4)
        {
            return false;
        }

        ReadOnlySpan<byte> header = data;
        // Little-endian reading reverses byte order, so file bytes 0xD0 0xCF 0x11 0xE0 become
        // 0xE011CFD0, the form the registry stores.
        uint sig = BinaryPrimitives.ReadUInt32LittleEndian(header);

        HashSet<FileTypeKind> allowedSet = [.. allowed];

        // The first entry that passes ends the search; without an extension check, Xls and Doc
        // share a signature, so either allowed kind accepts both.
        for (int i = 0; i < FileTypeRegistry.All.Length; i++)
        {
            ref FileTypeFormat format = ref FileTypeRegistry.All[i];

            if (!allowedSet.Contains(format.Kind))
            {
                continue;
            }

            if (!MatchSignature(sig, format.Signatures))
            {
                continue;
            }

            if (format.Validator is not null)
            {
                using MemoryStream ms = new(data, writable: false);
                if (!format.Validator(ms, header))
                {
                    continue;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Validates that the specified <see cref="IFormFile"/> matches one of the allowed file types.
    /// </summary>
    public static bool IsFileType(IFormFile file, FileTypeKind[] allowed)
    {
        using Stream stream = file.OpenReadStream();
        // The upload stream is disposed once the check returns, and the original file name
        // supplies the extension for matching.
        return IsFileType(stream, file.FileName, allowed);
    }

    /// <summary>
    /// Validates that the specified <see cref="Stream"/> contains data matching one of the allowed file types.
    /// </summary>
    public static bool IsFileType(Stream stream, string fileName, FileTypeKind[] allowed)
    {
        // Eight bytes are requested so the PNG check can see its full signature; at least four
        // must arrive to build the signature.
        Span<byte> header = stackalloc byte[8];
        if (stream.Read(header) < 4)
        {
            return false;
        }

        uint sig = BinaryPrimitives.ReadUInt32LittleEndian(header);

        HashSet<FileTypeKind> allowedSet = [.. allowed];
        // GetExtension keeps the dot and lower-casing matches the lower-case table, so "A.PDF"
        // gives ".pdf" and a name with no extension gives "", which no entry contains.
        string ext = Path.GetExtension(fileName).ToLowerInvariant();

        for (int i = 0; i < FileTypeRegistry.All.Length; i++)
        {
            ref FileTypeFormat format = ref FileTypeRegistry.All[i];

            if (!allowedSet.Contains(format.Kind))
            {
                continue;
            }

            if (!format.Extensions.Contains(ext))
            {
                continue;
            }

            if (!MatchSignature(sig, format.Signatures))
            {
                continue;
            }

            if (format.Validator is not null)
            {
                // Reading the header advanced the stream, so it is rewound for validators that
                // read from the first byte.
                stream.Position = 0;
                if (!format.Validator(stream, header))
                {
                    continue;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether the given 4-byte little-endian signature matches any of the provided file signatures.
    /// </summary>
    private static bool MatchSignature(uint sig, uint[] signatures)
    {
        // An empty signature list means the entry relies only on its validator, as the text and
        // image formats do.
        if (signatures.Length == 0)
        {
            return true;
        }

        for (int j = 0; j < signatures.Length; j++)
        {
            if (signatures[j] == sig)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Represents an immutable file format entry with its associated kind, file extensions, binary signatures, and validation function.
/// </summary>
internal readonly struct FileTypeFormat(
    FileTypeKind kind,
    HashSet<string> extensions,
    uint[] signatures,
    Func<Stream, ReadOnlySpan<byte>, bool>? validator = null)
{
    public FileTypeKind Kind { get; } = kind;
    public HashSet<string> Extensions { get; } = extensions;
    public uint[] Signatures { get; } = signatures;
    public Func<Stream, ReadOnlySpan<byte>, bool>? Validator { get; } = validator;
}

/// <summary>
/// Central registry of all supported file format definitions used to identify file types by extension and header signature.
/// </summary>
internal static class FileTypeRegistry
{
    /// <summary>
    /// Entries are tried in this order; the Xlsx, Docx and Zip entries share a signature and are
    /// told apart only by extension or by the archive-content validators.
    /// </summary>
    public static readonly FileTypeFormat[] All =
    [
        new(FileTypeKind.Xls, [".xls"], [0xE0_11_CF_D0]),
        new(FileTypeKind.Xlsx, [".xlsx"], [0x04_03_4B_50], FileTypeValidators.Xlsx),
        new(FileTypeKind.Doc, [".doc"], [0xE0_11_CF_D0]),
        new(FileTypeKind.Docx,  [".docx"], [0x04_03_4B_50], FileTypeValidators.Docx),
        new(FileTypeKind.Zip, [".zip"], [0x04_03_4B_50, 0x06_05_4B_50, 0x02_01_4B_50, 0x08_07_4B_50]),
        new(FileTypeKind.Pdf, [".pdf"], [0x46_44_50_25]),
        new(FileTypeKind.Xml, [".xml"], [], FileTypeValidators.Xml),
        new(FileTypeKind.Png, [".png"], [], FileTypeValidators.Png),
        new(FileTypeKind.Jpeg, [".jpg", ".jpeg"], [], FileTypeValidators.Jpeg),
        new(FileTypeKind.Csv, [".csv"], [], FileTypeValidators.Csv),
        new(FileTypeKind.Json, [".json"], [], FileTypeValidators.Json),
        new(FileTypeKind.Rtf, [".rtf"], [], FileTypeValidators.Rtf),
        new(FileTypeKind.Txt, [".txt"], [], FileTypeValidators.Txt),
        new(FileTypeKind.Dbf, [".dbf"], [], FileTypeValidators.Dbf)
    ];
}

/// <summary>
/// Provides format-specific validation functions that verify file content integrity beyond header signatures alone.
/// </summary>
internal static class FileTypeValidators
{
    /// <summary>
    /// Accepts only archives that hold this entry, compared case-insensitively.
    /// </summary>
    public static bool Xlsx(Stream stream, ReadOnlySpan<byte> _) => ZipContains(stream, "xl/workbook.xml");

    public static bool Docx(Stream stream, ReadOnlySpan<byte> _) => ZipContains(stream, "word/document.xml");

    public static bool Xml(Stream stream, ReadOnlySpan<byte> _)
    {
        // Only the first 64 bytes are examined before parsing; a UTF-8 BOM and leading whitespace
        // are skipped and the next byte must be '<'.
        Span<byte> h = stackalloc byte[64];
        int n = stream.Read(h);
        if (n == 0)
        {
            return false;
        }

        int i = 0;
        if (n >= 3 && h[0] == 0xEF && h[1] == 0xBB && h[2] == 0xBF)
        {
            i = 3;
        }

        while (i < n && char.IsWhiteSpace((char)h[i]))
        {
            i++;
        }

        if (i >= n || h[i] != '<') return false;

        // Rewinds so the parser starts at the first byte rather than after the 64-byte probe.
        if (stream.CanSeek) stream.Position = 0;

        // DTDs are refused, external resolution is off, size and entity expansion are capped, and
        // CloseInput false leaves the caller's stream open.
        XmlReaderSettings settings = new()
        {
            ConformanceLevel = ConformanceLevel.Document,
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = 5 * 1024 * 1024,
            MaxCharactersFromEntities = 1024,
            IgnoreComments = true,
            IgnoreWhitespace = true,
            CloseInput = false
        };

        try
        {
            using XmlReader r = XmlReader.Create(stream, settings);
            // Returns at the first element node, so only the prolog and the root start tag need to
            // parse.
            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.Element)
                {
                    return true;
                }
            }
        }
        catch
        {
            // Any reader exception, such as one raised for a prohibited DTD, counts as not XML.
            return false;
        }

        return false;
    }

    /// <summary>
    /// Checks only the first three header bytes; the stream is not read.
    /// </summary>
    public static bool Jpeg(Stream _, ReadOnlySpan<byte> header) =>
        header.Length >= 3 && header[0] == 0xFF && header[1] == 0xD8 && header[2] == 0xFF;

    /// <summary>
    /// Requires all eight header bytes, which is why the stream overload reads an 8-byte header.
    /// </summary>
    public static bool Png(Stream _, ReadOnlySpan<byte> h) =>
        h.Length >= 8 && h[0] == 0x89 && h[1] == 0x50 && h[2] == 0x4E && h[3] == 0x47 &&
        h[4] == 0x0D && h[5] == 0x0A && h[6] == 0x1A && h[7] == 0x0A;

    public static bool Csv(Stream stream, ReadOnlySpan<byte> _)
    {
        using StreamReader reader = new(stream, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true);

        // Only the first two lines are read; later rows are never checked.
        string? first = reader.ReadLine();
        string? second = reader.ReadLine();

        if (string.IsNullOrWhiteSpace(first))
        {
            return false;
        }

        // Detect delimiter
        char delimiter = DetectDelimiter(first);
        if (delimiter == '\0')
        {
            return false;
        }

        // At least two columns are needed, so "name,age" passes and "name" alone fails.
        int columnCount = CountColumns(first, delimiter);
        if (columnCount < 2)
        {
            return false;
        }

        // A second line, when present, must split into the same count: "a,b,c" followed by "1,2"
        // fails.
        if (second is not null)
        {
            int secondColumns = CountColumns(second, delimiter);

            if (secondColumns != columnCount)
            {
                return false;
            }
        }

        return true;
    }

    static char DetectDelimiter(string line)
    {
        // Comma outranks semicolon and tab, so "a;b,c" is split on commas.
        if (line.Contains(',')) return ',';
        if (line.Contains(';')) return ';';
        if (line.Contains('\t')) return '\t';
        return '\0';
    }

    static int CountColumns(string line, char delimiter)
    {
        // StringSplitOptions.None keeps empty fields, so "a,,b" counts 3 and delimiters inside
        // quotes are counted too.
        return line.Split(delimiter, StringSplitOptions.None).Length;
    }

    public static bool Json(Stream stream, ReadOnlySpan<byte> _)
    {
        Span<byte> h = stackalloc byte[32];
        int n = stream.Read(h);

        // After an optional UTF-8 BOM, the first non-whitespace byte within 32 must be '{' or '[';
        // 32 whitespace bytes give false.
        int start = (n >= 3 && h[0] == 0xEF && h[1] == 0xBB && h[2] == 0xBF) ? 3 : 0;
        for (int i = start; i < n; i++)
        {
            byte b = h[i];

            if (b == '{' || b == '[')
            {
                return true;
            }

            if (!char.IsWhiteSpace((char)b))
            {
                return false;
            }
        }

        return false;
    }

    public static bool Rtf(Stream stream, ReadOnlySpan<byte> _)
    {
        Span<byte> h = stackalloc byte[32];
        int n = stream.Read(h);
        if (n < 5)
        {
            return false;
        }

        int i = 0;
        if (n >= 3 && h[0] == 0xEF && h[1] == 0xBB && h[2] == 0xBF)
        {
            i = 3;
        }

        // The five-byte sequence "{\rtf" may begin anywhere in the first 32 bytes, not only at the
        // start.
        for (; i <= n - 5; i++)
        {
            if (h[i] == (byte)'{' &&
                h[i + 1] == (byte)'\\' &&
                h[i + 2] == (byte)'r' &&
                h[i + 3] == (byte)'t' &&
                h[i + 4] == (byte)'f')
            {
                return true;
            }
        }

        return false;
    }

    public static bool Txt(Stream stream, ReadOnlySpan<byte> _)
    {
        Span<byte> h = stackalloc byte[512];
        int n = stream.Read(h);
        if (n == 0)
        {
            return false;
        }

        int i = 0;
        if (n >= 3 && h[0] == 0xEF && h[1] == 0xBB && h[2] == 0xBF)
        {
            i = 3;
        }

        // A UTF-16 byte-order mark accepts the file at once, without checking any bytes.
        if (n >= 2 && h[0] == 0xFF && h[1] == 0xFE)
        {
            return true;
        }

        if (n >= 2 && h[0] == 0xFE && h[1] == 0xFF)
        {
            return true;
        }

        // Tab, LF, CR, printable ASCII and any byte of 128 or more are allowed; any other control
        // byte, such as 0, rejects. Only the first 512 bytes are scanned.
        for (; i < n; i++)
        {
            byte b = h[i];
            if (b == 9 || b == 10 || b == 13)
            {
                continue;
            }

            if (b >= 32 && b <= 126)
            {
                continue;
            }

            if (b >= 128)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool Dbf(Stream stream, ReadOnlySpan<byte> _)
    {
        Span<byte> h = stackalloc byte[32];
        int n = stream.Read(h);
        // The full 32-byte header is required; the version byte must be in the listed set, month
        // 1–12 and day 1–31, while byte 1 is not checked.
        if (n < 32)
        {
            return false;
        }

        byte version = h[0];

        if (version is not 0x02
            and not 0x03
            and not 0x04
            and not 0x30
            and not 0x31)
        {
            return false;
        }

        byte month = h[2];
        byte day = h[3];
        if (month is < 1 or > 12)
        {
            return false;
        }

        if (day is < 1 or > 31)
        {
            return false;
        }

        // Offsets 4, 8 and 10 hold the record count, header length and record length, read
        // little-endian and range-checked in turn.
        int recordsCount = BinaryPrimitives.ReadInt32LittleEndian(h.Slice(4, 4));
        if (recordsCount < 0)
        {
            return false;
        }

        short headerLength = BinaryPrimitives.ReadInt16LittleEndian(h.Slice(8, 2));
        if (headerLength < 32)
        {
            return false;
        }

        short recordLength = BinaryPrimitives.ReadInt16LittleEndian(h.Slice(10, 2));
        if (recordLength <= 0)
        {
            return false;
        }

        return true;
    }

    private static bool ZipContains(Stream stream, string entry)
    {
        try
        {
            using ZipArchive z = new(stream, ZipArchiveMode.Read, leaveOpen: true);
            foreach (ZipArchiveEntry e in z.Entries)
            {
                if (e.FullName.Equals(entry, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        catch { }
        return false;
    }
}
