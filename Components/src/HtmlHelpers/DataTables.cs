namespace Components.HtmlHelpers;

// Типы колонок во входящих результирующих запросах
public enum DataTablesType
{
    /// <summary>
    /// Declaration order sets the underlying integers, so new types belong at the end.
    /// </summary>
    String, Bool, Int, Float, Date, DateTime, DateUtc, DateTimeUtc
}

// Кнопки AdminLTE
public enum DataTablesButtons
{
    /// <summary>
    /// Member names are lower case to match the option names they are written out as; renaming one
    /// changes the emitted text.
    /// </summary>
    custom, copy, copyFlash, copyHtml5,
    csv, csvFlash, csvHtml5,
    excel, excelFlash, excelHtml5,
    pdf, pdfFlash, pdfHtml5,
    print, create, edit, remove,
    colvis, colvisRestore, colvisGroup,
    collection/* Кнопка-список */
}

// Сортировка ASC | DESC
public enum DataTablesOrdering
{
    asc, desc,
    Asc = asc, Desc = desc
}

// Формирование подвала таблицы
// none - Не используется
// text - Текст в верхнем колонтитуле
// sum - Сумма значений в колонке
// count - Количество значений в колонке
// average - Среднее значение в колонке
public enum DataTablesFooterType
{
    none, text, sum, count, average
}

// Выбор в данных колонке
// none, single, multi, os, checkbox
public enum DataTablesSelect
{
    none, single, multi, os, checkbox,
    Single = single, Multi = multi
}

// Элемент выделения в таблице
// rows - Строки
// columns - Колонки
// cells - Ячейки
public enum DataTablesSelectItems
{
    rows, columns,
    cells
}

// Типы страниц с элементами навигации
public enum DataTablesPagingType
{
    numbers,
    simple,
    /// <summary>
    /// Underscored names match the paging type strings the table expects.
    /// </summary>
    simple_numbers,
    full,
    full_numbers
}

// Пояснительные css класс для выравнивания содержимого колонки таблицы
public static class DataTablesColumnAlign
{
    /// <summary>
    /// Constants hold css class names, so several can be joined with spaces on one column.
    /// </summary>
    public const string left = "dt-body-left",
        center = "dt-body-center",
        right = "dt-body-right",
        justify = "dt-body-justify",
        nowrap = "dt-body-nowrap";
}
