/*
 * Backs the notification list and the bell. Index and GetNotifications both render
 * _NotificationsPartial with the notifications from INotificationLA, newest first, mapped to
 * NotificationVM, and Bell renders the NotificationBell view component. MarkAsRead and Delete load
 * one notification, change one flag and save it back. They answer JSON false for an unknown id and
 * otherwise return the layer's save result. Delete is a soft delete that clears Active rather than
 * removing the record.
 */
using TorriLix.Data;
using TorriLix.Repository.Controllers;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    public class NotificationController : Controller
    {
        private readonly INotificationLA _notificationLA;

        public NotificationController(INotificationLA notificationLA)
        {
            _notificationLA = notificationLA;
        }

        public IActionResult Index()
        {
            // Produces the same model as GetNotifications, built through the private helper.
            return PartialView("_NotificationsPartial", GetNotificationsVM());
        }

        /// <summary>
        /// Returns the notifications partial, newest first.
        /// </summary>
        /// <returns>The notifications partial view</returns>
        [HttpGet]
        public IActionResult GetNotifications()
        {
            var model = _notificationLA.GetNotifications()
                .OrderByDescending(x => x.NotificationDate)
                .Select(x => new NotificationVM
                {
                    Id = x.Id,
                    SlipId = x.SlipId,
                    Notes = x.Notes,
                    MarkedAsRead = x.MarkedAsRead,
                    Active = x.Active,
                    NotificationDate = x.NotificationDate,
                    CustomerName = x.CustomerName
                }).ToList();

            return PartialView("_NotificationsPartial", model);
        }

        [HttpGet]
        public IActionResult Bell()
        {
            return ViewComponent("NotificationBell");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult MarkAsRead(int id)
        {
            // Finds the notification by scanning the full GetNotifications list instead of
            // fetching by id, so an id the layer does not return counts as not found.
            var notification = _notificationLA.GetNotifications()
                .FirstOrDefault(x => x.Id == id);

            if (notification is null)
            {
                return Json(false);
            }

            // Only MarkedAsRead changes; every other field is saved back exactly as it was read.
            notification.MarkedAsRead = true;
            return Json(_notificationLA.SaveNotification(notification));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Delete(int id)
        {
            var notification = _notificationLA.GetNotifications()
                .FirstOrDefault(x => x.Id == id);

            if (notification is null)
            {
                return Json(false);
            }

            // The notification stays stored with Active false. Whether it then drops out of the
            // list depends on what GetNotifications returns.
            notification.Active = false;

            return Json(_notificationLA.SaveNotification(notification));
        }

        /// <summary>
        /// This is the mapping Index uses. GetNotifications repeats the same projection inline, so
        /// a field added to NotificationVM must be mapped in both places.
        /// </summary>
        private List<NotificationVM> GetNotificationsVM() => _notificationLA.GetNotifications()
                .OrderByDescending(x => x.NotificationDate)
        .Select(x => new NotificationVM
        {
            Id = x.Id,
            SlipId = x.SlipId,
            Notes = x.Notes,
            MarkedAsRead = x.MarkedAsRead,
            Active = x.Active,
            NotificationDate = x.NotificationDate,
            CustomerName = x.CustomerName
        }).ToList();
    }
}
