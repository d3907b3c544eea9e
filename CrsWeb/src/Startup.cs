/*
 * Registers the web application's services and builds its request pipeline; the host calls
 * ConfigureServices before Configure. Services cover Data Protection keys kept in Redis when a
 * connection string is set, Identity with custom stores, hasher, validator and cookie rules, a
 * distributed cache backing session, a Quartz job every five minutes, MVC with localization and
 * Newtonsoft JSON, and a Swagger document limited to ImportApi. Configure puts forwarded headers
 * first and runs session and authentication before the cloud or on-premises middleware and
 * authorization.
 */
using System.Security.Claims;
using System.Net;
using Serilog.Context;
using ICSharpCode.SharpZipLib.GZip;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;
using StackExchange.Redis;
using Swashbuckle.AspNetCore.SwaggerGen;
using Ardalis.Result;
using Ardalis.Result.AspNetCore;
using CrsWeb.Data;
using CrsWeb.Extensions;
using CrsWeb.Filters;
using CrsWeb.Jobs;
using CrsWeb.Middleware;
using CrsWeb.Models.Identity;
using CrsWeb.Resources;
using Components;
using Components.Filters;
using ComponentsCommon.Extensions;
using ComponentsCommon.Services;
using ComponentsCommon.Services.Identity;
using ComponentsCommon.Services.Identity.Services;
using ComponentsCommon.Validation.Attributes;
using Quartz;

namespace CrsWeb;

public class Startup(IConfiguration configuration, IWebHostEnvironment env)
{
    public IConfiguration Configuration { get; } = configuration;

    public void ConfigureServices(IServiceCollection services)
    {
        #region Data Protection API
        // Data Protection API
        if (!string.IsNullOrEmpty(Configuration.GetConnectionString("RedisDataProtection")))
        {
            // Connect runs synchronously at startup. Keys stored under "DataProtection-Keys" with
            // one application name let several instances unprotect each other's cookies and
            // tokens.
            var redis = ConnectionMultiplexer.Connect(Configuration.GetConnectionString("RedisDataProtection"));
            services.AddDataProtection()
                .SetApplicationName(Configuration.GetValue<string>("App:Name", "bratavex"))
                .PersistKeysToStackExchangeRedis(redis, "DataProtection-Keys");
        }
        services.AddForwardedHeaders(Configuration);
        #endregion

        services.AddHttpContextAccessor();
        services.AddViewRenderService();

        #region Db
        services.AddDb(Configuration);
        #endregion

        #region Identity        
        // AddIdentity adds its default hasher and validators with TryAdd, so the hasher and
        // password validator registered here before it are the ones resolved.
        services.AddScoped<IRoleStore<AppRole>, AppRoleStore>();
        services.AddScoped<IUserStore<AppUser>, AppUserStore>();
        services.AddScoped<IUserRoleStore<AppUser>, AppUserStore>();
        services.AddScoped<IPasswordHasher<AppUser>, CustomPasswordHasher<AppUser>>();
        services.AddScoped<IPasswordValidator<AppUser>, CustomPasswordValidator<AppUser>>();
        services.AddScoped<IAppUserApiTokens, AppUserApiTokens>();
        services.AddIdentity<AppUser, AppRole>(options =>
        {
            //signin
            options.SignIn.RequireConfirmedPhoneNumber = false;
            // Sign-in does not wait for a confirmed email or phone, and the null
            // AllowedUserNameCharacters below turns off the user name character check.
            options.SignIn.RequireConfirmedEmail = false;

            // User settings
            options.User.AllowedUserNameCharacters = null;

            // Password settings
            options.Password.RequiredLength = 7;
            // A 7-character password like "Abc12!x" meets these settings: lowercase, uppercase,
            // digit and symbol, with no minimum of distinct characters.
            options.Password.RequiredUniqueChars = 0;
            options.Password.RequireNonAlphanumeric = true;
            options.Password.RequireLowercase = true;
            options.Password.RequireUppercase = true;
            options.Password.RequireDigit = true;
        })
        .AddClaimsPrincipalFactory<AppClaimsPrincipalFactory>()
        .AddErrorDescriber<CustomIdentityErrorDescriber>()
        .AddDefaultTokenProviders();

        services.ConfigureApplicationCookie(options =>
        {
            options.LoginPath = "/account/login";
            // App:AuthExpireTime is in minutes, 480 (eight hours) when unset; with sliding
            // expiration a request past the halfway point reissues the cookie for a fresh window.
            options.ExpireTimeSpan = TimeSpan.FromMinutes(Configuration.GetValue<int>("App:AuthExpireTime", 60 * 8));
            options.SlidingExpiration = true;
            options.Cookie.Name = "__crsuaid";
            options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
            options.Cookie.HttpOnly = true;
            options.Cookie.SameSite = SameSiteMode.Lax;
        });

        services.ConfigureOptions<CustomSecurityStampOptions>();
        #endregion

        #region Distributed
        services.AddMemoryCache();
        // With a Redis connection string, the distributed cache, and so session data, lives in
        // Redis under keys prefixed "Session_"; otherwise it stays in process memory and is lost
        // on restart.
        if (!string.IsNullOrEmpty(Configuration.GetConnectionString("Redis")))
        {
            services.AddStackExchangeRedisCache(options =>
            {
                options.Configuration = Configuration.GetConnectionString("Redis");
                options.InstanceName = "Session_";
            });
        }
        else
        {
            services.AddDistributedMemoryCache();
        }
        #endregion

        #region Session
        services.AddSession(o =>
        {
            // Session idle timeout is App:SessionExpireTime minutes, 30 when unset, separate from
            // the authentication cookie lifetime.
            o.IdleTimeout = TimeSpan.FromMinutes(Configuration.GetValue("App:SessionExpireTime", 30));
            o.Cookie.Name = "__crsusid";
            o.Cookie.SecurePolicy = CookieSecurePolicy.Always;
            o.Cookie.HttpOnly = true;
            o.Cookie.SameSite = SameSiteMode.Lax;
        });
        services.AddAntiforgery(o =>
        {
            o.SuppressXFrameOptionsHeader = true;
        });
        #endregion

        #region Quartz    
        services.AddQuartz(q =>
        {
            #region GovGate
            // Job and trigger are tied by this key; the trigger has no start time, so it fires
            // when the scheduler starts and then every 5 minutes.
            var jobKey = new JobKey("GovGateJob");
            q.AddJob<GovGateJob>(opts => opts.WithIdentity(jobKey));

            q.AddTrigger(opts => opts
                .ForJob(jobKey)
                .WithIdentity("GovGateJob-trigger")
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(5)
                .RepeatForever()));
            #endregion  
        });

