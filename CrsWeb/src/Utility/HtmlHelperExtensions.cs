/*
 * Produces the string "active" for the reference-book link whose id matches the current
 * refbook/open route, and an empty string otherwise.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace CrsWeb.Utility
{
    public static class HtmlHelperExtensions
    {
        public static string SetActiveRefBookOpenRoute(this IHtmlHelper html, string id = "")
        {
            var viewContext = html.ViewContext;

            var routeValues = viewContext.RouteData.Values;
            var curAction = routeValues["action"].ToString();
            var curController = routeValues["controller"].ToString();
            var curId = routeValues["id"]?.ToString();

            bool isActive = false;
            // Controller, action and id are all compared case-insensitively. A missing route id is
            // null, which does not equal the default "", so with no id in the route nothing is
            // active.
            if (string.Compare(curController, "refbook", true) == 0 &&
                string.Compare(curAction, "open", true) == 0)
            {
                if (string.Compare(curId, id, true) == 0)
                {
                    isActive = true;
                }
            }

            if (!isActive)
            {
                return string.Empty;
            }

            return "active";
        }
    }
}
