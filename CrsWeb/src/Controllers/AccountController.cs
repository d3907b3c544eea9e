/*
 * Handles sign-in by password or by signing key, sign-out, cloud sign-up, e-mail and phone
 * confirmation, and password reset. In cloud mode an AES-encrypted edrpou cookie picks the
 * organisation database that later requests use. A key sign-in therefore takes two requests: POST
 * KeyLogin checks the signed data, finds the user in that database, writes the cookie and issues a
 * token. GET KeyLogin, running against the chosen database, then turns the token into a sign-in.
 * Unknown key holders have their certificate data parked in the session for Register. E-mail and
 * SMS codes are Identity tokens, Base64Url-encoded when they travel in links or mails.
 */
using Ardalis.Result;
using Components.Services;
using Components.Utility;
using ComponentsCommon.Services.Email;
using ComponentsCommon.Services.Sms;
using ComponentsCommon.Utility;
using ComponentsPg;
using CrsWeb.Data;
using CrsWeb.Filters;
using CrsWeb.Models;
using CrsWeb.Models.Account;
using CrsWeb.Models.Identity;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CSPLibNET;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System.Text;

namespace CrsWeb.Controllers;

/// <summary>
/// Sign-in (password or signing key), sign-out, e-mail and phone confirmation, password reset and,
/// in cloud mode, sign-up of an organisation user. The e-mail confirmation check is skipped here,
/// because that check itself sends users to these pages.
/// </summary>
[SkipEmailConfirmCheck]
public class AccountController : Controller
{
	/// <summary>
	/// Holds the organisation code encrypted with AppConfig.AESEncryptionKey. SetEdrpouCookie
	/// writes it, GetEdrpouCookie reads it, and Logout deletes it.
	/// </summary>
	private const string EdrpouCookie = "edrpou";
	/// <summary>
	/// POST KeyLogin stores the key's certificate info under this session key; Register reads it
	/// and removes it only after a successful sign-up.
	/// </summary>
	private const string KeyRegisterSession = "keyRegister";

	private readonly SignInManager<AppUser> _signInManager;
	private readonly UserManager<AppUser> _userManager;
	private readonly IEmailService _emailSender;
	private readonly IViewRenderService _viewRenderService;
	private readonly ResourcesService _resources;
	private readonly IAppUserApiTokens _apiTokens;
	private readonly IConfiguration _configuration;
	private readonly AppConfig _appConfig;
	private readonly ILogger<AccountController> _logger;

	public AccountController(
		SignInManager<AppUser> signInManager, UserManager<AppUser> userManager,
		IEmailService emailSender, IViewRenderService viewRenderService, ResourcesService resources,
		IAppUserApiTokens apiTokens,
		IConfiguration configuration, IOptions<AppConfig> appConfig, ILogger<AccountController> logger)
	{
		_signInManager = signInManager;
		_userManager = userManager;
		_emailSender = emailSender;
		_viewRenderService = viewRenderService;
		_resources = resources;
		_apiTokens = apiTokens;
		_configuration = configuration;
		_appConfig = appConfig.Value;
		_logger = logger;
	}

	#region Вхід і вихід
	public IActionResult Login(string? returnUrl)
	{
		ViewData["ReturnUrl"] = returnUrl;
		return View();
	}

	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> Login(LoginModel model, string? returnUrl)
	{
		ViewData["ReturnUrl"] = returnUrl;
		if (!ModelState.IsValid) return View(model);

		// The login field is tried as a user name first and then as an e-mail, so either one
		// works.
		var user = await _userManager.FindByNameAsync(model.Email) ?? await _userManager.FindByEmailAsync(model.Email);
		if (user != null)
		{
			// isPersistent is false, so the sign-in cookie is not persistent, and lockoutOnFailure
			// is false. A wrong password here does not add to the failure count, but an account
			// already locked is still reported.
			var result = await _signInManager.PasswordSignInAsync(user, model.Password, false, false);
			if (result.Succeeded)
			{
				_logger.LogInformation("Вхід користувача {user}", user.UserName);
				// In cloud mode the user was found in the organisation database the edrpou cookie
				// chose; the cookie is written again so it lives as long as the sign-in.
				if (_appConfig.IsCloud)
				{
					// A cookie that is missing or cannot be decrypted gives null, and then nothing
					// is rewritten.
					var edrpou = GetEdrpouCookie();
					if (!string.IsNullOrEmpty(edrpou)) SetEdrpouCookie(edrpou);
				}
				// Url.IsLocalUrl is false for null and for absolute outside addresses, so
				// returnUrl can only lead within the site; otherwise the user goes to "/".
				return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
			}
			if (result.IsLockedOut)
			{
				ModelState.AddModelError(string.Empty, "Обліковий запис тимчасово заблоковано, спробуйте пізніше");
				return View(model);
			}
		}

		// An unknown login and a wrong password for a known user both end here with the same
		// message.
		_logger.LogInformation("Невдала спроба входу {login}", model.Email);
		ModelState.AddModelError(string.Empty, "Невірний логін або пароль");
		return View(model);
	}

