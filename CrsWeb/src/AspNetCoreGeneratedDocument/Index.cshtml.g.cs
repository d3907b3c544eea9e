#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using CrsWeb;
    using Components.HtmlHelpers;
    using CrsWeb.Models;
    using CrsWeb.Models.Docs;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using System.ServiceModel;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Ardalis.Result;
    using Ardalis.Result.AspNetCore;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.Data.SqlClient;
    using Newtonsoft.Json;
    using Quartz;
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Statements/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Statements_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<CrsWeb.Models.Docs.DocsFilter>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_StatementsFilter", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
ViewData["Title"] = "Реєстр заяв";
#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            Components.HtmlHelpers.DataTables gm = new Components.HtmlHelpers.DataTables(){id = "docsTable", autoWidth = false, processing = true, searchRow = true, searching = true, ordering = true, info = false, paging = true, pageLength = 25, @select = (Components.HtmlHelpers.DataTablesSelect)4, stateSave = true, order = new System.Collections.Generic.List<Components.HtmlHelpers.DataTablesOrder>(){new Components.HtmlHelpers.DataTablesOrder(){column = 5, dir = (Components.HtmlHelpers.DataTablesOrdering)1}}, rowCallback = "if(data.Status === " + 3.ToString() + "){\r\n                                    $(row).addClass(\'text-danger\');\r\n                                }", columns = new System.Collections.Generic.List<System.Collections.Generic.List<Components.HtmlHelpers.DataTablesColumn>>(){new System.Collections.Generic.List<Components.HtmlHelpers.DataTablesColumn>(){new Components.HtmlHelpers.DataTablesColumn("Code", "Код", (Components.HtmlHelpers.DataTablesType)0, true){className = "text-nowrap", width = "8%", render = "return row.AttachmentsCount === 0 ? data : \'<div class=\"d-flex align-items-center\"><button type=\"button\" class=\"d-flex p-1 rounded-1 me-2\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Пов`язані документи\"><span class=\"icon main-content-icon chain-icon me-1\"></span></button><span>\' + data + \'</span></div>\';"}, new Components.HtmlHelpers.DataTablesColumn("Name", "Найменування", (Components.HtmlHelpers.DataTablesType)0, true){width = "20%"}, new Components.HtmlHelpers.DataTablesColumn("SendingCompanyIn", "Реєстраційний № в Переліку ПФУ", (Components.HtmlHelpers.DataTablesType)0, true){width = "14%"}, new Components.HtmlHelpers.DataTablesColumn("NamePFU", "Найменування ПФУ", (Components.HtmlHelpers.DataTablesType)0, true){width = "35%"}, new Components.HtmlHelpers.DataTablesColumn("TypeName", "Тип заяви", (Components.HtmlHelpers.DataTablesType)0, true){width = "6%"}, new Components.HtmlHelpers.DataTablesColumn("ChangeDate", "Дата модифікації", (Components.HtmlHelpers.DataTablesType)5, true){align = "dt-body-left", className = "text-truncate", width = "5%"}, new Components.HtmlHelpers.DataTablesColumn("Editor", "Редактор", (Components.HtmlHelpers.DataTablesType)0, true){className = "text-break", width = "20%"}, new Components.HtmlHelpers.DataTablesColumn("StateName", "Стан", (Components.HtmlHelpers.DataTablesType)0, true){render = "return app.ellipsis(data,30);", className = "text-nowrap"}}}, rowClick = "statements.openDoc(data.StatementId, data.DecisionId, event);", cellClick = "debugger;", onSelect = "statements.menu.setup();", scrollY = 200, drawCallback = "statements.calcDocsTableHeight();"};
#nullable restore
#line 43 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
DefineSection("Scripts", async () => {
	#line default
	#line hidden
	#nullable disable
	WriteLiteral(@"
	<script>
		app.sectionInit = function () {
			statements.init();
            statement.isProduction = (""");
#nullable restore
#line 49 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
                                 Write(ViewBag.IsProduction);

#line default
#line hidden
#nullable disable
	WriteLiteral(@""" == ""True"");
		};
	</script>
");
}
);
#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            WriteLiteral("<div id=\"docsMenu\" class=\"d-flex align-items-center p-3 position-relative\">\r\n    <button type=\"button\" id=\"createDoc\" class=\"btn btn-primary w-160 me-3\">Створити заяву</button>\r\n    </button>\r\n    <div id=\"statement-month-wrapper\" class=\"position-relative me-2\">\r\n        <div class=\"btn period-label\" data-bs-toggle=\"dropdown\">Звітний період: ");
#nullable restore
#line 57 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
                                                                   Write(!Model.From.HasValue ? "всі" 
            : Model.From.Value.Month == Model.To.Value.Month ? Model.From.Value.ToString("MMMM") : "всі");

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"period-dropdown dropdown-menu\" class=\"dropdown-menu\">\r\n        </div>\r\n    </div>\r\n    <div id=\"statement-year-wrapper\" class=\"position-relative me-auto\">\r\n        <div class=\"btn period-label\" data-bs-toggle=\"dropdown\">");
#nullable restore
#line 61 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
                                                          Write(!Model.From.HasValue ? DateTime.Now.Year : Model.From.Value.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"period-dropdown dropdown-menu\" class=\"dropdown-menu\">\r\n        </div>\r\n    </div>\r\n    <div class=\"d-none\">\r\n        ");
