/*
 * Runs the first-run server setup wizard in this order: database connection, schema conversion,
 * SMTP settings, administrator account and e-mail confirmation. The database choice is stored as
 * serversettings.json in the current working directory. DBSetup reads that file back to prefill
 * its form and overwrites it on post; every other step goes through IServerSetupService. Several
 * steps check the state of later steps (SMTP configured, admin registered, e-mail confirmed), so
 * they can skip ahead or return home. The confirmation token is Base64Url-encoded by
 * SendEmailConfirmation for the e-mail and decoded again in EmailConfirmation before Identity
 * checks it.
 */
using Ardalis.Result;
using CrsWeb.Data;
using CrsWeb.Models.ServerSetup;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ComponentsCommon.Services.Email;
using Components.Services;
using Components.Utility;
using Npgsql;
using DbType = CrsWeb.Models.ServerSetup.DBTypes;

namespace CrsWeb.Controllers;

public class ServerSetupController : Controller
{
	private readonly UserManager<AppUser> _userManager;
	private readonly SignInManager<AppUser> _signInManager;
	private readonly IViewRenderService _viewRenderService;
	private readonly IEmailService _emailSender;
	private readonly ResourcesService _resources;
	private readonly IServerSetupService _serverSetupService;
	private readonly ILogger<ServerSetupController> _logger;

	public ServerSetupController(
		UserManager<AppUser> userManager, SignInManager<AppUser> signInManager,
		IViewRenderService viewRenderService, IEmailService emailSender, ResourcesService res, IServerSetupService serverSetupService,
		ILogger<ServerSetupController> logger)
	{
		_userManager = userManager;
		_signInManager = signInManager;
		_viewRenderService = viewRenderService;
		_emailSender = emailSender;
		_resources = res;
		_serverSetupService = serverSetupService;
		_logger = logger;
	}

	public IActionResult Welcome()
	{
		return View();
	}

	public IActionResult DBSetup()
	{
		// A missing file or an empty DefaultConnection falls through to a blank form.
		var fn = Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json");
		if (System.IO.File.Exists(fn))
		{
			var json = System.IO.File.ReadAllText(fn);
			DbConfiguration dbConfig = JsonConvert.DeserializeObject<DbConfiguration>(json);
			DBSetupModel model = new DBSetupModel();
			if (!String.IsNullOrEmpty(dbConfig.ConnectionStrings.DefaultConnection))
			{
				// Host, port and database are taken apart per provider. SQL Server keeps
				// DataSource as "host,port", so "db01,1433" gives db01 and 1433. PostgreSQL
				// exposes them as builder properties. Any other kind is read as an Oracle
				// DataSource "host:port/service", so "ora1:1521/XE" splits into ora1, 1521 and XE.
				switch ((DbType)dbConfig.DbKind)
				{
					case DbType.MS:
						SqlConnectionStringBuilder builderMs = new SqlConnectionStringBuilder(dbConfig.ConnectionStrings.DefaultConnection);
						string[] addressesMs = builderMs.DataSource.Split(',');
						model.HostName = addressesMs[0];
						model.Port = Convert.ToInt32(addressesMs[1]);
						model.DBName = builderMs.InitialCatalog;
						model.UserName = builderMs.UserID;
						model.UserPass = builderMs.Password;

						break;
					case DbType.PG:
						NpgsqlConnectionStringBuilder builderPg = new NpgsqlConnectionStringBuilder(dbConfig.ConnectionStrings.DefaultConnection);
						model.HostName = builderPg.Host;
						model.Port = builderPg.Port;
						model.DBName = builderPg.Database;
						model.UserName = builderPg.Username;
						model.UserPass = builderPg.Password;

						break;
					default:
						Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder builder = new Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder(dbConfig.ConnectionStrings.DefaultConnection);
						string[] addresses = builder.DataSource.Split([':', '/']);
						model.HostName = addresses[0];
						model.Port = Convert.ToInt32(addresses[1]);
						model.DBName = addresses[2];
						model.UserName = builder.UserID;
						model.UserPass = builder.Password;
						break;
				}

				// DbKind is cast between the RDBMS type saved in the file and the DBTypes used by
				// the form, so the selected type survives the round trip only while both enums
				// share numeric values.
				model.Type = (DbType)dbConfig.DbKind;
				return View(model);
			}
		}
		return View();
	}

