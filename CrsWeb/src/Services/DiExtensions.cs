/*
 * Registers the web app's services with dependency injection and sets the security headers its
 * responses carry. AddApp registers singletons, options bound from the Crypto, Components and App
 * configuration sections, and scoped stores and services. These include an email service whose
 * SMTP settings depend on which database class is registered as IDb. UseNWebSec adds
 * X-XSS-Protection, X-Frame-Options, Content-Security-Policy, X-Content-Type-Options and
 * Referrer-Policy middleware, with the CSP child sources taken from crypto and app settings.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Components;
using Components.Interfaces;
using Components.Services.Page;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Email;
using ComponentsCommon.Services.RefBook;
using CryptoServices;
using CrsWeb.Data;
using CrsWeb.Models;
using CrsWeb.Models.Org;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Services.CRS.SOAP;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace CrsWeb.Services;

public static class DiExtensions
{
    public static void AddApp(this IServiceCollection services, IWebHostEnvironment env, IConfiguration configuration)
    {
        // AddSingleton ------------------------------------------
        services.AddSingleton(p => new ResourcesService(p.GetService<IStringLocalizer<GlobalResource>>(), p.GetService<IStringLocalizer<MessagesResource>>(), p.GetService<IStringLocalizer<ButtonsResource>>(), p.GetService<IStringLocalizer<CrsResource>>()));
        services.AddCrypto((options) => configuration.GetSection("Crypto").Bind(options));

        // AddScoped ---------------------------------------------
        services.AddScoped<IEmailService>(sp =>
        {
            // Відправка email через безпосереднє підключення до скмпу
            var db = sp.GetService(typeof(ComponentsCommon.Interfaces.IDb)) as ComponentsCommon.Interfaces.IDb;

            var logger = sp.GetService<ILogger<EmailService>>();
            // The database class is compared by exact type, so a subclass of any of these classes
            // falls through to the default configuration at the end.
            if (db.GetType() == typeof(CrsWeb.Data.PgDb))
            {
                // In the PgDb branch a separate PgDb is built from configuration, and a
                // ServerSetupService is created by hand with null as its second argument instead
                // of being resolved from the container.
                var pgDb = new CrsWeb.Data.PgDb(configuration);
                var s = sp.GetService(typeof(ILogger<CrsWeb.Services.CRS.ServerSetupService>)) as ILogger<CrsWeb.Services.CRS.ServerSetupService>;
                var srv = new CrsWeb.Services.CRS.ServerSetupService(pgDb, null, s);
                // GetSmtpConfig is waited on through Result, so the factory blocks until the SMTP
                // settings are read, and a failure surfaces as an AggregateException.
                return new EmailService(logger, srv.GetSmtpConfig().Result);
            }
            else if (db.GetType() == typeof(CrsWeb.Data.MsDb))
            {
                // The MsDb and OraDb branches use the scoped IServerSetupService registered
                // further down; order does not matter because this factory runs only when
                // IEmailService is resolved.
                var srv = sp.GetService(typeof(CrsWeb.Services.CRS.IServerSetupService)) as CrsWeb.Services.CRS.IServerSetupService;
                return new EmailService(logger, srv.GetSmtpConfig().Result);
            }
            else if (db.GetType() == typeof(CrsWeb.Data.OraDb))
            {
                var srv = sp.GetService(typeof(CrsWeb.Services.CRS.IServerSetupService)) as CrsWeb.Services.CRS.IServerSetupService;
                return new EmailService(logger, srv.GetSmtpConfig().Result);
            }
            else
            {
                // Any other database type gets an email service with a newly constructed
                // EmailConfiguration.
                return new EmailService(logger, new EmailConfiguration());
            }
        });

        // AddSingleton ------------------------------------------
        services.AddSingleton<IContextService, ContextService>();
        services.Configure<ComponentsConfig>(configuration.GetSection("Components"));
        // One parser instance from GetDefault is shared by the whole application.
        services.AddSingleton<UAParser.FormFactor.IUAParser>(UAParser.FormFactor.Parser.GetDefault());

        services.AddScoped<IRefBookStore, RefBookStore>();
        services.AddScoped<IPageStore, Components.Services.Page.PageStore>();

        // Custom components
        services.AddViewRenderService();

        services.Configure<AppConfig>((options) => configuration.GetSection("App").Bind(options));

        services.AddScoped<IOrgStore, OrgStore>();
        services.AddScoped<IXmlService, XmlService>();
        services.AddScoped<IServerSetupService, ServerSetupService>();
        services.AddScoped<IDocsService, DocsService>();
        services.AddScoped<IStatementsService, StatementsService>();
        services.AddScoped<IDocService, DocService>();
        services.AddScoped<IImportService, ImportService>();
        services.AddScoped<IGovGateService, GovGateService>();
        services.AddScoped<IPrintTmplMgr, PrintTmplMgr>();
        services.AddScoped<ILicenceManager, LicenceManager>();
        services.AddScoped<ICloudSetupService, CloudSetupService>();
        services.AddScoped<IReleaseNotesService, ReleaseNotesService>();
        services.AddScoped<IStatementService, StatementService>();
    }

    /// <summary>
    /// Подключение заголовка NWebsec
    /// </summary>
    public static void UseNWebSec(this IApplicationBuilder app, IWebHostEnvironment env, AppConfig config, CryptoServices.CryptoConfig cryptoConfig)
    {
        // Enables the browser XSS filter in block mode and allows framing only from the same
        // origin.
        app.UseXXssProtection(opts => opts.EnabledWithBlockMode());
        app.UseXfo(s => s.SameOrigin());

        // Підключення до зовнішніх джерел ------------
        List<string> childSources =
        [
            "data:", // Для відображення pdf фвйлу у тегу embed
            "blob:",
            cryptoConfig.CryptoProviderUrl,
		    cryptoConfig.SmartIdUrl,
			config.BratavexMainUrl,
            "https://docs.google.com",
			];
        // Додавання ПУМБ Для перевірки сертифікатів(назва умовна Retrival у Довідці).
        if (cryptoConfig.Torvito?.Configured ?? false)
            childSources.Add(cryptoConfig.Torvito.Url);

        // Styles and scripts allow inline code, images may come from any https, data or blob
        // source, and forms post only to this origin. Frames and embedded content may load only
        // from this origin plus the list built above, which gains the Torvito URL only when that
        // service reports itself configured.
        app.UseCsp(opts => opts
            .BlockAllMixedContent()
            .StyleSources(s => s.Self().UnsafeInline())
            .FontSources(s => s.Self())
            .ImageSources(s => s.Self().CustomSources("https:", "data:", "blob:"))
            .FormActions(s => s.Self())
            .ScriptSources(s => s.Self().UnsafeInline().CustomSources(
                "https://static.cloudflareinsights.com",
                "https://www.google-analytics.com",
                "https://www.googletagmanager.com"
                ))
            // Дочірні джерела
            .ChildSources(s => s.Self().CustomSources(childSources.ToArray())));

        app.UseXContentTypeOptions();
        // Adds nosniff and sends only the origin on cross-origin requests, with no referrer on a
        // downgrade from HTTPS.
        app.UseReferrerPolicy(opts => opts.StrictOriginWhenCrossOrigin());
    }
}
