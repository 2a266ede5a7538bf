using Microsoft.AspNetCore.Mvc;
using TorriLix.Repository.Controllers;

namespace TorriLix.UI.ViewComponents
{
    /// <summary>
    /// The bell of the layout: the number of unread notifications.
    /// </summary>
    public class NotificationBellViewComponent : ViewComponent
    {
        private readonly INotificationLA _notificationLA;

        public NotificationBellViewComponent(INotificationLA notificationLA)
        {
            _notificationLA = notificationLA;
        }

        public IViewComponentResult Invoke()
        {
            return View(_notificationLA.GetNotifications().Count(x => !x.MarkedAsRead));
        }
    }
}
