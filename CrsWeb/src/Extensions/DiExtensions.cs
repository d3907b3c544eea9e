#pragma warning disable CS0618
using System.Runtime.Loader;
using CrsWeb.Data;
using CrsWeb.Models;
using CrsWeb.Models.Org;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Services.CRS.SOAP;
using ComponentsMs;
using ComponentsOra;
using ComponentsPg;
using Components;
using Components.Interfaces;
using Components.Services.Page;
using ComponentsCommon;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Email;
using ComponentsCommon.Services.RefBook;
using ComponentsCommon.Services.Sms;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using NWebsec.Core.Common.HttpHeaders.Configuration;
using NWebsec.Core.Common.Middleware.Options;
using CryptoServices;
using Npgsql;
using UAParser.FormFactor;

namespace CrsWeb.Extensions;

/// <summary>
/// Class contains extensions for dependency injection
/// </summary>
public static class DiExtensions
{
    /// <summary>
    /// Method configures application dependency injection
    /// </summary>
    /// <param name="services">declaration of services to configure</param>
    /// <param name="env">environment to use</param>
    /// <param name="configuration">configuration parameters to use</param>
    public static void AddApp(this IServiceCollection services, IWebHostEnvironment env, IConfiguration configuration)
    {
        // resources
        services.AddSingleton(p => new ResourcesService(p.GetService<IStringLocalizer<GlobalResource>>(), p.GetService<IStringLocalizer<MessagesResource>>(), p.GetService<IStringLocalizer<ButtonsResource>>(), p.GetService<IStringLocalizer<CrsResource>>()));

        // cryptography
        services.AddCrypto(options => { configuration.GetSection("Crypto").Bind(options); });

        // email service
        services.AddScoped<IEmailService>(sp => {
            var db = sp.GetService(typeof(IDb)) as IDb;
            var logger = sp.GetService<ILogger<EmailService>>();

            // The concrete database type picks where SMTP settings come from; it is compared
            // exactly, so a subclass of one of these types falls through to the empty
            // configuration at the end.
            if (db!.GetType() == typeof(PgDb<DbConnectionName>)) {
                // For Postgres a new PgDb is built from the configuration instead of reusing the
                // resolved one, and ServerSetupService gets null for its second dependency, so
                // only members that avoid it may be used here.
                var pgDb = new PgDb<DbConnectionName>(configuration);
                var ssService = sp.GetService(typeof(ILogger<ServerSetupService>)) as ILogger<ServerSetupService>;
                var serverSetup = new ServerSetupService(pgDb, null, ssService);
                // The SMTP settings are read once, synchronously, when the scoped EmailService is
                // created; a failure while reading them surfaces as an exception when EmailService
                // is resolved.
                return new EmailService(logger, serverSetup.GetSmtpConfig().Result);
            }


            // For SQL Server and Oracle the registered IServerSetupService is resolved from the
            // same scope, so it must stay registered for these database kinds.
            if (db!.GetType() == typeof(MsDb<DbConnectionName>))
            {
                var setupService = sp.GetService(typeof(IServerSetupService)) as IServerSetupService;
                return new EmailService(logger, setupService!.GetSmtpConfig().Result);
            }

            // Both Oracle variants share the same path.
            if (db!.GetType() == typeof(OraDb<DbConnectionName>) || db!.GetType() == typeof(OraDbExt<DbConnectionName>))
            {
                var setupService = sp.GetService(typeof(IServerSetupService)) as IServerSetupService;
                return new EmailService(logger, setupService!.GetSmtpConfig().Result);
            }

            // Any other database type gets an empty EmailConfiguration rather than an error, so
            // the application still starts without mail settings.
            return new EmailService(logger, new EmailConfiguration());
        });

        // SMS service (codes for phone change and password reset); the provider address comes
        // from table HBSMSPROVIDERS, the account from the "Sms" section
        services.AddSms(options => { configuration.GetSection("Sms").Bind(options); });

        // context service
        services.AddSingleton<IContextService, ContextService>();

        // components
        services.AddComponents();
        services.Configure<ComponentsConfig>(configuration.GetSection("Components"));

        // browser defiinitions
        services.AddSingleton<IUAParser>(Parser.GetDefault());

        // ref book store
        services.Replace(ServiceDescriptor.Scoped<IRefBookStore, RefBookStore>());
        // Page and reference-book stores are scoped, so one instance is shared per request.
        services.Replace(ServiceDescriptor.Scoped<IPageStore, PageStore>());

        // view render service
        ComponentsExtensions.AddViewRenderService(services);

        // app config
        services.Configure<AppConfig>(options => { configuration.GetSection("App").Bind(options); });

        // organisation store
        services.AddScoped<IOrgStore, OrgStore>();

        // xml service
        services.AddScoped<IXmlService, XmlService>();

        // server setup service
        services.AddScoped<IServerSetupService, ServerSetupService>();

        // docs service
        services.AddScoped<IDocsService, DocsService>();

        // statements service
        services.AddScoped<IStatementsService, StatementsService>();

        // doc service
        services.AddScoped<IDocService, DocService>();

        // import service
        services.AddScoped<IImportService, ImportService>();

        // gov gate service
        services.AddScoped<IGovGateService, GovGateService>();

        // print template manager
        services.AddScoped<IPrintTmplMgr, PrintTmplMgr>();

        // licence manager
        services.AddScoped<ILicenceManager, LicenceManager>();
        
        // cloud setup service
        services.AddScoped<ICloudSetupService, CloudSetupService>();

        // release notes service
        services.AddScoped<IReleaseNotesService, ReleaseNotesService>();
        
        // statement service
        services.AddScoped<IStatementService, StatementService>();
    }
    
