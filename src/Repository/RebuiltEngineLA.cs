/*
 * Stores rebuilt engines. Lists come newest completed first. A single engine is fetched or created
 * with defaults. Saves use Update, and deletes run as a direct SQL statement.
 */
using Microsoft.EntityFrameworkCore;
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    public class RebuiltEngineLA : IRebuiltEngineLA
    {
        private readonly ApplicationDbContext _db;

        public RebuiltEngineLA(ApplicationDbContext db)
        {
            _db = db;
        }

        public List<RebuiltEngine> GetRebuiltEngines() => _db.RebuiltEngines.OrderByDescending(x => x.CompletedDate).ToList();

        /// <summary>
        /// Engines completed from start to end, the whole end day included.
        /// </summary>
        public List<RebuiltEngine> GetRebuiltEngines(DateTime start, DateTime end)
        {
            // Dropping the time of end and adding one day puts the bound at the next midnight, so
            // an engine finished late on the end day still matches; start is used as given.
            var endExclusive = end.Date.AddDays(1);
            return _db.RebuiltEngines
                .Where(x => x.CompletedDate >= start && x.CompletedDate < endExclusive)
                .OrderByDescending(x => x.CompletedDate)
                .ToList();
        }

        /// <summary>
        /// A null id returns an unsaved engine dated today; an unknown id makes Single throw.
        /// </summary>
        public RebuiltEngine GetRebuiltEngine(int? id) =>
            id is null ? new RebuiltEngine { CompletedDate = DateTime.Today } : _db.RebuiltEngines.Single(x => x.Id == id);

        public void SaveRebuiltEngine(RebuiltEngine entity)
        {
            _db.Update(entity);
            _db.SaveChanges();
        }

        public bool DeleteRebuiltEngine(int id) => _db.RebuiltEngines.Where(x => x.Id == id).ExecuteDelete() > 0;
    }
}
