/*
 * Registers WebOptimizer bundles on the service collection: seven JavaScript bundles and three CSS
 * bundles, each mapping one output URL to an ordered list of source files. The CSS bundles read
 * their sources through a PhysicalFileProvider rooted at the web root, while the JavaScript
 * bundles set no provider here.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace CrsWeb.Extensions
{ 
    public static class BundlesExtensions
    {
        /// <summary>
        /// Extension method for startup; env is used only to get WebRootPath for the CSS bundles'
        /// file providers.
        /// </summary>
        public static IServiceCollection AddBundles(this IServiceCollection services, IWebHostEnvironment env)
        {
            // In each Add call the first string is the URL the bundle is requested at, and the
            // rest are source files combined in the order listed, so script order matters:
            // codemirror.min.js comes before xml.js, which registers a mode on CodeMirror.
            services.AddWebOptimizer(pipeline =>
            {
                //production js
                pipeline.AddJavaScriptBundle("/js/app.min.js"
                    , "/lib/app/app.js"
                    , "/lib/app/banners.js"
                    , "/lib/app/handbook/handbookeditorready.js"
                    , "/lib/app/common.js"
                    , "/lib/app/orgsettings.js"
                    , "/lib/ckeditor/plugins/codemirror/js/codemirror.min.js"
                    , "/lib/ckeditor/plugins/codemirror/js/xml.js"
                    );

                //css

                pipeline.AddCssBundle("/css/app.min.css"
                    , "/css/icons.css"
                    , "/css/global.css"
                    , "/css/site.css"
                    , "/lib/ckeditor/plugins/codemirror/css/codemirror.min.css"
                    ).UseFileProvider(new PhysicalFileProvider(env.WebRootPath));
                // A single-file bundle still gets its own minified output URL, and each CSS bundle
                // creates its own PhysicalFileProvider over the same web root.
                pipeline.AddCssBundle("/css/docform.min.css", "/css/docform.css").UseFileProvider(new PhysicalFileProvider(env.WebRootPath));
                // global.css and icons.css also go into app.min.css. Here they are included again,
                // in a different order, so this bundle stands on its own.
                pipeline.AddCssBundle("/css/app-account.min.css"
                    , "/css/global.css"
                    , "/css/account.css"
                    , "/css/icons.css"
                    ).UseFileProvider(new PhysicalFileProvider(env.WebRootPath));


                // JS tasks bundles

                pipeline.AddJavaScriptBundle("/js/adminsettings.min.js"
                    , "/lib/app/adminsettings.js"
                    );

                // Five page scripts are merged into one output, and later files run after earlier
                // ones.
                pipeline.AddJavaScriptBundle("/js/docs.min.js"
                    , "/lib/app/docs.js"
                    , "/lib/app/doc.js"
                    , "/lib/app/statements.js"
                    , "/lib/app/statement.js"
                    , "/lib/app/decision.js"
                    );

                pipeline.AddJavaScriptBundle("/js/mailer.min.js"
                    , "/lib/app/mailer.js"
                    );

                pipeline.AddJavaScriptBundle("/js/pages.min.js"
                    , "/lib/app/Pages.js"
                    );

                pipeline.AddJavaScriptBundle("/js/cloudorgusersettings.min.js"
                    , "/lib/app/cloudorgusersettings.js"
                    );

                pipeline.AddJavaScriptBundle("/js/releasenotes.min.js"
                    , "/lib/app/releasenotes.js"
                    );
            });
            // Returns the same collection so registration calls can be chained.
            return services;
        }
    }
}
