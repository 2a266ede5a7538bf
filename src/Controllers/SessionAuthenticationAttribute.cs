/*
 * Blocks controller actions behind a per-area session flag. Each derived attribute fixes an area
 * key. Before the action runs, the base filter reads the session value at that key plus
 * "Authenticated". If the value is not "true", it swaps the action for a redirect that carries the
 * key and the original URL. This needs session middleware in the pipeline.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace TorriLix.UI.Controllers
{
    /// <summary>
    /// Sends the user to Authentication/Authenticate until the session flag "{authSrc}Authenticated"
    /// that AuthenticationController sets is "true".
    /// </summary>
    public abstract class SessionAuthenticationAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Prefix of the session key; "Notes" gives the key "NotesAuthenticated".
        /// </summary>
        private readonly string _authSrc;

        protected SessionAuthenticationAttribute(string authSrc)
        {
            _authSrc = authSrc;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            if (context.HttpContext.Session.GetString(_authSrc + "Authenticated") != "true")
            {
                // Setting Result short-circuits the action, and returnUrl keeps both the path and
                // the query string so the same page can be reached again.
                context.Result = new RedirectToActionResult("Authenticate", "Authentication",
                    new { returnUrl = request.Path + request.QueryString, authSrc = _authSrc });
            }
        }
    }

    public class NotesAuthenticationAttribute : SessionAuthenticationAttribute
    {
        public NotesAuthenticationAttribute() : base("Notes")
        {
        }
    }

    public class UsersAuthenticationAttribute : SessionAuthenticationAttribute
    {
        public UsersAuthenticationAttribute() : base("Users")
        {
        }
    }
}