        services.AddQuartzHostedService(q =>
        {
            // On shutdown the hosted scheduler lets a running GovGateJob finish before the host
            // stops.
            q.WaitForJobsToComplete = true;
        });
        #endregion

        #region Routing
        services.AddRouting(options =>
        {
            options.LowercaseUrls = true;
        });
        #endregion

        #region Localization        
        services.AddLocalization(o =>
        {
            o.ResourcesPath = "Resources";
        });   
        
        services.AddControllersWithViews(options =>
        {            
            // Result statuses map to the default HTTP codes, except NotFound, which is returned as
            // 400 instead of 404.
            options.AddResultConvention(resultStatusMap => resultStatusMap
                .AddDefaultMap()
                .For(ResultStatus.NotFound, HttpStatusCode.BadRequest)
            );
            // Filters added here apply globally to every controller action.
            options.Filters.Add<EnterpriseAttribute>();
            options.Filters.Add<BrowserCheckAttribute>();
            options.Filters.Add<EmailConfirmCheckAttribute>();
        })
        .AddDataAnnotationsLocalization()
        .AddViewLocalization()
        .AddRazorRuntimeCompilation()
        .AddNewtonsoftJson(options =>
        {
            // Use the default property (Pascal) casing.
            options.SerializerSettings.ContractResolver = new DefaultContractResolver();
        });
        #endregion

        #region Swagger
        // Only actions whose controller is ImportApi enter the document, and their descriptions
        // come from CrsWeb.xml in the base directory, which must exist when the document is
        // generated.
        services.AddSwaggerGen(c =>
        {
            // ApiController
            c.DocInclusionPredicate((title, apiDesc)
                => ((Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor)apiDesc.ActionDescriptor).ControllerName == "ImportApi"
            );
            c.IncludeXmlComments(System.IO.Path.Combine(AppContext.BaseDirectory, "CrsWeb.xml"), includeControllerXmlComments: true);
        });
        services.AddSwaggerGenNewtonsoftSupport();
        #endregion

        services.AddRazorPages();

        #region Exception
        services.AddExceptionHandler<CustomExceptionHandler>();
        #endregion

        #region Extensions
        services
            .AddBundles(env)
            .AddApp(env, Configuration);
        #endregion

        services.AddHealthChecks();
    }

    /// <summary>
    /// Request pipeline. On premises the setup wizard gate (ServerSetupMiddleware) runs after
    /// authentication; in cloud mode the tenant cookie check (CloudMiddleware) takes its place.
    /// </summary>
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IOptions<Models.AppConfig> appConfig, IOptions<CryptoServices.CryptoConfig> cryptoConfig)
    {
        // Forwarded headers run first so the scheme and client address are corrected before HSTS,
        // security headers and secure-cookie handling read the request.
        app.UseForwardedHeaders();
        // The exception middleware first offers errors to the registered CustomExceptionHandler
        // and re-executes /home/error if it does not handle them.
        app.UseExceptionHandler("/home/error");
        if (!env.IsDevelopment())
        {
            // HSTS is sent only outside Development, so local HTTP runs are not pinned to HTTPS by
            // the browser.
            app.UseHsts();
        }

        app.UseNWebSec(env, appConfig.Value, cryptoConfig.Value);

        // WebOptimizer precedes static files so bundled and minified assets are served before the
        // plain file lookup.
        app.UseWebOptimizer();
        app.UseStaticFiles();

        app.UseRouting();

        // Session and authentication must run before the cloud or setup middleware so that
        // middleware can read the session and the signed-in user.
        app.UseSession();
        app.UseAuthentication();

        if (appConfig.Value.IsCloud)
        {
            app.UseMiddleware<CloudMiddleware>();
        }
        else
        {
            app.UseMiddleware<ServerSetupMiddleware>();
        }

        app.UseAuthorization();

        app.UseSwagger();
        app.UseSwaggerUI();

        app.UseEndpoints(endpoints =>
        {
            // The area route is tried first and matches only when the first segment names an
            // existing area; an empty path falls to the default route and reaches Docs/Index.
            endpoints.MapControllerRoute("areas", "{area:exists}/{controller}/{action=Index}/{id?}");
            endpoints.MapControllerRoute("default", "{controller=Docs}/{action=Index}/{id?}");
            endpoints.MapRazorPages();
            // No health checks are registered, so /health reports Healthy whenever the app is
            // serving requests.
            endpoints.MapHealthChecks("/health");
        });
    }
}
