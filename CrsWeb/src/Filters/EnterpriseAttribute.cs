using CrsWeb.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CrsWeb.Filters
{
    /// <summary>
    /// Fetches the current context into the view data after the action has run.
    /// Applies to a certain class (controller as well). Can be decorated with <see cref="SkipEnterpriseAttribute"/> to skip it.
    /// </summary>
    public class EnterpriseAttribute : Attribute, IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var controller = context.Controller as Controller;

            // The action runs first. The context is written to ViewData afterwards, so a value the
            // action sets under the same key is replaced.
            await next();

            // A null controller means it does not derive from Controller, such as an API
            // controller. Those, and endpoints marked SkipEnterprise, get no context.
            if (controller != null && !context.ActionDescriptor.EndpointMetadata.OfType<SkipEnterpriseAttribute>().Any())
            {
                controller.ViewData["bratavexContext"] = await controller.Current();
            }
        }
    }
}
