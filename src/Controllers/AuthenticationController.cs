/*
 * Re-asks the already signed-in user for their password before a protected section opens. The GET
 * action carries the return URL and section name into the form. The POST checks the password
 * against the current user, sets a session flag named after the section, and redirects back.
 */
using TorriLix.Data;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    public class AuthenticationController : Controller
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SignInManager<ApplicationUser> _signInManager;

        public AuthenticationController(UserManager<ApplicationUser> userManager, SignInManager<ApplicationUser> signInManager)
        {
            this._userManager = userManager;
            this._signInManager = signInManager;
        }

        /// <summary>
        /// Both actions require a signed-in user, which lets the POST resolve the account from the
        /// current principal.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Authenticate(string returnUrl, string authSrc)
        {
            AuthenticationVM model = new AuthenticationVM { ReturnUrl = returnUrl, AuthSrc = authSrc };
            return View(model);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Authenticate(AuthenticationVM model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.GetUserAsync(User);
            // Only verifies the password and issues no new sign-in cookie; the false argument
            // keeps failures from counting toward lockout.
            var result = await _signInManager.CheckPasswordSignInAsync(user, model.Password, false);

            if (!result.Succeeded)
            {
                ModelState.AddModelError(string.Empty, "Mot de passe invalide.");
                return View(model);
            }

            // Any other AuthSrc sets no flag but still redirects.
            if (model.AuthSrc == "Notes")
{
                HttpContext.Session.SetString("NotesAuthenticated", "true");
            } 
            else if (model.AuthSrc == "Users")
            {
                HttpContext.Session.SetString("UsersAuthenticated", "true");
            }

            // Without a ReturnUrl, AuthSrc doubles as the controller name, so "Notes" leads to
            // Notes/Index; LocalRedirect rejects URLs outside this site.
            return LocalRedirect(string.IsNullOrWhiteSpace(model.ReturnUrl) ? Url.Action("Index", model.AuthSrc) : model.ReturnUrl);
        }
    }
}
