/*
 * Sends the site root to the in-progress work slip list and renders an uncached error page that
 * carries a request id.
 */
using TorriLix.Data;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;

namespace TorriLix.UI.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return RedirectToAction("Index", "WorkSlips", new { status = WorkSlipStatus.InProgress });
        }

        [AllowAnonymous]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Prefers the current Activity id and otherwise uses the request's TraceIdentifier.
            // AllowAnonymous lets signed-out users still see the page.
            return View(new ErrorViewModelVM { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
