using Microsoft.AspNetCore.Mvc.Filters;

namespace TorriLix.UI.Areas.Identity.Utility
{
    /// <summary>
    /// The Identity UI sign-in form names its login field Email and checks it as an e-mail address,
    /// but signs in by user name, and users here are created with plain user names. A filled field
    /// is let through; an empty one keeps its Required error.
    /// </summary>
    public class UserNameSignInFilter : IPageFilter
    {
        public void OnPageHandlerSelected(PageHandlerSelectedContext context)
        {
        }

        public void OnPageHandlerExecuting(PageHandlerExecutingContext context)
        {
            if (!string.IsNullOrEmpty(context.ModelState["Input.Email"]?.AttemptedValue))
            {
                context.ModelState.Remove("Input.Email");
            }
        }

        public void OnPageHandlerExecuted(PageHandlerExecutedContext context)
        {
        }
    }
}
