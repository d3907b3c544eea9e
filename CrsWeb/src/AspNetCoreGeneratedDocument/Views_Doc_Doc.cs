/*
 * Renders the HTML page for one CRS report, typed to CrsReportDataModel. It writes a left column
 * of five tab buttons and a content area holding a form. The model's Status decides three things:
 * whether the account table gets an extra hidden leading column, which header block is shown, and
 * the status badge's CSS class. When ViewBag.ProtocolTab holds a list of ProtocolError items, each
 * of the first four tab buttons also gets an ok or problem icon. Output is written strictly in
 * call order, so moving any Write call moves that markup on the page.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    internal sealed partial class Views_Doc_Doc : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<CrsWeb.Models.Doc.CrsReportDataModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page as one sequence of writes to the page output. WriteLiteral emits
        /// markup as is, while Write HTML-encodes model values before emitting them.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 1 "/Views/Doc/Doc.cshtml"
  
	// The page title is set in ViewData, so the layout can read it after this page has run.
	ViewData["Title"] = "Звіт";
	var zeroDate = new DateTime(0);
	var msZeroDate = new DateTime(1753, 1, 1);

	// Status values 0, 1, 2 and 3, compared as integers after casting, count as editable; any
	// other status makes the report read-only.
	bool reportIsEditable = (Model.Status == (CrsReportStatus)0 || Model.Status == (CrsReportStatus)1 || Model.Status == (CrsReportStatus)2 || Model.Status == (CrsReportStatus)3);

	// The outer list holds one inner list of column definitions; later code reaches the columns
	// through index 0. Only the first two columns get a fixed width (27% and 30%), and the others
	// are left to size themselves.
	var accountTableColumns = new List<List<Components.HtmlHelpers.DataTablesColumn>>(){
		new (){
			new Components.HtmlHelpers.DataTablesColumn(nameof(CrsAccountDataModel.Number), "Рахунок"){ width = "27%"},
			new Components.HtmlHelpers.DataTablesColumn(nameof(CrsAccountDataModel.HolderName), "Власник рахунку"){ width = "30%"},
			new Components.HtmlHelpers.DataTablesColumn(nameof(CrsAccountDataModel.Balance), "Залишок"){
				render = "return data !== null ? numeral(data).format('0.00') : '';"
			},
			new Components.HtmlHelpers.DataTablesColumn(nameof(CrsAccountDataModel.BalanceCurrCode), "Валюта"),
			new Components.HtmlHelpers.DataTablesColumn(nameof(CrsAccountDataModel.Payments), "Виплати"){
				render = "return 'Кількість виплат: ' + data", className = "text-nowrap", searchable = false, orderable = false
			}
		}};

	// For a read-only report, a hidden, unnamed column is put at position 0. The five columns
	// become six, and every defined column moves one position to the right.
	if (!reportIsEditable)
		accountTableColumns[0].Insert(0, new Components.HtmlHelpers.DataTablesColumn("", ""){ visible = false, searchable = false, orderable = false });

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // Adds the "Scripts" and "head" sections, each holding only a line break.
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n");
            }
            );
            WriteLiteral("\r\n");
            DefineSection("head", async() => {
                WriteLiteral("\r\n");
            }
            );
            WriteLiteral(@"
<div class=""w-100 h-100 default-bg-color"">
	<div class=""d-flex h-100"">
		<div class=""tabs-buttons-wrapper p-3 primary-container-color h-100 rounded-start-3"">
			<div class=""report-info"">
");
#nullable restore
#line 33 "/Views/Doc/Doc.cshtml"
                 // Comparing the enum with the literal 0 compiles with no cast. Status 0 shows the
                 // new-report header; every other status shows the title with a status badge.
                 if (Model.Status == 0)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t\t\t<div class=\"fs-16 mb-3 mt-1 fw-semibold\">\r\n\t\t\t\t\t\tНовий звіт CRS\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"mb-1\">\r\n\t\t\t\t\t\t<span id=\"typeIndic\">Тип ");
#nullable restore
#line 39 "/Views/Doc/Doc.cshtml"
                                           // Write of an enum value emits its name, not its
                                           // number.
                                           Write(Model.MessageTypeIndic.ToString());

#line default
#line hidden
#nullable disable
                WriteLiteral("</span><br />\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"mb-3\">\r\n\t\t\t\t\t\tЗвітний період <span id=\"reportPeriod\">");
#nullable restore
#line 42 "/Views/Doc/Doc.cshtml"
                                                                          // A missing reporting period gives an empty span.
                                                                          // Otherwise the date is printed in the current
                                                                          // culture's short date format.
                                                                          Write(Model.ReportingPeriod.HasValue ? Model.ReportingPeriod.Value.ToShortDateString() : string.Empty);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n\t\t\t\t\t</div>\r\n");
#nullable restore
#line 44 "/Views/Doc/Doc.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
                // The header for an existing report puts the type and the period on one line. It
                // keeps the same reportPeriod id as the new-report branch.
                WriteLiteral("\t\t\t\t\t<div class=\"fs-16 mb-3 mt-1 fw-semibold w-100 text-break\">\r\n\t\t\t\t\t\tЗвіт ");
#nullable restore
#line 49 "/Views/Doc/Doc.cshtml"
                         Write(Model.MessageTypeIndic.ToString());

#line default
#line hidden
#nullable disable
                WriteLiteral(" за <span id=\"reportPeriod\">");
#nullable restore
#line 49 "/Views/Doc/Doc.cshtml"
                                                                       Write(Model.ReportingPeriod.HasValue ? Model.ReportingPeriod.Value.ToShortDateString() : string.Empty);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div");
                // The final argument, 6, is the number of WriteAttributeValue calls that follow
                // before EndWriteAttribute. Adding or removing a class part means updating that
                // count.
                BeginWriteAttribute("class", " class=\"", 2478, "\"", 2548, 6);
                WriteAttributeValue("", 2486, "d-inline-block", 2486, 14, true);
                WriteAttributeValue(" ", 2500, "px-1", 2501, 5, true);
                WriteAttributeValue(" ", 2505, "mb-3", 2506, 5, true);
                WriteAttributeValue(" ", 2510, "rounded-1", 2511, 10, true);
                // This part has no trailing separator, and the next value is written with an empty
                // prefix. The status text is therefore joined straight onto "report-status-" to
                // form one class name.
                WriteAttributeValue(" ", 2520, "report-status-", 2521, 15, true);
#nullable restore
#line 50 "/Views/Doc/Doc.cshtml"
WriteAttributeValue("", 2535, Model.Status, 2535, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 50 "/Views/Doc/Doc.cshtml"
                                                                                                                                                      // The badge text comes from StatusName, while the
                                                                                                                                                      // class suffix comes from Status. The two can
                                                                                                                                                      // differ.
                                                                                                                                                      Write(Model.StatusName);

#line default
#line hidden
#nullable disable
                WriteLiteral("</div>\r\n");
#nullable restore
#line 51 "/Views/Doc/Doc.cshtml"
                }

#line default
#line hidden
#nullable disable
                // Each tab button has tabindex 0 so it can take keyboard focus. Pressing Enter
                // triggers a click on the button with the same data-id, so keyboard use follows
                // the same path as a mouse. Only tab 0 starts with the active class.
                WriteLiteral("\r\n\t\t\t</div>\r\n\t\t\t<div onkeyup=\"(event.key=='Enter')?$(\'.tab-button[data-id=\\\'0\\\']\').trigger(\'click\'):{}\" tabindex=\"0\" class=\"tab-button d-flex align-items-center rounded-2 px-3 py-4 mb-3 default-bg-color cursor-pointer active\" data-id=\"0\">\r\n\t\t\t\t<span class=\"icon main-content-icon one-number-icon\"></span>\r\n\t\t\t\t<span class=\"ms-3\">Інформація про звіт</span>\r\n");
#nullable restore
#line 55 "/Views/Doc/Doc.cshtml"
                 // With no protocol data in ViewBag, no status icon is drawn for this tab.
                 if (ViewBag.ProtocolTab != null)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t\t\t<span");
                BeginWriteAttribute("class", " class=\"", 2995, "\"", 3202, 4);
                WriteAttributeValue("", 3003, "icon", 3003, 4, true);
                WriteAttributeValue(" ", 3007, "main-content-icon", 3008, 18, true);
                WriteAttributeValue(" ", 3025, "ms-auto", 3026, 8, true);
#nullable restore
#line 56 "/Views/Doc/Doc.cshtml"
// The dynamic ViewBag value must be an IEnumerable<ProtocolError>, or the cast fails at render
// time. Only entries for tab 0 are checked, and any entry with Type 0 gives the problem icon. All
// returns true on an empty set, so a tab with no entries gets the ok icon. For example, entries of
// Type 1 and Type 2 for tab 0 give the ok icon, while adding one entry of Type 0 gives the problem
// icon.
WriteAttributeValue(" ", 3033, ((IEnumerable<ProtocolError>)ViewBag.ProtocolTab).Where(e=>e.ProtocolTab == 0).All(e=>e.Type != 0) ? "other-ok-icon" : "other-problem-icon", 3034, 168, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></span>\r\n");
#nullable restore
#line 56 "/Views/Doc/Doc.cshtml"
                                                                                                                                                                                                                                                                                    }

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t</div>\r\n\t\t\t<div onkeyup=\"(event.key=='Enter')?$(\'.tab-button[data-id=\\\'1\\\']\').trigger(\'click\'):{}\" tabindex=\"0\" class=\"tab-button d-flex align-items-center rounded-2 px-3 py-4 mb-3 default-bg-color cursor-pointer\" data-id=\"1\">\r\n\t\t\t\t<span class=\"icon main-content-icon two-number-icon\"></span>\r\n\t\t\t\t<span class=\"ms-3\">Підзвітна фінансова установа</span>\r\n");
#nullable restore
#line 59 "/Views/Doc/Doc.cshtml"
                 if (ViewBag.ProtocolTab != null)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t\t\t<span");
                BeginWriteAttribute("class", " class=\"", 3633, "\"", 3840, 4);
                WriteAttributeValue("", 3641, "icon", 3641, 4, true);
                WriteAttributeValue(" ", 3645, "main-content-icon", 3646, 18, true);
                WriteAttributeValue(" ", 3663, "ms-auto", 3664, 8, true);
#nullable restore
#line 60 "/Views/Doc/Doc.cshtml"
// Same check as the first tab, filtered to entries whose ProtocolTab is 1.
WriteAttributeValue(" ", 3671, ((IEnumerable<ProtocolError>)ViewBag.ProtocolTab).Where(e=>e.ProtocolTab == 1).All(e=>e.Type != 0) ? "other-ok-icon" : "other-problem-icon", 3672, 168, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></span>\r\n");
#nullable restore
#line 60 "/Views/Doc/Doc.cshtml"
                                                                                                                                                                                                                                                   }

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t</div>\r\n\t\t\t<div onkeyup=\"(event.key=='Enter')?$(\'.tab-button[data-id=\\\'2\\\']\').trigger(\'click\'):{}\" tabindex=\"0\" class=\"tab-button d-flex align-items-center rounded-2 px-3 py-4 mb-3 default-bg-color cursor-pointer\" data-id=\"2\">\r\n\t\t\t\t<span class=\"icon main-content-icon three-number-icon\"></span>\r\n\t\t\t\t<span class=\"ms-3\">Підзвітні рахунки</span>\r\n");
#nullable restore
#line 63 "/Views/Doc/Doc.cshtml"
                 if (ViewBag.ProtocolTab != null)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t\t\t<span");
                BeginWriteAttribute("class", " class=\"", 4262, "\"", 4469, 4);
                WriteAttributeValue("", 4270, "icon", 4270, 4, true);
                WriteAttributeValue(" ", 4274, "main-content-icon", 4275, 18, true);
                WriteAttributeValue(" ", 4292, "ms-auto", 4293, 8, true);
#nullable restore
#line 64 "/Views/Doc/Doc.cshtml"
// Same check, filtered to entries whose ProtocolTab is 2.
WriteAttributeValue(" ", 4300, ((IEnumerable<ProtocolError>)ViewBag.ProtocolTab).Where(e=>e.ProtocolTab == 2).All(e=>e.Type != 0) ? "other-ok-icon" : "other-problem-icon", 4301, 168, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></span>\r\n");
#nullable restore
#line 64 "/Views/Doc/Doc.cshtml"
                                                                                                                                                                                                                                                   }

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t</div>\r\n\t\t\t<div onkeyup=\"(event.key=='Enter')?$(\'.tab-button[data-id=\\\'3\\\']\').trigger(\'click\'):{}\" tabindex=\"0\" class=\"tab-button d-flex align-items-center rounded-2 px-3 py-4 mb-3 default-bg-color cursor-pointer\" data-id=\"3\">\r\n\t\t\t\t<span class=\"icon main-content-icon four-number-icon\"></span>\r\n\t\t\t\t<span class=\"ms-3\">Протокол перевірки</span>\r\n");
#nullable restore
#line 67 "/Views/Doc/Doc.cshtml"
                 if (ViewBag.ProtocolTab != null)
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("\t\t\t\t\t<span");
                BeginWriteAttribute("class", " class=\"", 4891, "\"", 5067, 4);
                WriteAttributeValue("", 4899, "icon", 4899, 4, true);
                WriteAttributeValue(" ", 4903, "main-content-icon", 4904, 18, true);
                WriteAttributeValue(" ", 4921, "ms-auto", 4922, 8, true);
#nullable restore
#line 68 "/Views/Doc/Doc.cshtml"
// This tab applies no ProtocolTab filter. Any Type 0 entry in the whole list, whichever tab it
// belongs to, turns this icon into the problem icon.
WriteAttributeValue(" ", 4929, ((IEnumerable<ProtocolError>)ViewBag.ProtocolTab).All(e=>e.Type != 0) ? "other-ok-icon" : "other-problem-icon", 4930, 137, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></span>\r\n");
#nullable restore
#line 68 "/Views/Doc/Doc.cshtml"
                                                                                                                                                                                                                                      }

#line default
#line hidden
#nullable disable
                // The fifth tab has no status icon. This literal also closes the button column and
                // opens the content area that holds the form.
                WriteLiteral("\t\t\t</div>\r\n\t\t\t<div onkeyup=\"(event.key=='Enter')?$(\'.tab-button[data-id=\\\'4\\\']\').trigger(\'click\'):{}\" tabindex=\"0\" class=\"tab-button d-flex align-items-center rounded-2 px-3 py-4 mb-3 default-bg-color cursor-pointer\" data-id=\"4\">\r\n\t\t\t\t<span class=\"icon main-content-icon five-number-icon\"></span>\r\n\t\t\t\t<span class=\"ms-3\">Квитанції та дані документа</span>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t\t<div class=\"tabs-wrapper h-100 w-100\">\r\n\t\t\t");
                // Begin opens a tag helper scope for a form element with an empty body. It must be
                // paired with the End call below before any further markup is written.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "63808529994633c4fc431f5bddd5a813b02215ad83dd5a305e3b115bb952358732147", async() => {
                }
                );
                // The two tag helpers are added to the same execution context, and RunAsync
                // processes them together on the form element.
                __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
                // These two attributes are added to the form's output as HTML attributes before
                // the tag helpers run.
                __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_30);
                __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_31);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // If no tag helper set the content itself, the form's own body is rendered. Here
                // that body is empty.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                // The finished form, with its tag and attributes, is written at this point in the
                // page.
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                // Closes the content area, the flex row and the outer wrapper opened before the
                // tab buttons.
                WriteLiteral("\r\n\t\t</div>\r\n\t</div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
