/*
 * Renders a Razor view with a model into an HTML string, outside any real request. It builds a
 * bare HTTP context on the injected service provider and looks up the view. It then wraps the
 * model in new view data and temp data, and collects the output in an in-memory writer.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Components.Services
{
    public class ViewRenderService : IViewRenderService
    {
        private readonly IRazorViewEngine _razorViewEngine;
        private readonly ITempDataProvider _tempDataProvider;
        private readonly IServiceProvider _serviceProvider;

        public ViewRenderService(IRazorViewEngine razorViewEngine,
            ITempDataProvider tempDataProvider,
            IServiceProvider serviceProvider)
        {
            _razorViewEngine = razorViewEngine;
            _tempDataProvider = tempDataProvider;
            _serviceProvider = serviceProvider;
        }

        public async Task<string> RenderToStringAsync(string viewName, object model)
        {
            // RequestServices must be set so the view can resolve injected services. Route data
            // and the action descriptor are empty, so anything in the view that reads the current
            // route or action finds nothing.
            var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());

            using (var sw = new StringWriter())
            {
                // Passing false for isMainPage makes the engine skip _ViewStart files. Any layout
                // set there is therefore not applied.
                var viewResult = _razorViewEngine.FindView(actionContext, viewName, false);

                // Rendering stops here when the name resolves to no view.
                if (viewResult.View == null)
                {
                    throw new ArgumentNullException($"{viewName} does not match any available view");
                }

                // With EmptyModelMetadataProvider, the view gets no metadata from attributes on
                // the model's properties.
                var viewDictionary = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary())
                {
                    Model = model
                };

                var viewContext = new ViewContext(
                    actionContext,
                    viewResult.View,
                    viewDictionary,
                    new TempDataDictionary(actionContext.HttpContext, _tempDataProvider),
                    sw,
                    new HtmlHelperOptions()
                );

                // Output builds up in the writer during rendering, so the string is read only
                // after RenderAsync completes.
                await viewResult.View.RenderAsync(viewContext);
                return sw.ToString();
            }
        }
    }
}
