/*
 * Lists active notifications and saves one back with Update, which inserts when Id is 0 and
 * updates otherwise; true means at least one row was written.
 */
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    public class NotificationLA : INotificationLA
    {
        private readonly ApplicationDbContext _db;

        public NotificationLA(ApplicationDbContext db)
        {
            _db = db;
        }

        public List<Notification> GetNotifications() => _db.Notifications.Where(x => x.Active).ToList();

        public bool SaveNotification(Notification notification)
        {
            _db.Update(notification);
            return _db.SaveChanges() > 0;
        }
    }
}
