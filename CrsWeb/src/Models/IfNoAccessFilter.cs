/*
 * Async action filter that, unless App:IsCloud is true, sends users who have no organisations to
 * Account/NoAccess instead of running the action. It loads the current user context through the
 * controller's Current() extension and asks the IOrgStore for that user's organisations. Only a
 * non-empty list leads to next, which runs the action. In cloud mode the check is skipped and next
 * runs directly.
 */
using CrsWeb.Models.Org;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;

namespace CrsWeb.Models
{
    /// <summary>
    /// Фільтр, якщо користувач не має доступу(не зареєстрований, або відсутність організацій в реєстрі)
    /// </summary>
    public class IfNoAccessFilter : Attribute, IAsyncActionFilter
    {
        public void OnActionExecuted(ActionExecutedContext context)
        {
           
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // The controller must derive from Controller, not just ControllerBase, or this cast
            // throws.
            var config = ((Controller)context.Controller).HttpContext.RequestServices.GetService(typeof(IConfiguration)) as IConfiguration;
            if (!config.GetValue<bool>("App:IsCloud"))
            {
                var sctx = await ((Controller)context.Controller).Current();
                var orgStore = ((Controller)context.Controller).HttpContext.RequestServices.GetService(typeof(IOrgStore)) as IOrgStore;
                var rootOrgs = await orgStore.GetUserOrgs(sctx.UserCode);
                if (rootOrgs.Count == 0)
                {
                    context.Result = new RedirectToRouteResult(new { Action = "NoAccess", Controller = "Account" });
                } else
                    await next();
            } else
            {
                await next();
            }
            
        }
    }
}
