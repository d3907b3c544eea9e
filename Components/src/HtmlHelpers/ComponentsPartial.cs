/*
 * String constants naming the partial views that output shared page styles and scripts; callers
 * pass these names wherever a partial view name is expected instead of repeating the literals.
 */
namespace Components.HtmlHelpers;

public static class ComponentsPartial
{
    // Вывод стилей страницы
    public const string Styles = "_ComponentsStylesPartial";
    // Вывод скриптов страницы
    public const string Scripts = "_ComponentsScriptsPartial";
    // JsTree
    public const string JsTreeStyles = "_JsTreeStylesPartial";
    public const string JsTreeScripts = "_JsTreeScriptsPartial";
    // Модуль Crypto
    public const string CryptoScripts = "_CryptoScriptsPartial";
    /// <summary>
    /// Sits under the Crypto heading together with CryptoScripts and PdfScripts.
    /// </summary>
    public const string JSZipScripts = "_JSZipScriptsPartial";
    public const string PdfScripts = "_PdfScriptsPartial";
    // Страницы
    public const string PagesScripts = "_PagesScriptsPartial";
}