	public async Task<IActionResult> Logout()
	{
		await _signInManager.SignOutAsync();
		// Clearing the session also drops any key sign-up data left under KeyRegisterSession.
		HttpContext.Session.Clear();
		// Without the cookie, later requests fall back to the server's own configured database.
		if (_appConfig.IsCloud) Response.Cookies.Delete(EdrpouCookie);
		return RedirectToAction(nameof(Login));
	}

	public IActionResult AccessDenied(string? returnUrl)
	{
		ViewData["ReturnUrl"] = returnUrl;
		return View();
	}

	[Authorize]
	public IActionResult NoAccess()
	{
		return View();
	}
	#endregion

	#region Вхід за ключем
	/// <summary>
	/// Without a token: the page that signs the login data with the user's key. With a token (cloud):
	/// the second step of a key sign-in, made once the edrpou cookie selects the organisation database.
	/// </summary>
	public async Task<IActionResult> KeyLogin(string? token)
	{
		if (string.IsNullOrEmpty(token)) return View();

		// The token resolves to the user code and key serial that POST KeyLogin or Register
		// stored. An unknown token, or a user missing from this request's database, sends the
		// browser back to the key page.
		var ctx = await _apiTokens.GetUserByToken(token);
		var user = ctx != null ? await _userManager.FindByIdAsync(ctx.UserCode.ToString()) : null;
		if (user == null) return RedirectToAction(nameof(KeyLogin));

		// ctx is non-null here, because user can only be non-null when ctx was found.
		return await KeySignIn(user, ctx!.UserKeySerial);
	}

	/// <summary>
	/// Checks the signed login data (Components GetKeyLoginInfo) and signs in the user key_&lt;edrpou&gt;_&lt;drfo&gt;.
	/// Answers JSON: code 0 with the address to go to, or -1 with a message.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> KeyLogin(byte[]? signed)
	{
		var info = await this.GetKeyLoginInfo(signed);
		if (!info.IsSuccess) return new JsonResponse(-1, info.Message);

		// The user name is derived from the certificate, so the same key always maps to the same
		// login.
		var userName = UserHelpers.BuildKeyLogin(info.Info);
		if (!_appConfig.IsCloud)
		{
			var user = await _userManager.FindByNameAsync(userName);
			if (user == null) return new JsonResponse(-1, "Користувача з цим ключем не зареєстровано. Зверніться до адміністратора.");
			await KeySignIn(user, info.Info.serialNumber);
			// Outside cloud mode the sign-in happens in this request. KeySignIn's redirect is
			// discarded, and the client follows the address in the JSON instead: PersonalData when
			// the user has no e-mail, otherwise "/".
			return new JsonResponse(0, string.Empty, string.IsNullOrEmpty(user.Email) ? Url.Action(nameof(PersonalData)) : "/");
		}

		// Cloud: the organisation database is org_<edrpou>; a person without an organisation
		// code works in the database of their own tax number.
		var edrpou = !string.IsNullOrEmpty(info.Info.subject.EDRPOU) ? info.Info.subject.EDRPOU : info.Info.subject.DRFO;
		// With EDRPOU "12345678" the database is org_12345678; with an empty EDRPOU and DRFO
		// "1234567890" it is org_1234567890.
		var dbName = "org_" + edrpou;
		// CloudSetup(null) works on the server's own database, which is where the existence check
		// is made; lookups inside the organisation go through CloudSetup(dbName).
		var exists = await CloudSetup(null).CheckDbExistsAsync(dbName);
		if (!exists.IsSuccess) return new JsonResponse(exists);
		if (exists.Value)
		{
			var found = await CloudSetup(dbName).FindUserByNameAsync(userName);
			if (!found.IsSuccess) return new JsonResponse(found);
			if (found.Value != null)
			{
				// The cookie goes out with this response, so the follow-up GET KeyLogin already
				// runs against this organisation database.
				SetEdrpouCookie(edrpou);
				// The token carries the user id and key serial across the redirect, because the
				// sign-in itself happens in the next request.
				var token = await _apiTokens.CreateToken(new BratavexContext { UserCode = found.Value.Id, UserKeySerial = info.Info.serialNumber });
				return new JsonResponse(0, string.Empty, Url.Action(nameof(KeyLogin), new { token }));
			}
		}

		// A new user: the key data waits in the session for the sign-up form; the cookie lets the
		// form through CloudMiddleware.
		SetEdrpouCookie(edrpou);
		await HttpContext.Session.Set(KeyRegisterSession, info.Info);
		return new JsonResponse(0, string.Empty, Url.Action(nameof(Register)));
	}

