namespace Components.HtmlHelpers;

// Запит DataTables при обробці на сервері
public class DataTablesRequest
{
    public int draw { get; set; }
    public int start { get; set; }
    public int length { get; set; }
    public DataTablesSearch search { get; set; } = new();
    public List<DataTablesOrder> order { get; set; }
    public List<DataTablesRequestColumn> columns { get; set; }

    /// <summary>
    /// Answer to this request: draw is sent back so the table drops stale answers. A recordsFiltered
    /// of 0 means nothing was filtered out, so it equals recordsTotal.
    /// </summary>
    public DataTablesResponse response(object data, int recordsTotal, int recordsFiltered = 0)
    {
        return new DataTablesResponse
        {
            draw = draw,
            recordsTotal = recordsTotal,
            recordsFiltered = recordsFiltered > 0 ? recordsFiltered : recordsTotal,
            data = data ?? new List<object>()
        };
    }
}

public class DataTablesRequestColumn
{
    public string data { get; set; }
    public string name { get; set; }
    public bool searchable { get; set; }
    public bool orderable { get; set; }
    public DataTablesSearch search { get; set; } = new();
}

public class DataTablesSearch
{
    public string value { get; set; }
    public bool regex { get; set; }
}

public class DataTablesOrder
{
    public int column { get; set; }
    public DataTablesOrdering dir { get; set; }
}

// Відповідь на запит DataTables
public class DataTablesResponse
{
    public int draw { get; set; }
    public int recordsTotal { get; set; }
    public int recordsFiltered { get; set; }
    public object data { get; set; }
    public string error { get; set; }
}