    /// <summary>
    /// Configure and use NWebSec settings
    /// </summary>
    /// <param name="app">application builder to use</param>
    /// <param name="env">enviromnet to use</param>
    /// <param name="config">application configuration to use</param>
    /// <param name="cryptoConfig">cryptography configuration</param>

    public static void UseNWebSec(this IApplicationBuilder app, IWebHostEnvironment env, AppConfig config, CryptoConfig cryptoConfig)
    {
        // xss protection
        app.UseXXssProtection(opts => { opts.EnabledWithBlockMode(); });

        // frame options
        app.UseXfo(s => { s.SameOrigin(); });

        // csp
        var childSources = new List<string>
        {
            "data:",
            "blob:",
            cryptoConfig.CryptoProviderUrl,
            cryptoConfig.SmartIdUrl,
            config.BratavexMainUrl,
            "https://docs.google.com"
        };

        // The optional Torvito frame source is allowed only when that provider is configured; a null
        // Torvito section counts as not configured.
        if (cryptoConfig.Torvito?.Configured ?? false)
        {
            childSources.Add(cryptoConfig.Torvito.Url);
        }
        
        // Frames and workers may load only from the crypto provider, SmartId, main site and
        // document hosts listed above, plus data and blob URLs; a new embedded service needs its
        // origin added to childSources or the browser blocks it.
        app.UseCsp(opts => {
            // Inline scripts and styles stay allowed, and HTTPS images from any host are accepted,
            // because the policy lists them explicitly.
            opts.BlockAllMixedContent()
                .StyleSources(s => s.Self().UnsafeInline())
                .FontSources(s => s.Self())
                .ImageSources(s => s.Self().CustomSources("https:", "data:", "blob:"))
                .FormActions(s => s.Self())
                .ScriptSources(s => s.Self().UnsafeInline().CustomSources("https://static.cloudflareinsights.com", "https://www.google-analytics.com", "https://www.googletagmanager.com"))
                .ChildSources(s => s.Self().CustomSources(childSources.ToArray()));
        });

        // XContentTypeOptions
        app.UseXContentTypeOptions();

        // Referrer Policy
        app.UseReferrerPolicy(opts => { opts.StrictOriginWhenCrossOrigin(); });
    }
}
