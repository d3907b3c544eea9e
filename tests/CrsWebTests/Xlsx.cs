/*
 * Builds an in-memory .xlsx package for the import tests. A dictionary of values is made for each
 * account, then a zip is written part by part: content types, package and workbook relationships,
 * and one worksheet per sheet name. Sheet index n ties together sheet{n+1}.xml, sheetId n+1 and
 * relationship id s{n+1}, so every list is built from the same sheets array in the same order.
 * Only the first sheet gets data rows; the others carry just their caption row.
 */
using System.IO.Compression;
using System.Security;
using System.Text;
using CrsWeb.Models.Doc;

namespace CrsWebTests;

/// <summary>
/// A minimal .xlsx in the import template: the three sheets ImportService reads, headed by the captions of
/// DocExcelImportHelper, with one individual account holder per row of the accounts sheet.
/// </summary>
public static class Xlsx
{
    /// <summary>
    /// count must not be negative, because Enumerable.Range throws then. With 0 the accounts sheet
    /// holds only its caption row. With withTin false the TIN cell is written empty.
    /// </summary>
    public static byte[] Accounts(int count, bool withTin = true)
    {
        string[] sheets = [DocExcelImportHelper.AccountReportSheetName, DocExcelImportHelper.ControllingPersonSheetName, DocExcelImportHelper.PaymentSheetName];
        // Keys are the field paths that GetCaptions maps captions to; a caption whose path has no
        // key here gets an empty cell. For i = 3 the account number ends in 00003 and the TIN is
        // 1234500003.
        var rows = Enumerable.Range(1, count).Select(i => new Dictionary<string, string>
        {
            ["AccountId"] = $"{i}", ["AccountNumber"] = $"UA2132231300000260072335{i:00000}", ["AccountNumberType"] = "OECD601",
            ["AccountBalance"] = "1000.50", ["AccountBalance.currCode"] = "UAH",
            ["AccountHolder.Individual.ResCountryCode"] = "UA", ["AccountHolder.Individual.TIN"] = withTin ? $"{1234500000 + i}" : "",
            ["AccountHolder.Individual.IssuedBy"] = "UA", ["AccountHolder.Individual.Name.nameType"] = "OECD202",
            ["AccountHolder.Individual.Name.FirstName"] = "Ivan", ["AccountHolder.Individual.Name.LastName"] = "Petrenko" + i,
            ["AccountHolder.Individual.Address.legalAddressType"] = "OECD302", ["AccountHolder.Individual.Address.CountryCode"] = "UA",
            ["AccountHolder.Individual.Address.AddressFree"] = "Kyiv, Khreshchatyk 1", ["AccountHolder.Individual.BirthInfo.BirthDate"] = "1980-05-01"
        }).ToList();
        using var ms = new MemoryStream();
        // The archive is disposed at the end of this block, before ms.ToArray, so its central
        // directory is written. MemoryStream.ToArray still works after the archive has closed the
        // stream.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        {
            // Disposing the writer closes the entry stream, which Create mode requires before the
            // next CreateEntry. The encoding writes no byte order mark.
            void Add(string name, string xml) { using var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)); w.Write(xml); }
            const string ns = "http://schemas.openxmlformats.org/";
            Add("[Content_Types].xml", $"<Types xmlns=\"{ns}package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                + string.Concat(sheets.Select((_, n) => $"<Override PartName=\"/xl/worksheets/sheet{n + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>")) + "</Types>");
            Add("_rels/.rels", $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{ns}officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            // Sheet names are escaped because captions may contain XML special characters. The
            // r:id here must equal the Id written for the same index in workbook.xml.rels.
            Add("xl/workbook.xml", $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets>"
                + string.Concat(sheets.Select((s, n) => $"<sheet name=\"{SecurityElement.Escape(s)}\" sheetId=\"{n + 1}\" r:id=\"s{n + 1}\"/>")) + "</sheets></workbook>");
            Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{ns}package/2006/relationships\">"
                + string.Concat(sheets.Select((_, n) => $"<Relationship Id=\"s{n + 1}\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{n + 1}.xml\"/>")) + "</Relationships>");
            for (var n = 0; n < sheets.Length; n++)
            {
                var captions = DocExcelImportHelper.GetCaptions(sheets[n]);
                var lines = new List<IEnumerable<string>> { captions.Select(c => c.Key) };
                // Each data row lists its values in caption order, so cells line up under their
                // headers by position alone.
                if (n == 0) lines.AddRange(rows.Select(r => captions.Select(c => r.GetValueOrDefault(c.Value, ""))));
                Add($"xl/worksheets/sheet{n + 1}.xml", $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>"
                    + string.Concat(lines.Select(l => "<row>" + string.Concat(l.Select(v => $"<c t=\"inlineStr\"><is><t>{SecurityElement.Escape(v)}</t></is></c>")) + "</row>"))
                    + "</sheetData></worksheet>");
            }
        }
        return ms.ToArray();
    }
}