#nullable restore
#line 64 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
   Write(Html.DropDownList("PeriodMonth", new SelectList(ViewBag.Months, "Value", "Text", Model.MonthSelected), new { @class = "form-select", style = "border: 0px;" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    <div class=\"d-none\">\r\n        ");
#nullable restore
#line 67 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
   Write(Html.DropDownList("PeriodYear", new SelectList(ViewBag.Years, "Value", "Text", Model.YearSelected), new { @class = "form-select", style = "border: 0px;" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"send-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Надіслати в контролюючі органи\">\r\n        <span class=\"icon main-content-icon send-icon\"></span>\r\n    </button>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"restore-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Відновити\">\r\n        <span class=\"icon main-content-icon restore-icon\"></span>\r\n    </button>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"copy-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Копіювати\">\r\n        <span class=\"icon main-content-icon copy-icon\"></span>\r\n    </button>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"export-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Експортувати\">\r\n        <span class=\"icon main-content-icon export-icon\"></span>\r\n    </button>\r\n");
            WriteLiteral("    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"delete-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Видалити\">\r\n        <span class=\"icon main-content-icon basket-icon\"></span>\r\n    </button>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-2\" id=\"delete-doc-permanently\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Видалити остаточно\">\r\n        <span class=\"icon main-content-icon basket-icon\"></span>\r\n    </button>\r\n    <button type=\"button\" class=\"action-btn d-flex p-1 rounded-1 me-3\" id=\"import-doc\" data-bs-toggle=\"tooltip\" data-bs-placement=\"bottom\" data-bs-title=\"Імпортувати\">\r\n        <span class=\"icon main-content-icon import-icon\"></span>\r\n    </button>\r\n    <div class=\"me-3\">\r\n        ");
#nullable restore
#line 82 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
    Write(Html.DataTablesColVis(gm, "Колонки", "btn-outline-secondary dropdown-toggle"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    <button type=\"button\" class=\"btn btn-outline-secondary\" id=\"docsFilterBtn\" data-bs-toggle=\"collapse\" data-bs-target=\"#docsFilter\" aria-expanded=\"false\" aria-controls=\"docsFilter\">Фільтр</button>\r\n</div>\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "c18305d4fcdf6623a46382a488203edae92c77ab091bcafeea30de85fc65a24d13431", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div id=\"docsTableContainerWrapper\" class=\"w-100\" style=\"height: calc(100% - 65px);\">\r\n    <div id=\"docsTableContainer\" class=\"table-responsive w-100 d-none text-break\">\r\n        ");
#nullable restore
#line 90 "C:\PROJECTS\CRS\CRS\CrsWeb\Views\Statements\Index.cshtml"
    Write(Html.DataTables(gm));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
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
        #nullable disable
    }
}
#pragma warning restore 1591