	private async Task<IActionResult> KeySignIn(AppUser user, string? keySerial)
	{
		// KeySerial is set on the loaded user before SignInAsync, so the sign-in sees it; the user
		// is not saved here.
		user.KeySerial = keySerial;
		await _signInManager.SignInAsync(user, false);
		_logger.LogInformation("Вхід за ключем {user}", user.UserName);

		// A user without an e-mail is sent to PersonalData first. In cloud mode an unconfirmed
		// e-mail gets a new confirmation mail on every key sign-in, and a failed send is only
		// logged.
		if (string.IsNullOrEmpty(user.Email)) return RedirectToAction(nameof(PersonalData));
		if (_appConfig.IsCloud && !user.EmailConfirmed)
		{
			var sent = await SendConfirmEmail(user, user.Email);
			if (!sent.IsSuccess) _logger.LogError("Помилки при відправці листа: {error}", string.Join("; ", sent.Errors));
		}
		return Redirect("/");
	}
	#endregion

	#region Реєстрація (хмара)
	public IActionResult Register()
	{
		// Sign-up exists only in cloud mode; otherwise the page answers 404.
		if (!_appConfig.IsCloud) return NotFound();
		var key = HttpContext.Session.Get<UACertificateInfo>(KeyRegisterSession);
		if (key == null) return RedirectToAction(nameof(KeyLogin));

		// The name field is filled from the certificate's common name, and consent starts as
		// accepted.
		return View(new RegisterModel { Name = key.subject.commonName, Accepted = true });
	}

	/// <summary>
	/// Cloud sign-up of the key holder: a new organisation gets its database org_&lt;edrpou&gt; (schema
	/// by DBConvert) with this user as its admin; in an existing one the user waits for the admin
	/// to grant access, and the admin gets the request by mail. Then the user is signed in there.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> Register(RegisterModel model)
	{
		if (!_appConfig.IsCloud) return NotFound();
		var key = HttpContext.Session.Get<UACertificateInfo>(KeyRegisterSession);
		if (key == null) return RedirectToAction(nameof(KeyLogin));
		if (!ModelState.IsValid) return View(model);

		// CloudSetupService writes this user straight into the organisation database rather than
		// through UserManager. So the steps UserManager would do are done here by hand: password
		// validation, normalisation of name and e-mail, and hashing.
		var user = new AppUser
		{
			UserName = UserHelpers.BuildKeyLogin(key),
			Name = model.Name,
			Email = model.Email,
			PhoneNumber = model.Phone,
			Identifier = key.subject.DRFO,
			PassDateChange = DateTime.Now,
			SecurityStamp = Guid.NewGuid().ToString()
		};
		// Every validator runs, and all their errors are collected before the form is shown again.
		foreach (var validator in _userManager.PasswordValidators)
		{
			var valid = await validator.ValidateAsync(_userManager, user, model.Password);
			foreach (var error in valid.Errors) ModelState.AddModelError(nameof(model.Password), error.Description);
		}
		if (!ModelState.IsValid) return View(model);
		user.NormalizedUserName = _userManager.NormalizeName(user.UserName);
		user.NormalizedEmail = _userManager.NormalizeEmail(user.Email);
		user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, model.Password);

