/*
 * Renders a modal popup for choosing an organisation, with the page model as a two-string tuple:
 * Code is shown as a heading and Doc as an optional note. The popup body is a template delegate
 * passed to PopupWindow along with the button labels and a width class; inside it a DataTables
 * grid loads its rows from /docs/GetUserOrgs and allows a single selection.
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
    using global::Components.HtmlHelpers;
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"6843003325a7e55a3fbda8515103b0f64c292f6300638b5078ce967bddd9fff4", @"/Views/Docs/UserOrgs.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"1765acf2021ae3a0db60c367b53a23addc63c81cfc1eff5aa698190809338d9f", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Docs/UserOrgs.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Docs_UserOrgs : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<(string Code, string Doc)>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (3, 4)-(15, 75) 2 "Views/Docs/UserOrgs.cshtml"
// The template lambda runs when PopupWindow renders it; PushWriter sends its writes into the
// template writer instead of the page output.
Write(Html.PopupWindow("userOrgsModal", "ПФУ", item => new global::Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_template_writer) => {
        PushWriter(__razor_template_writer);
        WriteLiteral("\r\n        <div class=\"text-center\">\r\n            <div class=\"fw-semibold mb-3\">");
        Write(Model.Code);
        WriteLiteral("</div>\r\n");
        // The Doc block appears only when Doc has text; both null and "" skip it.
        if(!string.IsNullOrEmpty(Model.Doc)){
            WriteLiteral("                <div class=\"rounded-2 default-bg-color mb-3 p-2\">");
            Write(Model.Doc);
            WriteLiteral("</div>\r\n");
        }
        WriteLiteral("        </div>\r\n        ");
        // serverSide is false, so the grid fetches all rows from the ajax URL once and then sorts,
        // pages and searches in the browser; the initial order is column 0 ascending, the Dept
        // column.
        Write(Html.DataTables(
            new DataTables(){
                id = "userOrgsModalList",
                info = false,
                paging = true,
                lengthChange = false,
                searchRow = true,
                select = DataTablesSelect.Single,
                serverSide = false,
                ordering = true,
                order = new List<DataTablesOrder>(){ new DataTablesOrder(){ column = 0, dir = DataTablesOrdering.Asc }},
                ajax  = new DataTablesAjax(){ url = "/docs/GetUserOrgs" },
                columns = new List<List<DataTablesColumn>>(){
                    new List<DataTablesColumn>(){
                        new DataTablesColumn("Dept", "Реєстраційний № в Переліку ПФУ", sortable: true),
                        new DataTablesColumn("Name", "Назва", sortable: true){ className = "text-break", width = "60%" }
                    }
                }
            }
        ));
        WriteLiteral("\r\n    ");
        // Restores the page writer; without this pop, everything after the template would go into
        // the template's writer.
        PopWriter();
    })
    , ("Обрати", "Закрити"), "fixed-width-1100"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by the view activator before ExecuteAsync; Html is the one
        /// this view calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<(string Code, string Doc)> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
