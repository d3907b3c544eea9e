// Stands in for Sylvan.Data.Excel (not served): the Excel reader members the web application's
// import calls, handing on to the ExcelDataReader package. The first row of a worksheet holds
// the column names; Read() then walks the data rows.
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Edr = global::ExcelDataReader;

namespace Sylvan.Data.Excel;

/// <summary>Kind of workbook file: Excel = .xls (binary), ExcelXml = .xlsx (Open XML).</summary>
public enum ExcelWorkbookType
{
    Excel,
    ExcelXml
}

/// <summary>What to do with cells holding a formula error.</summary>
public enum FormulaErrorHandling
{
    ConvertToBlank
}

public class ExcelDataReaderOptions
{
    public FormulaErrorHandling FormulaErrorHandling { get; set; }
}

public sealed class ExcelDataReader : IDisposable
{
    static ExcelDataReader()
    {
        // .xls workbooks carry text in legacy code pages.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    private readonly Edr.IExcelDataReader _reader;
    private string[] _names = [];

    private ExcelDataReader(Edr.IExcelDataReader reader)
    {
        _reader = reader;
        ReadHeader();
    }

    /// <summary>
    /// Opens a workbook positioned on its first worksheet. Cells holding a formula error read as
    /// blank (ExcelDataReader gives no value for them), which is what ConvertToBlank asks for.
    /// </summary>
    public static ExcelDataReader Create(Stream stream, ExcelWorkbookType workbookType, ExcelDataReaderOptions options = null)
    {
        var reader = workbookType == ExcelWorkbookType.Excel
            ? Edr.ExcelReaderFactory.CreateBinaryReader(stream)
            : Edr.ExcelReaderFactory.CreateOpenXmlReader(stream);
        return new ExcelDataReader(reader);
    }

    /// <summary>
    /// Moves to the worksheet with the given name and reads its header row.
    /// </summary>
    public bool TryOpenWorksheet(string name)
    {
        _reader.Reset();
        do
        {
            if (string.Equals(_reader.Name, name, StringComparison.Ordinal))
            {
                ReadHeader();
                return true;
            }
        } while (_reader.NextResult());
        return false;
    }

    /// <summary>Columns of the current worksheet, named by its header row.</summary>
    public ReadOnlyCollection<DbColumn> GetColumnSchema()
        => _names.Select((n, i) => (DbColumn)new ExcelColumn(n, i)).ToList().AsReadOnly();

    public int FieldCount => _names.Length;

    public bool Read() => _reader.Read();

    public string GetString(int ordinal)
        => ordinal < _reader.FieldCount ? CellText(_reader.GetValue(ordinal)) : string.Empty;

    public void Dispose() => _reader.Dispose();

    private void ReadHeader()
    {
        var names = new List<string>();
        if (_reader.Read())
        {
            for (var i = 0; i < _reader.FieldCount; i++)
                names.Add(CellText(_reader.GetValue(i)));
            // Empty cells after the last named column are no columns.
            while (names.Count > 0 && names[^1].Length == 0)
                names.RemoveAt(names.Count - 1);
        }
        _names = names.ToArray();
    }

    private static string CellText(object value) => value switch
    {
        null => string.Empty,
        double d when d == Math.Floor(d) && Math.Abs(d) < 9e15 => ((long)d).ToString(CultureInfo.InvariantCulture),
        DateTime dt => dt.ToString("s", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    private sealed class ExcelColumn : DbColumn
    {
        public ExcelColumn(string name, int ordinal)
        {
            ColumnName = name;
            ColumnOrdinal = ordinal;
            DataType = typeof(string);
        }
    }
}