		var edrpou = !string.IsNullOrEmpty(key.subject.EDRPOU) ? key.subject.EDRPOU : key.subject.DRFO;
		var orgName = !string.IsNullOrEmpty(key.subject.organizationName) ? key.subject.organizationName : key.subject.commonName;
		var dbName = "org_" + edrpou;
		var exists = await CloudSetup(null).CheckDbExistsAsync(dbName);
		var orgSetup = CloudSetup(dbName);
		// If the existence check failed, its errors become the result and both branches below are
		// skipped, so those errors reach the form.
		Result result = exists.IsSuccess ? Result.Success() : Result.Error(string.Join("; ", exists.Errors));
		if (exists.IsSuccess && !exists.Value)
		{
			// For a new organisation three steps run in order, each only if the one before
			// succeeded: create the database, build its schema with DBConvert, then add the admin
			// user and the organisation record.
			result = await CloudSetup(null).CreateDbAsync(dbName);
			if (result.IsSuccess)
			{
				// OrgDb(dbName) points DBConvert at the freshly created database, not at the
				// request's own database.
				var convert = await new DBConvert(HttpContext.RequestServices.GetRequiredService<ILogger<DBConvert>>(), OrgDb(dbName), _configuration).Convert();
				result = convert.IsSuccess ? Result.Success() : Result.Error(string.Join("; ", convert.Errors));
			}
			if (result.IsSuccess)
			{
				var org = new OrgModel
				{
					Name = orgName,
					Edrpou = edrpou,
					Names = [],
					Addresses = []
				};
				result = await orgSetup.CreateUserAdminAndOrgAsync(user, org);
			}
		}
		else if (exists.IsSuccess)
		{
			var found = await orgSetup.FindUserByNameAsync(user.UserName);
			// For an existing organisation, a user already holding this key name gives an error
			// and a failed lookup gives its errors. Otherwise the user is added to wait for access
			// from the admin.
			result = found.IsSuccess && found.Value != null ? Result.Error("Користувач з цим ключем вже зареєстрований") : found.IsSuccess ? await orgSetup.CreateUserAsync(user) : Result.Error(string.Join("; ", found.Errors));
			if (result.IsSuccess)
			{
				// A failed mail to the admin is only logged; the sign-up still succeeds.
				var sent = await SendAccessRequestEmail(orgSetup, user, orgName, edrpou);
				if (!sent.IsSuccess) _logger.LogError("Помилки при відправці листа: {error}", string.Join("; ", sent.Errors));
			}
		}
		if (!result.IsSuccess)
		{
			foreach (var error in result.Errors) ModelState.AddModelError(string.Empty, error);
			return View(model);
		}

