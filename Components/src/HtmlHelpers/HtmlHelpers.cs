/*
 * Renders server-side HTML plus inline jQuery scripts for a DataTables grid, a column-visibility
 * dropdown for that grid, a Bootstrap modal and a dismissible alert. DataTables and
 * DataTablesColVis both take the last header row of dt.columns as the list of data fields, so a
 * column index i means the same column in the search row, the chooser and the columns option. Text
 * placed into markup goes through Enc, and values placed into scripts go through Js. Each script
 * is wrapped by OnReady, so it runs whether the markup arrives with the page or is inserted later.
 * PopupWindow reads ComponentsConfig from request services to choose the button order.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Components.HtmlHelpers;

/// <summary>
/// Html helpers of the components: DataTables grid, its column chooser, popup window (Bootstrap
/// modal) and notices.
/// </summary>
public static class HtmlHelpers
{
    private static readonly JsonSerializerSettings JsSettings = new() { StringEscapeHandling = StringEscapeHandling.EscapeHtml };

    /// <summary>
    /// Turns a .NET value into a JavaScript literal: true or false for bools, a quoted and escaped
    /// string, null for null, and an array for a sequence; every option value in the generated
    /// scripts passes through here.
    /// </summary>
    private static string Js(object value) => JsonConvert.SerializeObject(value, JsSettings);

    // Кирилиця виводиться як є, без числових посилань
    private static readonly HtmlEncoder Encoder = HtmlEncoder.Create(UnicodeRanges.All);

    /// <summary>
    /// Null becomes an empty string, so a missing title or id renders as an empty attribute instead
    /// of making the encoder throw.
    /// </summary>
    private static string Enc(string value) => Encoder.Encode(value ?? string.Empty);

    // Виконати скрипт після завантаження сторінки, або відразу, якщо розмітку вставлено пізніше
    private static string OnReady(string body) =>
        "(function(f){if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',f);}else{f();}})(function(){" + body + "});";

    /// <summary>
    /// Таблиця з заголовками колонок (і рядком пошуку при searchRow) та скрипт, що створює на ній
    /// DataTable з налаштуваннями dt.
    /// </summary>
    public static IHtmlContent DataTables(this IHtmlHelper html, DataTables dt)
    {
        // The last header row is the field row. With grouped headers, earlier rows hold spanning
        // titles, and only the last row has one cell per data column; for example, rows [[A
        // colspan 2],[x,y]] give fields [x,y]. Null columns give an empty list, so the table has
        // no header and the script gets columns:[].
        var fields = dt.columns?.LastOrDefault() ?? new List<DataTablesColumn>();
        var sb = new StringBuilder();
        sb.Append($"<table id=\"{Enc(dt.id)}\" class=\"table table-hover w-100\"><thead>");
        // All header rows are written in order, so spanning group titles appear above the field
        // row.
        foreach (var row in dt.columns ?? new List<List<DataTablesColumn>>())
        {
            sb.Append("<tr>");
            foreach (var col in row)
            {
                // A colspan of 0 or 1 writes a plain th; only values above 1 are written out.
                sb.Append(col.colspan > 1 ? $"<th colspan=\"{col.colspan}\">" : "<th>").Append(Enc(col.title)).Append("</th>");
            }
            sb.Append("</tr>");
        }
        // The search row is built from fields only, so its cells line up with the last header row.
        // orderCellsTop below keeps sorting clicks on the top header row rather than on these
        // inputs.
        if (dt.searchRow)
        {
            sb.Append("<tr class=\"dt-search-row\">");
            // data-column holds the field index i, which the keyup/change handler in the script
            // passes to table.column().
            for (int i = 0; i < fields.Count; i++)
            {
                var col = fields[i];
                // A non-searchable field still gets an empty cell, so the cells after it keep
                // their column positions.
                if (!col.searchable)
                {
                    sb.Append("<th></th>");
                }
                else if (col.searchDropdown != null)
                {
                    // The first, empty option means no filter: choosing it searches with an empty
                    // string, which clears the column search.
                    sb.Append($"<th><select class=\"form-select form-select-sm\" data-column=\"{i}\"><option value=\"\"></option>");
                    foreach (var item in col.searchDropdown)
                    {
                        // When value is null the option falls back to the text, so the column is
                        // searched by its display text; if text is also null, the value is empty.
                        sb.Append($"<option value=\"{Enc((item.value ?? item.text)?.ToString())}\">{Enc(item.text)}</option>");
                    }
                    sb.Append("</select></th>");
                }
                else
                {
                    sb.Append($"<th><input type=\"text\" class=\"form-control form-control-sm\" data-column=\"{i}\" /></th>");
                }
            }
            sb.Append("</tr>");
        }
        sb.Append("</thead></table>");

        // Each entry is a key:value fragment, and they are joined with commas into the object
        // literal passed to DataTable(). Bare keys are valid in a JavaScript object literal.
        var opt = new List<string>
        {
            "autoWidth:" + Js(dt.autoWidth),
            "processing:" + Js(dt.processing),
            "searching:" + Js(dt.searching),
            "ordering:" + Js(dt.ordering),
            "info:" + Js(dt.info),
            "paging:" + Js(dt.paging),
            "pageLength:" + Js(dt.pageLength),
            "lengthChange:" + Js(dt.lengthChange),
            "serverSide:" + Js(dt.serverSide),
            "stateSave:" + Js(dt.stateSave),
            "orderCellsTop:true",
            "order:" + Js((dt.order ?? new List<DataTablesOrder>()).Select(o => new object[] { o.column, o.dir.ToString().ToLowerInvariant() })),
            "columns:[" + string.Join(",", fields.Select(ColumnOptions)) + "]"
        };
        // DataTables Select has no style named checkbox, so that choice maps to multi; other
        // values are sent as their enum name in lower case.
        if (dt.select != DataTablesSelect.none)
        {
            opt.Add("select:{style:" + Js(dt.select == DataTablesSelect.checkbox ? "multi" : dt.select.ToString().ToLowerInvariant()) + "}");
        }
        if (dt.ajax != null)
        {
            // Відповідь сервера несе рядки в полі data (і DataTablesResponse, і ResponseObject)
            opt.Add("ajax:{url:" + Js(dt.ajax.url) + ",type:'POST',dataSrc:'data'}");
        }
        // Zero or a negative value turns vertical scrolling off. For example, 400 becomes
        // scrollY:'400px', and scrollCollapse shrinks the body when fewer rows are shown.
        if (dt.scrollY > 0)
        {
            opt.Add($"scrollY:'{dt.scrollY}px',scrollCollapse:true");
        }
        if (!string.IsNullOrEmpty(dt.rowCallback))
        {
            // The callback text is inserted as the body of a function, so it can use the names
            // row, data and index.
            opt.Add("rowCallback:function(row,data,index){" + dt.rowCallback + "}");
        }
        if (!string.IsNullOrEmpty(dt.drawCallback))
        {
            opt.Add("drawCallback:function(settings){" + dt.drawCallback + "}");
        }

        // The selector is built as a JSON string literal, so an id that contains quotes still
        // gives valid script.
        var id = Js("#" + dt.id);
        var script = new StringBuilder();
        // table is declared with var inside the OnReady function, so the handlers appended below
        // share this instance. The triple braces in the interpolated string produce one literal
        // brace on each side of the joined options.
        script.Append($"var table=$({id}).DataTable({{{string.Join(",", opt)}}});");
        if (!string.IsNullOrEmpty(dt.rowClick))
        {
            // Clicks on rows without data, such as the empty-table placeholder row, return early;
            // otherwise rowClick runs with event and data in scope.
            script.Append($"$({id}).on('click','tbody tr',function(event){{var data=table.row(this).data();if(!data)return;{dt.rowClick}}});");
        }
        if (!string.IsNullOrEmpty(dt.cellClick))
        {
            // Unlike rowClick, this handler has no data check, so cellClick also runs for
            // placeholder cells, with data undefined.
            script.Append($"$({id}).on('click','tbody td',function(event){{var data=table.cell(this).data();{dt.cellClick}}});");
        }
        if (!string.IsNullOrEmpty(dt.onSelect))
        {
            // Inside this handler, dt is the DataTables API passed in by the event, not the C# dt.
            script.Append($"table.on('select deselect',function(e,dt,type,indexes){{{dt.onSelect}}});");
        }
        if (dt.searchRow)
        {
            // The handlers are delegated from the header, so they reach the inputs built above.
            // Comparing with c.search() skips a redraw when keyup fires without a text change, for
            // example on an arrow key.
            script.Append($"$(table.table().header()).on('keyup change','.dt-search-row input,.dt-search-row select',function(){{var c=table.column($(this).data('column'));if(c.search()!==this.value){{c.search(this.value).draw();}}}});");
        }
        // The script comes after the table in the same fragment, so the table element exists when
        // the script runs.
        sb.Append("<script>").Append(OnReady(script.ToString())).Append("</script>");
        return new HtmlString(sb.ToString());
    }

    /// <summary>
    /// Builds one column object literal for the columns option; both data and name come from
    /// col.name.
    /// </summary>
    private static string ColumnOptions(DataTablesColumn col)
    {
        // An empty name gives data:null, and together with defaultContent:'' DataTables shows an
        // empty cell instead of looking up a row property.
        var opt = new List<string>
        {
            "data:" + Js(string.IsNullOrEmpty(col.name) ? null : col.name),
            "name:" + Js(col.name ?? string.Empty),
            "orderable:" + Js(col.orderable),
            "searchable:" + Js(col.searchable),
            "visible:" + Js(col.visible),
            "defaultContent:''"
        };
        // className and align are merged. For example, 'nowrap' and 'text-end' give 'nowrap
        // text-end'; if both are empty, the option is left out.
        var css = string.Join(" ", new[] { col.className, col.align }.Where(c => !string.IsNullOrEmpty(c)));
        if (css.Length > 0)
        {
            opt.Add("className:" + Js(css));
        }
        if (!string.IsNullOrEmpty(col.width))
        {
            opt.Add("width:" + Js(col.width));
        }
        if (col.priority.HasValue)
        {
            // Written as a bare number for the Responsive extension's responsivePriority setting.
            opt.Add("responsivePriority:" + col.priority.Value);
        }
        // A custom render always takes precedence; the column type picks a built-in renderer only
        // when render is empty.
        if (!string.IsNullOrEmpty(col.render))
        {
            opt.Add("render:function(data,type,row,meta){" + col.render + "}");
        }
        else if (col.type is DataTablesType.Date or DataTablesType.DateUtc)
        {
            // Only the display pass is formatted, with the uk-UA locale. The sort and filter
            // passes keep the raw value, so ordering stays chronological. Utc and local types
            // share this renderer, so the browser's Date parsing decides the time zone.
            opt.Add("render:function(data,type){return type==='display'&&data?new Date(data).toLocaleDateString('uk-UA'):data;}");
        }
        else if (col.type is DataTablesType.DateTime or DataTablesType.DateTimeUtc)
        {
            opt.Add("render:function(data,type){return type==='display'&&data?new Date(data).toLocaleString('uk-UA'):data;}");
        }
        else if (col.type == DataTablesType.Bool)
        {
            // Falsy values and the string '0' show Ні (no), and any other value shows Так (yes).
            // null and undefined pass through unchanged.
            opt.Add("render:function(data,type){return type==='display'&&data!==null&&data!==undefined?(data&&data!=='0'?'Так':'Ні'):data;}");
        }
        return "{" + string.Join(",", opt) + "}";
    }

    /// <summary>
    /// Кнопка зі списком колонок таблиці dt: прапорець показує або ховає колонку.
    /// </summary>
    public static IHtmlContent DataTablesColVis(this IHtmlHelper html, DataTables dt, string text = null, string cssClass = null)
    {
        // Uses the same field row as DataTables, so each data-column index matches the grid's
        // column index.
        var fields = dt.columns?.LastOrDefault() ?? new List<DataTablesColumn>();
        var sb = new StringBuilder();
        sb.Append($"<div class=\"dropdown dt-colvis\" data-table=\"{Enc(dt.id)}\">");
        // auto-close outside keeps the menu open while several boxes are ticked in a row.
        sb.Append($"<button type=\"button\" class=\"btn {Enc(cssClass ?? "btn-outline-secondary dropdown-toggle")}\" data-bs-toggle=\"dropdown\" data-bs-auto-close=\"outside\" aria-expanded=\"false\">{Enc(text ?? "Колонки")}</button>");
        sb.Append("<ul class=\"dropdown-menu\">");
        for (int i = 0; i < fields.Count; i++)
        {
            // Untitled fields get no checkbox, but i still advances, so later indexes stay aligned
            // with the grid.
            if (string.IsNullOrEmpty(fields[i].title))
            {
                continue;
            }
            sb.Append($"<li><label class=\"dropdown-item\"><input type=\"checkbox\" class=\"form-check-input me-2\" data-column=\"{i}\"{(fields[i].visible ? " checked" : "")} />{Enc(fields[i].title)}</label></li>");
        }
        sb.Append("</ul></div>");
        var id = Js("#" + dt.id);
        // On each change the handler looks up the grid by id, and $(...).DataTable() returns the
        // instance that already exists, so the chooser does not depend on the table variable
        // inside the DataTables script.
        sb.Append("<script>").Append(OnReady(
            $"$('.dt-colvis[data-table=' + {Js(dt.id)} + ']').on('change','input[data-column]',function(){{$({id}).DataTable().column($(this).data('column')).visible(this.checked);}});"))
          .Append("</script>");
        return new HtmlString(sb.ToString());
    }

    /// <summary>
    /// Спливаюче вікно (Bootstrap modal) з заголовком title і вмістом body. buttons - підписи кнопок
    /// підтвердження і закриття; без них вікно не має нижньої панелі.
    /// </summary>
    public static IHtmlContent PopupWindow(this IHtmlHelper html, string id, string title, Func<object, IHtmlContent> body,
        (string ok, string cancel)? buttons = null, string cssClass = null, object htmlAttributes = null)
    {
        // Attributes come from an anonymous object, and AnonymousObjectToHtmlAttributes turns
        // underscores into hyphens; for example, data_x = 1 gives data-x="1".
        var attributes = new StringBuilder();
        if (htmlAttributes != null)
        {
            foreach (var attr in HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes))
            {
                attributes.Append($" {Enc(attr.Key)}=\"{Enc(attr.Value?.ToString())}\"");
            }
        }
        var content = new HtmlContentBuilder();
        // The title element gets the id id + "Title", which is what aria-labelledby points to.
        content.AppendHtml($"<div class=\"modal fade\" id=\"{Enc(id)}\" tabindex=\"-1\" aria-labelledby=\"{Enc(id)}Title\" aria-hidden=\"true\"{attributes}>");
        content.AppendHtml($"<div class=\"modal-dialog modal-dialog-centered {Enc(cssClass)}\"><div class=\"modal-content\">");
        content.AppendHtml($"<div class=\"modal-header\"><h5 class=\"modal-title\" id=\"{Enc(id)}Title\">{Enc(title)}</h5><button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button></div>");
        content.AppendHtml("<div class=\"modal-body\">");
        if (body != null)
        {
            // body is a Razor template delegate, and it is invoked with null as its item argument.
            content.AppendHtml(body(null));
        }
        content.AppendHtml("</div>");
        if (buttons.HasValue)
        {
            // Only the cancel button closes the modal by itself. The ok button has the popup-ok
            // class and no dismiss attribute, so page script has to handle it.
            var ok = $"<button type=\"button\" class=\"btn btn-primary popup-ok\">{Enc(buttons.Value.ok)}</button>";
            var cancel = $"<button type=\"button\" class=\"btn btn-outline-secondary popup-cancel\" data-bs-dismiss=\"modal\">{Enc(buttons.Value.cancel)}</button>";
            // The config is optional: if there is no ViewContext, no service provider or no
            // registered options, the footer uses the default order of ok then cancel.
            var config = html.ViewContext?.HttpContext?.RequestServices?.GetService<IOptions<ComponentsConfig>>()?.Value;
            content.AppendHtml("<div class=\"modal-footer\">" + (config?.Popup.InvertButtonsOrder == true ? cancel + ok : ok + cancel) + "</div>");
        }
        content.AppendHtml("</div></div></div>");
        return content;
    }

    /// <summary>
    /// Повідомлення для виводу на сторінці (ViewBag.addNotice).
    /// </summary>
    public static IHtmlContent GetNotice(this Controller ctr, Notice notice, string message)
    {
        // complete maps to success; warning and license map to warning; every other value maps to
        // info.
        var css = notice switch
        {
            Notice.complete => "alert-success",
            Notice.warning or Notice.license => "alert-warning",
            _ => "alert-info"
        };
        return new HtmlString($"<div class=\"alert {css} alert-dismissible fade show\" role=\"alert\">{Enc(message)}<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button></div>");
    }
}
