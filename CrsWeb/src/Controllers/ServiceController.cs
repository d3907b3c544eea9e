/*
 * Provides anonymous service endpoints for the web client and maintenance actions for cloud
 * deployments. The simple actions return cached script resources, a keep-alive reply, a host and
 * process identifier, and a fixed contact list. The three Developer actions act only when
 * AppConfig.IsCloud is set. They list all database names through the injected ICloudSetupService,
 * then, for each name, build a PgDb bound to that database and run one job, stopping at the first
 * failure. Services built per database take their loggers and ICrypto from the request's service
 * provider, because their database is chosen at run time.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Ardalis.Result;
using ComponentsPg;
using CrsWeb.Data;
using CrsWeb.Models;
using CrsWeb.Models.Service;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.SOAP;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Npgsql;
using Components.Utility;
using Components.Filters;
using CryptoServices;

namespace CrsWeb.Controllers;

[AllowAnonymous]
public class ServiceController : Controller
{
	private readonly ILogger<ServiceController> _logger;
	private readonly ResourcesService _resources;
	private readonly IGovGateService _govGateService;
	private readonly IOptions<AppConfig> _appConfig;
	private readonly ICloudSetupService _cloudSetupService;
	private readonly IConfiguration _configuration;

	public ServiceController(ILogger<ServiceController> logger, ResourcesService res, IGovGateService govGateService, IOptions<AppConfig> appConfig, ICloudSetupService cloudSetupService, IConfiguration configuration)
	{
		_logger = logger;
		_resources = res;
		_govGateService = govGateService;
		_appConfig = appConfig;
		_cloudSetupService = cloudSetupService;
		_configuration = configuration;
	}

	/// <summary>
	/// Clients and proxies may keep the script for the full duration, so changed resource text can
	/// take that long to reach browsers.
	/// </summary>
	[ResponseCache(Location = ResponseCacheLocation.Any,
		Duration = 18000,	// 300m = 5h
		VaryByHeader = "none")]
	public ContentResult GetResources()
	{
		return Content(_resources.Js, "text/javascript", Encoding.UTF8);
	}

	/// <summary>
	/// Accepts only POST and replies with plain "Ok".
	/// </summary>
	[HttpPost]
	public IActionResult KeepAlive()
    {
        return Content("Ok");
	}

	/// <summary>
	/// Gives the host name plus the current process id, for example "web01[4120]". Any failure
	/// yields an empty string.
	/// </summary>
	public string ServerInfo()
	{
		string info = string.Empty;
		try
		{
			info = Dns.GetHostName() + $"[{Process.GetCurrentProcess().Id}]";
		}
		catch { }
		return info;
	}

	/// <summary>
	/// Renders a fixed, single-entry contact list as a partial view.
	/// </summary>
	public IActionResult Contacts()
	{
		List<ContactViewModel> model = new()
		{
			new ContactViewModel
			{
				Title = "Підтримка спеціаліста \"СОТА CRS\"",
				Phones = ["+38 (000) 000-00-01", "+38 (000) 000-00-02"],
				Email = "support@vendor.example"
			}
		};

		return PartialView(model);
	}

	/// <summary>
	/// Outside cloud mode nothing runs and OK is returned. Databases are converted one after
	/// another. The first failing conversion ends the loop and returns its Result, so databases
	/// already converted stay converted and later ones are left untouched.
	/// </summary>
	[Roles("Developer")]
	public async Task<IActionResult> UpdateDb()
	{
		if (_appConfig.Value.IsCloud)
		{
			_logger.LogInformation("Початок оновлення баз даних");
			var dbNames = await _cloudSetupService.GetAllDbNames();
			if (!dbNames.IsSuccess) return new JsonResponse(dbNames);

			var cloudSetupServiceLogger = this.HttpContext.RequestServices.GetService<ILogger<CloudSetupService>>();
			foreach (var dbName in dbNames.Value)
			{
				// The callback changes only the DefaultConnection database name, so other
				// connection names keep their configured databases.
				PgDb<DbConnectionName> pgDb = new(_configuration, (type, builder) =>
				{
					if (type == DbConnectionName.DefaultConnection)
						builder.Database = dbName;
				});
				CloudSetupService cloudSetupService = new (pgDb, cloudSetupServiceLogger, null);
				var loggerConvert = this.HttpContext.RequestServices.GetService<ILogger<DBConvert>>();
				_logger.LogInformation("Початок розгортання оновлення бази {dbName}", dbName);
				DBConvert dBConvert = new DBConvert(loggerConvert, pgDb, _configuration);
				var resultConvert = await dBConvert.Convert();
				if (!resultConvert.IsSuccess) return new JsonResponse(resultConvert);
			}
		}
		return Content("OK");
	}

	/// <summary>
	/// Follows the same per-database loop as UpdateDb, but each CloudSetupService gets a DocService
	/// built on the same PgDb, so SetXmlNames works against that database.
	/// </summary>
	[Roles("Developer")]
	public async Task<IActionResult> SetXmlNames()
	{
		if(_appConfig.Value.IsCloud)
		{
			var dbNames = await _cloudSetupService.GetAllDbNames();
			if (!dbNames.IsSuccess) return new JsonResponse(dbNames);

			var cloudSetupServiceLogger = this.HttpContext.RequestServices.GetService<ILogger<CloudSetupService>>();
			var docServiceLogger = this.HttpContext.RequestServices.GetService<ILogger<DocService>>();
			var crypto = this.HttpContext.RequestServices.GetService<ICrypto>();
		
			foreach (var dbName in dbNames.Value)
			{

				PgDb<DbConnectionName> pgDb = new(_configuration, (type, builder) =>
				{
					if (type == DbConnectionName.DefaultConnection)
						builder.Database = dbName;
				});
				DocService docService = new DocService(pgDb, docServiceLogger, crypto);
				CloudSetupService cloudSetupService = new(pgDb, cloudSetupServiceLogger, docService);
				var resultSetXml = await cloudSetupService.SetXmlNames(dbName);
				if (!resultSetXml.IsSuccess) return new JsonResponse(resultSetXml);
			}
		}
		return Content("OK");
	}

	/// <summary>
	/// Mirrors SetXmlNames but calls SetDocStanFromXmlNames, and a failure stops the loop the same
	/// way.
	/// </summary>
	[Roles("Developer")]
	public async Task<IActionResult> SetDocStanFromXmlNames()
	{
		if (_appConfig.Value.IsCloud)
		{
			var dbNames = await _cloudSetupService.GetAllDbNames();
			if (!dbNames.IsSuccess) return new JsonResponse(dbNames);

			var cloudSetupServiceLogger = this.HttpContext.RequestServices.GetService<ILogger<CloudSetupService>>();
			var docServiceLogger = this.HttpContext.RequestServices.GetService<ILogger<DocService>>();
			var crypto = this.HttpContext.RequestServices.GetService<ICrypto>();

			foreach (var dbName in dbNames.Value)
			{

				PgDb<DbConnectionName> pgDb = new(_configuration, (type, builder) =>
				{
					if (type == DbConnectionName.DefaultConnection)
						builder.Database = dbName;
				});
				DocService docService = new DocService(pgDb, docServiceLogger, crypto);
				CloudSetupService cloudSetupService = new(pgDb, cloudSetupServiceLogger, docService);
				var resultSetStan = await cloudSetupService.SetDocStanFromXmlNames(dbName);
				if (!resultSetStan.IsSuccess) return new JsonResponse(resultSetStan);
			}
		}
		return Content("OK");
	}
}
