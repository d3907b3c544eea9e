/*
 * Settings objects for one DataTables table and its columns, holding data only. The DataTables
 * class keeps table-wide switches with their defaults: searching, ordering, info, paging and
 * length change on, 10 rows per page, no row selection. It nests DataTablesAjax for the data URL,
 * a DataTablesOrder list for the starting sort, and header rows of DataTablesColumn. Each column
 * may carry DataTablesDropDownItem entries for its search dropdown.
 */
namespace Components.HtmlHelpers;

// Налаштування таблиці DataTables, яку виводить Html.DataTables
public class DataTables
{
    public string id { get; set; }
    public bool autoWidth { get; set; } = true;
    public bool processing { get; set; }
    // Рядок пошуку по колонках під заголовком
    public bool searchRow { get; set; }
    public bool searching { get; set; } = true;
    public bool ordering { get; set; } = true;
    public bool info { get; set; } = true;
    public bool paging { get; set; } = true;
    public int pageLength { get; set; } = 10;
    public bool lengthChange { get; set; } = true;
    public bool serverSide { get; set; }
    public DataTablesSelect select { get; set; } = DataTablesSelect.none;
    public bool stateSave { get; set; }
    /// <summary>
    /// Null by default, unlike columns, which starts as an empty list.
    /// </summary>
    public List<DataTablesOrder> order { get; set; }
    /// <summary>
    /// Null by default.
    /// </summary>
    public DataTablesAjax ajax { get; set; }
    // Рядки заголовка; останній рядок - колонки даних
    public List<List<DataTablesColumn>> columns { get; set; } = new();
    // Тіла функцій JavaScript: rowCallback(row, data, index), rowClick(data, event),
    // cellClick(data, event), onSelect(e, dt, type, indexes), drawCallback(settings)
    public string rowCallback { get; set; }
    public string rowClick { get; set; }
    public string cellClick { get; set; }
    public string onSelect { get; set; }
    public string drawCallback { get; set; }
    // Висота області прокрутки в px, 0 - без прокрутки
    public int scrollY { get; set; }
}

public class DataTablesAjax
{
    public string url { get; set; }
}

public class DataTablesColumn
{
    public string name { get; set; }
    public string title { get; set; }
    public bool orderable { get; set; } = true;
    public bool searchable { get; set; } = true;
    public bool visible { get; set; } = true;
    public DataTablesType type { get; set; }
    /// <summary>
    /// Nullable, so null means no priority is set.
    /// </summary>
    public int? priority { get; set; }
    // Тіло функції render(data, type, row, meta)
    public string render { get; set; }
    public List<DataTablesDropDownItem> searchDropdown { get; set; }
    /// <summary>
    /// Defaults to 1; a larger value lets a cell in an upper header row span several columns of the
    /// last row.
    /// </summary>
    public int colspan { get; set; } = 1;
    public string className { get; set; }
    public string width { get; set; }
    // Клас вирівнювання, див. DataTablesColumnAlign
    public string align { get; set; }

    /// <summary>
    /// Declaring the parameterised constructor removes the implicit parameterless one, so this
    /// keeps object initializers working.
    /// </summary>
    public DataTablesColumn()
    {
    }

    /// <summary>
    /// The sortable argument is stored in orderable. Searchable and visible keep their true
    /// defaults.
    /// </summary>
    public DataTablesColumn(string name, string title, DataTablesType type = DataTablesType.String, bool sortable = true)
    {
        this.name = name;
        this.title = title;
        this.type = type;
        orderable = sortable;
    }
}

public class DataTablesDropDownItem
{
    public string text { get; set; }
    /// <summary>
    /// Typed as object, so a value of any type can be stored.
    /// </summary>
    public object value { get; set; }

    public DataTablesDropDownItem()
    {
    }

    public DataTablesDropDownItem(string text, object value)
    {
        this.text = text;
        this.value = value;
    }
}
