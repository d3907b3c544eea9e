using ComponentsCommon.Services.RefBook;

namespace Components.HtmlHelpers;

/// <summary>
/// Parameters of a dictionary picker: which dictionary, how rows are selected, and the filter,
/// organisation and period its rows are read for.
/// </summary>
public class DictFieldBase
{
    public int idDict { get; set; }
    public DataTablesSelect selectMode { get; set; } = DataTablesSelect.single;
    public Dictionary<string, string> queryParams { get; set; }
    public RefBookFilterOperationList filter { get; set; }
    public long orgCode { get; set; }
    public DateTime? dbegin { get; set; }
    public DateTime? dend { get; set; }
}
