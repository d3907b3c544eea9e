/*
 * Renders the report register page for a DocsFilter model: a toolbar of document actions, a
 * reporting-year selector, a filter partial and a DataTables grid of reports. ExecuteAsync writes
 * the markup top to bottom and configures one DataTables object, dt, which feeds both the
 * column-visibility control and the grid itself, so the two always agree on columns. A Scripts
 * section registers a client-side init hook that starts the page script and passes the production
 * flag from ViewBag. The filter partial runs through a tag-helper scope that must be opened and
 * closed around it.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text.Encodings.Web;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using global::Components.HtmlHelpers;
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"4ee1c2971302972c16178f278d461904be2cf0e6343d9e2b1438d8c3df32456e", @"/Views/Docs/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"1765acf2021ae3a0db60c367b53a23addc63c81cfc1eff5aa698190809338d9f", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Docs/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Docs_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<CrsWeb.Models.Docs.DocsFilter>
    {
        /// <summary>
        /// Shared, immutable name attribute for the partial tag helper; its value selects the
        /// _DocsFilter partial and is also recorded on the execution context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_DocsFilter", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag helper currently being rendered, between Begin and End on
        /// the scope manager.
        /// </summary>
        private TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use, so pages that never render a tag helper skip the allocation; it
        /// wires tag-helper child content to this page's writing-scope methods.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Runs once per render and writes the whole page in order; the dt object built here must
        /// exist before either the column-visibility control or the table is written.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Stored in ViewData rather than written, so it reaches other views that share this
            // request's view data.
            ViewData["Title"] = "Реєстр звітів";
            
#nullable restore
#line (4, 1)-(25, 2) 14 "Views/Docs/Index.cshtml"
 
    // One configuration reused for the column menu and the grid. The default sort is column 5
    // descending; counting from zero as DataTables does, that is ChangeDate, so the newest changes
    // come first. stateSave keeps sort, paging and search between visits, which can override this
    // default on return.
    var dt = new  DataTables {
        id = "docsTable", 
        autoWidth = false, 
        processing = true, 
        searchRow = true,
        searching = true,
        ordering = true,
        info = false,
        paging = true,
        pageLength = 25,
        select = DataTablesSelect.Multi,
        stateSave = true,
        order = new List<DataTablesOrder>() { new DataTablesOrder() { column = 5, dir = DataTablesOrdering.Desc }},
        rowCallback = "if(data.Status === " + $"{(int)Components.DocumentState.Deleted}" + @"){
                                    $(row).addClass('text-danger');
                                }",
        columns = new List<List<DataTablesColumn>>() {
            new List<DataTablesColumn> {
                // First argument names the row data property, second is the header text; keep the
                // order in step with the sort index above, since inserting a column before
                // ChangeDate shifts which column index 5 sorts.
                new DataTablesColumn("Code", "Код", sortable: true) { className = "text-nowrap" },
                new DataTablesColumn("Name", "Найменування", sortable: true) { width = "20%" },
                new DataTablesColumn("SendingCompanyIn", "Реєстраційний № в Переліку ПФУ", sortable: true) { width = "14%" },
                new DataTablesColumn("NamePFU", "Найменування ПФУ", sortable: true) { width = "40%" },
                new DataTablesColumn("Type", "Тип звіту", sortable: true) { width = "6%" },
                new DataTablesColumn("ChangeDate", "Дата модифікації", type: DataTablesType.Date, sortable: true) { align = "dt-body-left", className = "text-truncate", width = "5%" },
                new DataTablesColumn("Editor", "Редактор", sortable: true) { className = "text-break", width = "20%" },
                new DataTablesColumn("StateName", "Стан", sortable: true) { render = "return app.ellipsis(data,30);", className = "text-nowrap" },
            }
        },
        rowClick = "docs.openDoc(data.Id);",
        onSelect = "docs.menu.setup();",
        scrollY = 200,
        drawCallback = "docs.calcDocsTableHeight();"
    };

#line default
#line hidden
#nullable disable
            // rowCallback above is client script built as text: the numeric value of
            // DocumentState.Deleted is spliced in, so rows whose Status equals it get the
            // text-danger class. rowClick, onSelect and drawCallback are likewise script snippets
            // run in the browser, with data being the clicked row's data.
            WriteLiteral("\r\n");
            // Defines the Scripts section; the markup is only stored here and appears wherever the
            // layout renders that section, not at this point in the page.
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n\t<script>\r\n\t\tapp.sectionInit = function () {\r\n\t\t\tdocs.init();\r\n            doc.isProduction = (\"");
#nullable restore
#line (42, 34)-(42, 54) 2 "Views/Docs/Index.cshtml"
                         // Written HTML-encoded inside a script string; a true bool prints as
                         // "True", so the comparison yields true only then, and a null value
                         // writes nothing, giving false.
                         Write(ViewBag.IsProduction);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" == \"True\");\r\n\t\t};\r\n\t</script>\r\n");
            }
            );
            WriteLiteral("\r\n<div id=\"docsMenu\" class=\"d-flex align-items-center p-3 position-relative\">\r\n    <button type=\"button\" id=\"createDoc\" class=\"btn btn-primary w-160 me-3\">Створити звіт</button>\r\n    <div id=\"doc-period-wrapper\" class=\"position-relative me-auto\">\r\n        <div id=\"period-label\" class=\"btn\" data-bs-toggle=\"dropdown\">\r\n            Звітний період: ");
#nullable restore
#line (50, 28)-(50, 91) 1 "Views/Docs/Index.cshtml"
                       // Shows the year of Model.From when set, otherwise the current server year;
                       // for example From = 2023-03-15 prints 2023.
                       Write(Model.From.HasValue ? Model.From.Value.Year : DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
        <div id=""period-dropdown"" class=""dropdown-menu"">
        </div>
    </div>
    <div");
            // No value parts are written between Begin and End, so the element gets an empty
            // arrowtoggle attribute.
            BeginWriteAttribute("arrowtoggle", " arrowtoggle=\"", 3176, "\"", 3190, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"d-none\">\r\n        ");
#nullable restore
#line (55, 9)-(55, 160) 1 "Views/Docs/Index.cshtml"
   // Builds a select named Period from ViewBag.Years, reading each item's Value and Text
   // properties and preselecting Model.YearSelected; if ViewBag.Years is null, SelectList throws
   // and the page fails to render.
   Write(Html.DropDownList("Period", new SelectList(ViewBag.Years, "Value", "Text", Model.YearSelected), new { @class = "form-select", style = "border: 0px;" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    </div>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""corr-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Створити коригуючий звіт на основі існуючого"">
        <span class=""icon main-content-icon corr-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""send-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Надіслати в контролюючі органи"">
        <span class=""icon main-content-icon send-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""restore-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Відновити"">
        <span class=""icon main-content-icon restore-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""copy-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Копіювати"">
        <span class=""icon main-content-icon copy-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""import-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Імпортувати"">
        <span class=""icon main-content-icon import-icon""></s");
            WriteLiteral(@"pan>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""export-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Експортувати"">
        <span class=""icon main-content-icon export-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-2"" id=""delete-doc"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Видалити"">
        <span class=""icon main-content-icon basket-icon""></span>
    </button>
    <button type=""button"" class=""action-btn d-flex p-1 rounded-1 me-3"" id=""delete-doc-permanently"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" data-bs-title=""Видалити остаточно"">
        <span class=""icon main-content-icon basket-icon""></span>
    </button>
    <div class=""me-3"">
        ");
#nullable restore
#line (71, 9)-(71, 34) 1 "Views/Docs/Index.cshtml"
   // Column-visibility control built from the same dt as the grid, so any change to the column
   // list shows up in both places.
   Write(Html.DataTablesColVis(dt));

#line default
#line hidden
#nullable disable
            // The toolbar buttons carry only ids and tooltips; their behaviour comes from page
            // script keyed on those ids.
            WriteLiteral("\r\n    </div>\r\n    <button type=\"button\" class=\"btn btn-outline-secondary\" id=\"docsFilterBtn\" data-bs-toggle=\"collapse\" data-bs-target=\"#docsFilter\" aria-expanded=\"false\" aria-controls=\"docsFilter\">Фільтр</button>\r\n</div>\r\n");
            // Opens a scope for a self-closing partial tag; the body delegate is empty because the
            // tag has no child content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "4ee1c2971302972c16178f278d461904be2cf0e6343d9e2b1438d8c3df32456e12091", async() => {
            }
            );
            // The partial tag helper gets the _DocsFilter name and the page's own DocsFilter
            // model, so the filter form renders against the same filter values as this page.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs all tag helpers on the context and lets them produce output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the empty child content is rendered into the
            // output so it is never left unset.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened by Begin; every Begin needs a matching End or the scope
            // stack stays pushed for the rest of the page.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The wrapper height leaves 65px for the toolbar; the inner container starts hidden
            // with d-none and is shown by client script.
            WriteLiteral("\r\n<div id=\"docsTableContainerWrapper\" class=\"w-100\" style=\"height: calc(100% - 65px);\">\r\n    <div id=\"docsTableContainer\" class=\"table-responsive w-100 d-none text-break\">\r\n        ");
#nullable restore
#line (79, 9)-(79, 28) 1 "Views/Docs/Index.cshtml"
   Write(Html.DataTables(dt));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the view activator before ExecuteAsync runs; until then these properties hold
        /// default values.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<CrsWeb.Models.AppConfig> AppConfig { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<CrsWeb.Models.Docs.DocsFilter> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
