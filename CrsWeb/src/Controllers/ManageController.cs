/*
 * Lets the signed-in user change their password, personal data, email and phone through ASP.NET
 * Core Identity's UserManager and SignInManager. Each change is a GET/POST pair: GET fills a model
 * from the stored user, and POST validates it and reloads the user from the request principal,
 * sending the user to Account/Login if none is found. It then applies the change or hands it to an
 * Account confirmation step. Successful changes redirect (post-redirect-get) to an action that
 * renders the shared AccountOperationFinished view with a localized title, and returnUrl is
 * carried through every hop.
 */
using Components.Services;
using ComponentsCommon.Services.Email;
using CrsWeb.Models.Manage;
using CrsWeb.Services;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using System.Text;
using System.Threading.Tasks;
using Ardalis.Result;

namespace CrsWeb.Controllers
{
    [Authorize]
    public class ManageController : Controller
    {
        private readonly IViewRenderService _viewRenderService;
        private readonly ResourcesService _resources;

        /// <summary>
        /// Controller-specific texts come from this localizer, while shared texts come from
        /// ResourcesService.
        /// </summary>
        private readonly IStringLocalizer _controllerResource;

        private readonly SignInManager<AppUser> _signInManager;
        private readonly UserManager<AppUser> _userManager;
        private readonly IEmailService _emailSender;

        public ManageController(
            IViewRenderService viewRenderService, ResourcesService resources,
            SignInManager<AppUser> signInManager, UserManager<AppUser> userManager,
            IEmailService emailSender, IStringLocalizer<ManageController> controllerResource)
        {
            _viewRenderService = viewRenderService;
            _resources = resources;
            _controllerResource = controllerResource;
            _signInManager = signInManager;
            _userManager = userManager;
            _emailSender = emailSender;
        }

        /// <summary>
        /// Users whose context reports IsKeyLogin never get the password form and are sent to
        /// PersonalData instead.
        /// </summary>
        public async Task<IActionResult> ChangePassword(string? returnUrl)
        {
            var ctx = await this.Current();

            if (ctx.IsKeyLogin)
                return RedirectToAction(nameof(PersonalData));

            ViewData["ReturnUrl"] = returnUrl;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ChangePassword(ChangePasswordModel model, string? returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }

            // Identity checks CurrentPassword and applies the new password in one call; a wrong
            // current password comes back as a failed result, not an exception.
            var changePasswordResult = await _userManager.ChangePasswordAsync(user, model.CurrentPassword, model.Password);
            if (!changePasswordResult.Succeeded)
            {
                // Clears the entries for both new-password fields so the form is shown again with
                // only the Identity errors, which are added under the model-level key.
                ModelState.RemoveAll<ChangePasswordModel>(s => s.Password);
                ModelState.RemoveAll<ChangePasswordModel>(s => s.ConfirmPassword);
                foreach (var error in changePasswordResult.Errors)
                {
                    ModelState.AddModelError(string.Empty, error.Description);
                }
                return View(model);
            }

            // A password change updates the user's security stamp, so the sign-in cookie is
            // reissued here to keep the current session valid.
            await _signInManager.RefreshSignInAsync(user);
            return RedirectToAction(nameof(ChangePasswordSuccessfully), new { returnUrl = returnUrl });
        }

        public IActionResult ChangePasswordSuccessfully(string? returnUrl)
        {
            // The shared success view takes its title from ViewData rather than a model.
            ViewData["Title"] = _resources.Messages["passwordChangeSuccessful"];
            ViewData["ReturnUrl"] = returnUrl;

            return View("AccountOperationFinished");
        }

        public async Task<IActionResult> PersonalData(string? returnUrl)
        {
            ViewData["ReturnUrl"] = returnUrl;
            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }

            var model = new PersonalDataModel
            {
                Name = user.Name,
                Job = user.Job
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PersonalData(PersonalDataModel model, string? returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }

            // Only Name and Job are copied onto the loaded user; all other stored fields keep
            // their values.
            user.Name = model.Name;
            user.Job = model.Job;

            await _userManager.UpdateAsync(user);
            // Runs after the save, so whatever it reloads already includes the new Name and Job.
            await this.RefreshCurrent();
            return RedirectToAction(nameof(PersonalDataChangedSuccessfully), new { returnUrl = returnUrl });
        }