		// The session entry is removed only on success, so a failed form can be sent again with
		// the same key data.
		HttpContext.Session.Remove(KeyRegisterSession);
		SetEdrpouCookie(edrpou);
		// The same hand-off as in POST KeyLogin: the cookie is set now, and GET KeyLogin signs the
		// user in on the next request.
		var token = await _apiTokens.CreateToken(new BratavexContext { UserCode = user.Id, UserKeySerial = key.serialNumber });
		return RedirectToAction(nameof(KeyLogin), new { token });
	}

	/// <summary>
	/// The organisation database, or with null the server's own database (the one configured),
	/// whatever database the request's edrpou cookie picks.
	/// </summary>
	private PgDb<DbConnectionName> OrgDb(string? dbName) => new(_configuration, dbName == null ? null : (type, builder) =>
	{
		if (type == DbConnectionName.DefaultConnection)
			builder.Database = dbName;
	});

	/// <summary>
	/// A new service is built on each call, bound to the database that OrgDb picks.
	/// </summary>
	private CloudSetupService CloudSetup(string? dbName) =>
		new(OrgDb(dbName), HttpContext.RequestServices.GetRequiredService<ILogger<CloudSetupService>>(), null);

	/// <summary>
	/// Tells the organisation's admin that the user asks for access (as OrgController tells the user
	/// of the admin's grant or refusal).
	/// </summary>
	private async Task<Result> SendAccessRequestEmail(CloudSetupService orgSetup, AppUser user, string orgName, string edrpou)
	{
		// A failed lookup and an empty admin e-mail give the same error, which names the
		// organisation code.
		var adminEmail = await orgSetup.GetAdminEmailAsync();
		if (!adminEmail.IsSuccess || string.IsNullOrEmpty(adminEmail.Value))
			return Result.Error("Не знайдено e-mail адміністратора організації ЄДРПОУ " + edrpou);

		string mailText = await _viewRenderService.RenderToStringAsync("Org/AccessRequestEmail",
			(orgName, edrpou, user.Name, user.Identifier, user.Email));
		return await _emailSender.SendAsync(adminEmail.Value, $"Запит на доступ до організації {orgName} ЄДРПОУ {edrpou}", mailText);
	}
	#endregion

	#region Персональні дані і підтвердження e-mail
	/// <summary>
	/// E-mail, phone and consent of a user who signed in by key and has no e-mail yet.
	/// </summary>
	[Authorize]
	public async Task<IActionResult> PersonalData()
	{
		var user = await _userManager.GetUserAsync(User);
		if (user == null) return RedirectToAction(nameof(Login));

		return View(new PersonalDataModel { Email = user.Email, Phone = user.PhoneNumber, Accepted = true });
	}

	[Authorize]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> PersonalData(PersonalDataModel model)
	{
		if (!ModelState.IsValid) return View(model);
		var user = await _userManager.GetUserAsync(User);
		if (user == null) return RedirectToAction(nameof(Login));

		user.PhoneNumber = model.Phone;
		// The phone and consent date are saved at once; the e-mail is not saved here.
		user.AcceptDate = DateTime.Now;
		await _userManager.UpdateAsync(user);

		// A new or still unconfirmed e-mail only gets a confirmation link; ConfirmEmail stores it
		// once the link is opened.
		if (model.Email != user.Email || !user.EmailConfirmed)
		{
			var sent = await SendConfirmEmail(user, model.Email);
			if (!sent.IsSuccess)
			{
				ModelState.AddModelError(nameof(model.Email), _resources.Messages["serviceNotAvailable"]);
				return View(model);
			}
			return RedirectToAction(nameof(ConfirmPersonalDataEmailSent));
		}
		return Redirect("/");
	}

	[Authorize]
	public IActionResult ConfirmPersonalDataEmailSent()
	{
		return View();
	}

	[Authorize]
	public IActionResult WaitForAccess()
	{
		return View();
	}

	/// <summary>
	/// The link mailed by Manage/ChangeEmail and by PersonalData: sets and confirms the new e-mail.
	/// A user whose login is the old e-mail gets the new one as login.
	/// </summary>
	public async Task<IActionResult> ConfirmEmail(string userId, string newEmail, string code)
	{
		var user = string.IsNullOrEmpty(userId) ? null : await _userManager.FindByIdAsync(userId);
		var result = IdentityResult.Failed();
		if (user != null && !string.IsNullOrEmpty(newEmail) && !string.IsNullOrEmpty(code))
		{
			var oldEmail = user.Email;
			try
			{
				// This reverses the Base64Url encoding done in SendConfirmEmail. A malformed code
				// throws FormatException, which is caught, and the result stays failed.
				code = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(code));
				result = await _userManager.ChangeEmailAsync(user, newEmail, code);
			}
			catch (FormatException) { }
			// When the login was the old e-mail, the login follows the address to the new e-mail.
			if (result.Succeeded && !string.IsNullOrEmpty(oldEmail) && user.UserName == oldEmail)
				result = await _userManager.SetUserNameAsync(user, newEmail);
			// The cookie is refreshed only when the signed-in user is the one just confirmed, so
			// its claims carry the new e-mail.
			if (result.Succeeded && _signInManager.IsSignedIn(User) && User.GetUserId() == user.Id)
				await _signInManager.RefreshSignInAsync(user);
		}

		ViewData["Title"] = result.Succeeded ? "Адресу електронної пошти підтверджено" : "Не вдалося підтвердити адресу електронної пошти";
		ViewData["Message"] = result.Succeeded ? "Нову адресу електронної пошти збережено." : "Посилання недійсне або застаріле. Змініть адресу ще раз.";
		ViewData["ReturnUrl"] = "/";
		return View("AccountOperationFinished");
	}

	private async Task<Result> SendConfirmEmail(AppUser user, string email)
	{
		var userId = await _userManager.GetUserIdAsync(user);
		var code = await _userManager.GenerateChangeEmailTokenAsync(user, email);
		// Base64Url keeps the token safe inside a query string; ConfirmEmail decodes it again.
		code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(code));
		// ActionLink with the request scheme gives an absolute address that works from a mail.
		var callbackUrl = Url.ActionLink(nameof(ConfirmEmail), "Account", new { userId, newEmail = email, code }, protocol: Request.Scheme);

		return await _emailSender.SendAsync(email, _resources.Messages["regEmailSubj"],
			await _viewRenderService.RenderToStringAsync("Manage/ConfirmEmail", callbackUrl));
	}
	#endregion

	#region Зміна телефону
	/// <summary>
	/// Sends the code for the new phone number by SMS (Manage/ChangePhone leads here).
	/// </summary>
	[Authorize]
	public async Task<IActionResult> ConfirmPhoneChange(string newPhone, string? returnUrl, [FromServices] ISmsService smsService)
	{
		ViewData["ReturnUrl"] = returnUrl;
		var user = await _userManager.GetUserAsync(User);
		if (user == null) return RedirectToAction(nameof(Login));

		// The code is bound to newPhone; the POST checks it against model.Phone through
		// ChangePhoneNumberAsync.
		var code = await _userManager.GenerateChangePhoneNumberTokenAsync(user, newPhone);
		var sms = await smsService.SendSystemSmsAsync(SmsPhone(newPhone), code);
		// An SMS failure is shown on the same form, which still opens so the user sees the
		// message.
		if (sms.Code != 0) ModelState.AddModelError(string.Empty, sms.Message ?? _resources.Messages["serviceNotAvailable"]);

		return View(new VerifyPhoneNumberModel { Phone = newPhone });
	}

	[Authorize]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> ConfirmPhoneChange(VerifyPhoneNumberModel model, string? returnUrl)
	{
		ViewData["ReturnUrl"] = returnUrl;
		if (!ModelState.IsValid) return View(model);
		var user = await _userManager.GetUserAsync(User);
		if (user == null) return RedirectToAction(nameof(Login));

		// SmsCode strips the dashes the SMS shows between digit pairs before the code is checked.
		var result = await _userManager.ChangePhoneNumberAsync(user, model.Phone, SmsCode(model.Code));
		if (!result.Succeeded)
		{
			ModelState.AddModelError(nameof(model.Code), "Невірний код");
			return View(model);
		}

		await _signInManager.RefreshSignInAsync(user);
		ViewData["Title"] = "Номер телефону змінено";
		return View("AccountOperationFinished");
	}

	/// <summary>
	/// The SMS service takes numbers as 380XXXXXXXXX.
	/// </summary>
	private static string SmsPhone(string phone)
	{
		var digits = Helpers.ParsePhoneNumber(phone);
		// If the parsed number has 10 digits, "38" is put in front: "0501234567" gives
		// "380501234567". Any other length is passed on unchanged.
		return digits != null && digits.Length == 10 ? "38" + digits : digits;
	}

	/// <summary>
	/// The code is sent with dashes between digit pairs (SmsService.GetFormatedCode).
	/// </summary>
	private static string SmsCode(string code) => code?.Replace("-", string.Empty).Trim();
	#endregion

	#region Відновлення пароля
	public IActionResult ForgotPassword()
	{
		return View();
	}

	/// <summary>
	/// Sends a reset code to the user's e-mail, or by SMS to the user's phone, and opens the form
	/// that takes the code and the new password.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> ForgotPassword(string login, bool byPhone, [FromServices] ISmsService smsService)
	{
		// The same name-then-e-mail lookup as Login. An empty login gives null without a query.
		var user = string.IsNullOrEmpty(login) ? null : await _userManager.FindByNameAsync(login) ?? await _userManager.FindByEmailAsync(login);
		if (user == null || (byPhone ? string.IsNullOrEmpty(user.PhoneNumber) : string.IsNullOrEmpty(user.Email)))
		{
			ModelState.AddModelError(string.Empty, byPhone ? "Користувача з таким логіном і телефоном не знайдено" : "Користувача з таким логіном і e-mail не знайдено");
			return View();
		}

		if (byPhone)
		{
			// The phone route sends a change-phone token for the user's own current number as the
			// SMS code. ResetPassword verifies it and then makes the real reset token itself.
			var code = await _userManager.GenerateChangePhoneNumberTokenAsync(user, user.PhoneNumber);
			var sms = await smsService.SendSystemSmsAsync(SmsPhone(user.PhoneNumber), code);
			if (sms.Code != 0)
			{
				ModelState.AddModelError(string.Empty, sms.Message ?? _resources.Messages["serviceNotAvailable"]);
				return View();
			}
			ViewData["Login"] = user.UserName;
			// The login travels to the form through ViewData, and the form posts it back as the
			// login parameter.
			return View(nameof(ResetPassword), new ResetPasswordModel { Phone = user.PhoneNumber });
		}

		var token = await _userManager.GeneratePasswordResetTokenAsync(user);
		// The e-mailed reset token is Base64Url-encoded; ResetPasswordEmail trims what the user
		// types and decodes it.
		token = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));
		var sent = await _emailSender.SendAsync(user.Email, "Відновлення пароля",
			await _viewRenderService.RenderToStringAsync("Account/ResetPasswordEmailTemplate", token));
		if (!sent.IsSuccess)
		{
			ModelState.AddModelError(string.Empty, _resources.Messages["serviceNotAvailable"]);
			return View();
		}
		return View(nameof(ResetPasswordEmail), new ResetPasswordEmailModel { Login = user.UserName, Email = user.Email });
	}

	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> ResetPasswordEmail(ResetPasswordEmailModel model)
	{
		if (!ModelState.IsValid) return View(model);
		// This lookup is by user name only, which matches the Login that ForgotPassword put into
		// the model.
		var user = await _userManager.FindByNameAsync(model.Login ?? string.Empty);

		var result = IdentityResult.Failed();
		if (user != null)
		{
			try
			{
				result = await _userManager.ResetPasswordAsync(user, Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(model.Code.Trim())), model.Password);
			}
			catch (FormatException) { }
		}
		return PasswordReset(result, model);
	}

	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> ResetPassword(ResetPasswordModel model, string login)
	{
		ViewData["Login"] = login;
		if (!ModelState.IsValid) return View(model);
		var user = string.IsNullOrEmpty(login) ? null : await _userManager.FindByNameAsync(login) ?? await _userManager.FindByEmailAsync(login);

		var result = IdentityResult.Failed();
		// The code must be valid for the phone number posted, and that number must equal the
		// user's stored phone.
		if (user != null && user.PhoneNumber == model.Phone &&
			await _userManager.VerifyChangePhoneNumberTokenAsync(user, SmsCode(model.Code), model.Phone))
		{
			// The SMS code has already proven control of the phone, so a fresh reset token is made
			// and used at once.
			result = await _userManager.ResetPasswordAsync(user, await _userManager.GeneratePasswordResetTokenAsync(user), model.Password);
		}
		return PasswordReset(result, model);
	}

	private IActionResult PasswordReset(IdentityResult result, object model)
	{
		if (result.Succeeded)
		{
			ViewData["Title"] = "Пароль змінено";
			ViewData["Message"] = "Увійдіть з новим паролем.";
			ViewData["ReturnUrl"] = Url.Action(nameof(Login));
			return View("AccountOperationFinished");
		}

		// A failure with no Identity errors means a bad code or unknown user and is shown on the
		// Code field. Identity errors, such as password rules, are shown for the whole form.
		if (!result.Errors.Any()) ModelState.AddModelError("Code", "Невірний код");
		foreach (var error in result.Errors) ModelState.AddModelError(string.Empty, error.Description);
		return View(model);
	}
	#endregion

	private string? GetEdrpouCookie()
	{
		// A missing cookie, or one that fails to decrypt, gives null, and the caller treats both
		// as no organisation.
		var value = Request.Cookies[EdrpouCookie];
		if (string.IsNullOrEmpty(value)) return null;
		try
		{
			return value.DecryptStringAES(_appConfig.AESEncryptionKey);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// The AES-encrypted organisation code that DbExtensions (database org_&lt;edrpou&gt;) and
	/// CloudMiddleware read.
	/// </summary>
	private void SetEdrpouCookie(string edrpou)
	{
		// The cookie lasts App:AuthExpireTime minutes, 480 (8 hours) by default. Secure means
		// browsers send it only over HTTPS, and HttpOnly hides it from page scripts.
		Response.Cookies.Append(EdrpouCookie, edrpou.EncryptStringAES(_appConfig.AESEncryptionKey), new CookieOptions
		{
			HttpOnly = true,
			Secure = true,
			SameSite = SameSiteMode.Lax,
			Expires = DateTimeOffset.Now.AddMinutes(_configuration.GetValue("App:AuthExpireTime", 60 * 8))
		});
	}
}
