/*
 * Returns the context a view's ViewData holds under "bratavexContext", or null if it is absent or
 * of another type.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using ComponentsCommon.Utility;
using CrsWeb.Models;

namespace CrsWeb.Utility
{
    public static class HtmlExtensions
    {
        public static BratavexContext BratavexContext(this IHtmlHelper helper)
        {
            return helper.ViewData["bratavexContext"] as BratavexContext;
        }
    }
}
