/*
 * Lets admins manage login accounts through Identity's UserManager: list users, create one from a
 * user name and password, set a new password for any user, and delete any user except the
 * signed-in one. The create and password POST actions share one pattern. Invalid model state
 * redisplays the form, Identity failures are copied into ModelState so the view can show each
 * description, and success redirects to Index. The class attribute restricts the whole controller
 * to the Admin role.
 */
using TorriLix.Data;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    /// <summary>
    /// Manages User Management.
    /// </summary>
    [Authorize(Roles = "Admin")]
    public class UsersController : Controller
    {
        private readonly UserManager<ApplicationUser> _userManager;

        public UsersController(UserManager<ApplicationUser> userManager, SignInManager<ApplicationUser> signInManager)
        {
            _userManager = userManager;
        }

        [UsersAuthentication]
        public IActionResult Index()
        {
            // Users is an IQueryable, so only Id and UserName are projected and the query runs at
            // ToList.
            var users = _userManager.Users
                .Select(x => new UserAdminVM
                {
                    Id = x.Id,
                    UserName = x.UserName
                })
                .ToList();

            return View(users);
        }

        [HttpGet]
        [UsersAuthentication]
        public IActionResult Create()
        {
            var model = new CreateUserVM();
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CreateUserVM model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // Only UserName is set, so the new account has no email. CreateAsync applies the
            // password rules and reports failures in result.Errors rather than by throwing.
            var user = new ApplicationUser { UserName = model.UserName };
            var result = await _userManager.CreateAsync(user, model.Password);

            if (result.Succeeded)
            {
                return RedirectToAction("Index");
            }

            foreach (var error in result.Errors)
            {
                // The empty key attaches each message to the model as a whole instead of to a
                // single field.
                ModelState.AddModelError("", error.Description);
            }

            return View(model);
        }

        [HttpGet]
        [UsersAuthentication]
        public async Task<IActionResult> ChangePassword(string id)
        {
            // A null or unknown id yields 404 before any form is shown.
            var user = await _userManager.FindByIdAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            var model = new ChangePasswordVM { Id = user.Id, UserName = user.UserName };
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ChangePassword(ChangePasswordVM model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await _userManager.FindByIdAsync(model.Id);
            if (user == null)
            {
                return NotFound();
            }

            // Reset password directly without entering current password.
            var token = await _userManager.GeneratePasswordResetTokenAsync(user);
            // The token is created and used within this one request, so it never leaves the
            // server. The password validators still run inside ResetPasswordAsync.
            var result = await _userManager.ResetPasswordAsync(user, token, model.Password);

            if (result.Succeeded)
            {
                return RedirectToAction("Index");
            }

            foreach (var error in result.Errors)
            {
                ModelState.AddModelError("", error.Description);
            }

            return View(model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(string id)
        {
            var user = await _userManager.FindByIdAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            // Compares the target with the signed-in user's id taken from the principal, so an
            // admin cannot remove the account currently in use. The message reaches Index through
            // TempData across the redirect.
            var currentUserId = _userManager.GetUserId(User);
            if (user.Id == currentUserId)
            {
                TempData["Error"] = "Vous ne pouvez pas supprimer votre propre utilisateur.";
                return RedirectToAction("Index");
            }

            await _userManager.DeleteAsync(user);
            return RedirectToAction("Index");
        }
    }

}
