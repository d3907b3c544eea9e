/*
 * Action filter that rejects requests that have no usable Authorization header value and, for
 * accepted requests, stores the token in HttpContext.Items under "token". OnActionExecuting
 * resolves the org store from the request's services and records the current HttpRequest in an
 * AsyncLocal. It then reads the first header value and asks ValidateTokenAsync about it, blocking
 * on the result. Setting context.Result short-circuits the action with a 400 response. The static
 * GetToken reads the same header back from the AsyncLocal, so it only works within the async flow
 * of a request that has already passed through OnActionExecuting.
 */
using CrsWeb.Models.Org;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;
using System.Threading;

namespace CrsWeb.Models
{
    public class AuthorizeFilter : Attribute, IActionFilter
    {


        OrgStore _orgStore;
        /// <summary>
        /// The field is static, but its value is per async flow: each request sees the HttpRequest
        /// set by its own OnActionExecuting call, and that value carries into the request's awaited
        /// continuations.
        /// </summary>
        static readonly AsyncLocal<HttpRequest> _request = new AsyncLocal<HttpRequest>();

        public void OnActionExecuted(ActionExecutedContext context)
        { }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            _orgStore = (OrgStore)context.HttpContext.RequestServices.GetService(typeof(IOrgStore));
            var request = context.HttpContext.Request;
            _request.Value = request;

            var HeaderAuthorization = request.Headers.TryGetValue("Authorization", out var token);
            var auth = string.Empty;

            if (token.FirstOrDefault() != null)
            {
                auth = token.FirstOrDefault();

                if (string.IsNullOrEmpty(auth))
                {
                    context.Result = new BadRequestObjectResult(new ResultDetail<string>("Даний токен не існує"));
                    return;
                }
            }
            else
            {
                context.Result = new BadRequestObjectResult(new ResultDetail<string>("Даний токен не існує"));
            }

            if (string.IsNullOrEmpty(auth) || _orgStore.ValidateTokenAsync(0, auth).GetAwaiter().GetResult())
            {
                context.Result = new BadRequestObjectResult(new ResultDetail<string>("Даний токен не існує"));
            }
            else
            {
                //для того, щоби не було помилки
                context.Result = null;

                var controller = (ControllerBase)context.Controller;
                // Items.Add throws if "token" is already present, so the key must not have been
                // added earlier in the same request.
                controller.HttpContext.Items.Add("token", auth);
            }    
                       
        }
        
        public static string GetToken()
        {
            // Throws if _request.Value was never set in this flow. Otherwise it returns the raw
            // header value, or an empty string when the header is missing or its first value is
            // empty.
            var HeaderAuthorization = _request.Value.Headers.TryGetValue("Authorization", out var token);

            if (token.FirstOrDefault() != null)
            {
                var auth = token.FirstOrDefault();

                if (string.IsNullOrEmpty(auth))
                {
                    return string.Empty;
                }
                else
                {
                    return auth;
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