	/// <summary>
	/// Returns a bare bool: true once the file is written, false with the exception logged if
	/// building the connection string, serializing or writing fails. NullValueHandling.Ignore
	/// leaves null properties out of the JSON.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public bool DBSetup(DBSetupModel model)
	{
		try
		{
			DbConfiguration dbConfig = new DbConfiguration
			{
				ConnectionStrings = new ConnectionStrings(),
				DbKind = (ComponentsCommon.Interfaces.RDBMS)model.Type
			};
			dbConfig.ConnectionStrings.DefaultConnection = _serverSetupService.GetConnectionString(model);
			var json = JsonConvert.SerializeObject(dbConfig, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

			System.IO.File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json"), json);
			_logger.LogInformation(Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json") + " created with db configuration");
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json") + " creation failed");
			return false;
		}
	}


	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<bool> TestConnection(DBSetupModel model)
	{
		// An invalid model and any exception from the service both give false; only the exception
		// is logged.
		if (ModelState.IsValid)
		{
			try
			{
				var res = await _serverSetupService.TestConnection(model);
				return res;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to test connection");
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// After a successful conversion, JsonResponse(1) is returned only when SMTP is configured, an
	/// admin exists and the admin's e-mail is confirmed; the checks short-circuit in that order.
	/// Otherwise the conversion Result itself is returned, whether it succeeded or failed.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> DBConvert()
	{
		var res = await _serverSetupService.DBConvert();
		if (res.IsSuccess)
		{
			var smtp = await _serverSetupService.IsSMTPConfig();
			if (smtp && await _serverSetupService.IsAdminRegistered() && await _serverSetupService.IsEmailConfirmed()) return new JsonResponse(1);
		}
		return new JsonResponse(res);
	}

	/// <summary>
	/// The stored password is not copied into the model, so that field shows empty, and a null
	/// SmtpUseSsl reads as false.
	/// </summary>
	public async Task<IActionResult> SMTPSetup()
	{
		var smtpData = await _serverSetupService.GetSmtpConfig();
		if (smtpData is not null)
		{
			var model = new SMTPSetupModel
			{
				Server = smtpData.SmtpServer,
				Port = smtpData.SmtpPort,
				SSL = smtpData.SmtpUseSsl == true,
				UserName = smtpData.SmtpUsername,
				Sender = smtpData.From.Address
			};
			return View(model);
		}
		return View();
	}

	/// <summary>
	/// The sender display name is fixed here; only the address comes from the form. After a
	/// successful save the user is sent home if the admin exists with a confirmed e-mail, otherwise
	/// to AdminRegister.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> SMTPSetup(SMTPSetupModel model)
	{
		EmailConfiguration emailConfig = new EmailConfiguration();
		emailConfig = new EmailConfiguration
		{
			SmtpServer = model.Server,
			SmtpPort = model.Port,
			SmtpUseSsl = model.SSL,
			SmtpUsername = model.UserName,
			SmtpPassword = model.Password,
			From = new EmailAddress()
			{
				Name = ("СОТА CRS"),
				Address = model.Sender
			}
		};
		_logger.LogInformation("Start writing SMTP configuration to DB");
		var result = await _serverSetupService.SaveSmtpConfig(emailConfig);
		if (result.IsSuccess)
		{
			_logger.LogInformation("Writing SMTP configuration to DB success");
			bool adminRegistered = await _serverSetupService.IsAdminRegistered();
			if (adminRegistered && await _serverSetupService.IsEmailConfirmed()) return Redirect("/");
			return RedirectToAction(nameof(AdminRegister));
		}
		ModelState.AddModelError(string.Empty, "Помилка збереження SMTP конфігурації");
		return View(model);
	}

	/// <summary>
	/// Prefills the name and e-mail of a stored admin. Any lookup failure is logged and an empty
	/// form is shown.
	/// </summary>
	public async Task<IActionResult> AdminRegister()
	{
		try
		{
			var adminId = await _serverSetupService.GetAdminId();
			if (adminId is not null)
			{
				AppUser user = await _userManager.FindByIdAsync(adminId.Value.ToString());
				var model = new AdminRegisterModel
				{
					Name = user.Name,
					Email = user.Email,
				};
				return View(model);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "AdminRegister");
		}
		return View();
	}

	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> AdminRegister(AdminRegisterModel model)
	{
		if (!ModelState.IsValid) return View(model);

		// Runs before the account is created, whatever CreateAsync later returns.
		await _serverSetupService.TruncateUsers();
		AppUser user = new AppUser
		{
			Name = model.Name,
			UserName = model.Email,
			Email = model.Email
		};
		// The e-mail doubles as UserName, which lets FindByNameAsync(model.Email) reload the
		// account just created before the Admin role is added.
		IdentityResult result = await _userManager.CreateAsync(user, model.Password);
		if (result.Succeeded)
		{
			AppUser newUser = await _userManager.FindByNameAsync(model.Email);
			await _userManager.AddToRoleAsync(newUser, "Admin");
			_logger.LogInformation("Admin user created");
			// A send failure keeps the created account, logs the errors and shows a
			// service-unavailable message on the Email field.
			var resEmail = await SendEmailConfirmation(newUser);
			if (resEmail.IsSuccess) return RedirectToAction(nameof(EmailConfirmation));
			else
			{
				_logger.LogError("Помилки при відправці листа: {error}", string.Join("; ", resEmail.Errors));
				ModelState.AddModelError("Email", _resources.Messages["serviceNotAvailable"]);
			}
		}
		else
		{
			// Identity failures, such as password rules, are shown as form-wide errors.
			foreach (IdentityError error in result.Errors)
				ModelState.AddModelError(string.Empty, error.Description);
		}

		return View(model);
	}

	/// <summary>
	/// Resends the confirmation to the stored admin and reports the outcome as a bool. Any
	/// exception, including one from looking up the admin, is logged and gives false.
	/// </summary>
	public async Task<bool> SendEmail()
	{
		try
		{
			var adminId = await _serverSetupService.GetAdminId();
			AppUser user = await _userManager.FindByIdAsync(adminId.Value.ToString());
			var resEmail = await SendEmailConfirmation(user);
			if (resEmail.IsSuccess) return true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Помилка відправки e-mail");
		}
		return false;
	}

	public IActionResult EmailConfirmation()
	{
		return View();
	}

	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> EmailConfirmation(EmailConfirmationModel model)
	{
		if (!ModelState.IsValid) return View(model);

		var adminId = await _serverSetupService.GetAdminId();
		string code = string.Empty;
		// Reverses the Base64Url step of SendEmailConfirmation after trimming whitespace left by
		// copy-paste. A decoding exception is swallowed, and code keeps its initial value for
		// ConfirmEmailAsync.
		try
		{
			code = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(model.Code.Trim()));
		}
		catch { }
		AppUser user = await _userManager.FindByIdAsync(adminId.Value.ToString());
		var result = await _userManager.ConfirmEmailAsync(user, code);
		if (result.Succeeded)
		{
			// The sign-in cookie is not persistent.
			await _signInManager.SignInAsync(user, false);
			return Redirect("/");
		}

		ModelState.AddModelError("Code", "Невірний код");
		return View(model);
	}

	/// <summary>
	/// Encodes the UTF-8 bytes of the Identity token as Base64Url so the token can appear in the
	/// mail and be typed back. The ConfirmEmailTemplate view receives the encoded code as its
	/// model, and the e-mail service's Result is returned unchanged.
	/// </summary>
	private async Task<Result> SendEmailConfirmation(AppUser user)
	{
		string code = await _userManager.GenerateEmailConfirmationTokenAsync(user);
		code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(code));
		string body = await _viewRenderService.RenderToStringAsync("ServerSetup/ConfirmEmailTemplate", code);

		var res = await _emailSender.SendAsync(user.Email, _resources.Messages["regEmailSubj"], body);
		return res;
	}
}