        public IActionResult PersonalDataChangedSuccessfully(string returnUrl)
        {
            ViewData["Title"] = _controllerResource["PersonalDataChangeSuccess"];
            ViewData["ReturnUrl"] = returnUrl;

            return View("AccountOperationFinished");
        }

        public async Task<IActionResult> ChangeEmail(string? returnUrl)
        {
            ViewData["ReturnUrl"] = returnUrl;

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }

            var email = await _userManager.GetEmailAsync(user);

            // Both fields start with the stored address, so the form is prefilled and OldEmail
            // travels back with the post.
            var model = new ChangeEmailModel
            {
                NewEmail = email,
                OldEmail = email
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ChangeEmail(ChangeEmailModel model, string? returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }
            var oldEmail = await _userManager.GetEmailAsync(user);

            if (model.NewEmail != oldEmail)
            {
                var userId = await _userManager.GetUserIdAsync(user);

                // The token is bound to the new address. It is Base64Url-encoded over its UTF-8
                // bytes so it survives a query string, and the receiving action has to reverse
                // both steps.
                var code = await _userManager.GenerateChangeEmailTokenAsync(user, model.NewEmail);
                code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(code));

                // Passing the request scheme yields an absolute URL, which the link needs to work
                // from a mailbox.
                var callbackUrl = Url.ActionLink("ConfirmEmail", "Account",
                    new { userId, newEmail = model.NewEmail, code },
                    protocol: Request.Scheme);

                // The mail body is the Manage/ConfirmEmail view rendered with the callback URL as
                // its model.
                var result = await _emailSender.SendAsync(model.NewEmail, _resources.Messages["regEmailSubj"],
                    await _viewRenderService.RenderToStringAsync("Manage/ConfirmEmail", callbackUrl));

                // The stored address is not changed in this action; success only means the message
                // was sent.
                if (result.IsSuccess)
                {
                    return RedirectToAction(nameof(ChangeEmailSuccessfully), new { returnUrl = returnUrl });
                }
                else
                {
                    ModelState.AddModelError(nameof(model.NewEmail), _resources.Messages["serviceNotAvailable"]);
                }
            }
            else
            {
                ModelState.AddModelError(nameof(model.NewEmail), _resources.Messages["newEmailEqualCurrently"]);
            }

            // Both failure branches fall through to show the form again with the added error.
            return View(model);
        }

        public IActionResult ChangeEmailSuccessfully(string? returnUrl)
        {
            // The title comes from the shared resources and the message from the controller
            // localizer.
            ViewData["Title"] = _resources.Global["changeEmail"];
            ViewData["Message"] = _controllerResource["ConfirmEmailChange"];
            ViewData["ReturnUrl"] = returnUrl;

            return View("AccountOperationFinished");
        }

        public async Task<IActionResult> ChangePhone(string? returnUrl)
        {
            ViewData["ReturnUrl"] = returnUrl;

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }

            var phone = await _userManager.GetPhoneNumberAsync(user);

            // As with email, both fields are prefilled from the stored number.
            var model = new ChangePhoneModel
            {
                NewPhone = phone,
                OldPhone = phone
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ChangePhone(ChangePhoneModel model, string? returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.GetUserAsync(User);
            if (user == null)
            {
                return RedirectToAction("Login", "Account");
            }
            var oldPhoneNumber = await _userManager.GetPhoneNumberAsync(user);

            // A user with no stored number compares null to the entered value, so any entry counts
            // as a change.
            if(oldPhoneNumber != model.NewPhone)
            {
                var code = await _userManager.GenerateChangePhoneNumberTokenAsync(user, model.NewPhone);

                // The number is not changed here; the new number and returnUrl go to
                // Account/ConfirmPhoneChange in the query string.
                return RedirectToAction("ConfirmPhoneChange", "Account", new { newPhone = model.NewPhone, returnUrl = returnUrl });
            }
            else
            {
                ModelState.AddModelError(nameof(model.NewPhone), _resources.Messages["newPhoneEqualCurrently"]);
            }

            return View(model);
        }
    }
}
