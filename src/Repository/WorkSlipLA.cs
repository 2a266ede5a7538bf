/*
 * Persists work slips: lists active slips, loads one with its whole child graph, and saves the
 * graph while pruning parts and raising note notifications. It also logs hours, soft-deletes slips
 * and searches by date range. New slips take their default task and category names from
 * configuration. Several methods skip change tracking by using ExecuteDelete or ExecuteUpdate.
 */
using Microsoft.EntityFrameworkCore;
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    public class WorkSlipLA : IWorkSlipLA
    {
        private readonly ApplicationDbContext _db;
        private readonly IConfiguration _configuration;

        public WorkSlipLA(ApplicationDbContext db, IConfiguration configuration)
        {
            _db = db;
            _configuration = configuration;
        }

        public List<WorkSlip> GetWorkSlips(WorkSlipStatus? status)
        {
            // A null status keeps every active slip, newest WorkSlipDate first.
            return _db.WorkSlips
                .Where(x => x.Active && (status == null || x.Status == status))
                .OrderByDescending(x => x.WorkSlipDate)
                .ToList();
        }

        /// <summary>
        /// A null id gives a new slip carrying the default task, employee task and category names
        /// of the configuration section WorkSlipDefaults, none selected.
        /// </summary>
        public WorkSlip GetWorkSlip(int? id)
        {
            if (id is null)
            {
                return new WorkSlip
                {
                    Active = true,
                    WorkSlipDate = DateTime.Today,
                    CreatedOn = DateTime.Now,
                    Tasks = DefaultNames("Tasks").Select(x => new WorkTask { Name = x, TaskType = TaskType.Task })
                        .Concat(DefaultNames("EmployeTasks").Select(x => new WorkTask { Name = x, TaskType = TaskType.EmployeTask }))
                        .ToList(),
                    SlipCategories = DefaultNames("SlipCategories").Select(x => new SlipCategory { Name = x }).ToList()
                };
            }

            // AsSplitQuery loads each child collection in its own query instead of one wide join;
            // Single throws on an unknown id.
            var workSlip = _db.WorkSlips
                .Include(x => x.Tasks)
                .Include(x => x.SlipCategories)
                .Include(x => x.CylinderHeadParts)
                .Include(x => x.EngineParts)
                .Include(x => x.WorkHours)
                .AsSplitQuery()
                .Single(x => x.Id == id);
            // Employee names are read once into a map; an id with no matching row gives a null
            // name instead of failing.
            var names = _db.Employes.ToDictionary(x => x.Id, x => x.Name);
            foreach (var workTime in workSlip.WorkHours!)
            {
                workTime.EmployeName = names.GetValueOrDefault(workTime.EmployeId);
            }

            return workSlip;
        }

        private string[] DefaultNames(string key) =>
            _configuration.GetSection("WorkSlipDefaults:" + key).Get<string[]>() ?? [];

        public List<WorkSlipStatus> GetWorkSlipAvailableStatus() => Enum.GetValues<WorkSlipStatus>().ToList();

        public List<Employe> GetAvailableEmployes() => _db.Employes.OrderBy(x => x.Name).ToList();

        /// <summary>
        /// Children with Id 0 are inserted, the others updated, and the parts left out of the form
        /// are removed. WorkHours is null here, so hours are untouched. Notes that are new or
        /// changed raise a notification.
        /// </summary>
        public WorkSlip SaveWorkSlip(WorkSlip entity)
        {
            // Read before the save replaces the notes; for a new slip nothing matches and this is
            // null.
            var previousNotes = _db.WorkSlips.Where(x => x.Id == entity.Id).Select(x => x.Notes).FirstOrDefault();
            if (entity.Id != 0)
            {
                // Ids the form still sends; this slip's stored parts outside these lists are
                // deleted at once, before the save.
                var headIds = entity.CylinderHeadParts!.Select(x => x.Id).ToList();
                var engineIds = entity.EngineParts!.Select(x => x.Id).ToList();
                _db.HeadSlipParts.Where(x => x.WorkSlipId == entity.Id && !headIds.Contains(x.Id)).ExecuteDelete();
                _db.EngineSlipParts.Where(x => x.WorkSlipId == entity.Id && !engineIds.Contains(x.Id)).ExecuteDelete();
            }

            // Update walks the graph, adding entities with Id 0 and marking the rest modified, so
            // tasks, categories and parts are written in the same SaveChanges.
            _db.Update(entity);
            _db.SaveChanges();

            if (!string.IsNullOrWhiteSpace(entity.Notes) && entity.Notes != previousNotes)
            {
                // Added after the first save so SlipId gets a new slip's generated key; blank
                // notes and unchanged notes raise nothing.
                _db.Notifications.Add(new Notification
                {
                    SlipId = entity.Id,
                    CustomerName = entity.Customer,
                    Notes = entity.Notes,
                    NotificationDate = DateTime.Now,
                    Active = true
                });
                _db.SaveChanges();
            }

            return entity;
        }

        /// <summary>
        /// Untracked, so the returned row can be edited and passed to SaveWorkTimes without
        /// clashing with a tracked copy.
        /// </summary>
        public WorkTime? GetWorkTime(int id) => _db.WorkTimes.AsNoTracking().FirstOrDefault(x => x.Id == id);

        public void SaveWorkTimes(int workSlipId, int employeId, IList<WorkTime> workTimes)
        {
            foreach (var workTime in workTimes)
            {
                // Overrides whatever the row carried; rows with Id 0 are inserted and the others
                // updated, all in one SaveChanges.
                workTime.WorkSlipId = workSlipId;
                workTime.EmployeId = employeId;
                _db.Update(workTime);
            }

            _db.SaveChanges();
        }

        public bool DeleteWorkTime(int id) => _db.WorkTimes.Where(x => x.Id == id).ExecuteDelete() > 0;

        public bool MarkWorkSlipAsImportant(int id)
        {
            var workSlip = _db.WorkSlips.Find(id);
            if (workSlip is null)
            {
                return false;
            }

            // Toggles rather than sets, so two calls restore the first state.
            workSlip.MarkedAsImportant = !workSlip.MarkedAsImportant;
            _db.SaveChanges();
            return true;
        }

        /// <summary>
        /// Soft delete: only Active is cleared, in one SQL update, so children and notifications
        /// stay.
        /// </summary>
        public bool DeleteWorkSlip(int id) =>
            _db.WorkSlips.Where(x => x.Id == id).ExecuteUpdate(x => x.SetProperty(w => w.Active, false)) > 0;

        public List<WorkSlip> SearchWorkSlips(WorkSlipStatus[] statuses, DateTime start, DateTime end)
        {
            // Same inclusive end day as GetRebuiltEngines; an empty statuses array matches
            // nothing.
            var endExclusive = end.Date.AddDays(1);
            return _db.WorkSlips
                .Where(x => x.Active && statuses.Contains(x.Status) && x.WorkSlipDate >= start && x.WorkSlipDate < endExclusive)
                .OrderByDescending(x => x.WorkSlipDate)
                .ToList();
        }

        public RebuiltEngine ConvertIntoRebuiltEngine(WorkSlip workSlip, string noEngine)
        {
            // A slip with no CompletedDate records today; the slip row itself is neither changed
            // nor deactivated.
            var rebuiltEngine = new RebuiltEngine
            {
                EngineNo = noEngine,
                Customer = workSlip.Customer,
                Model = workSlip.EngineOrVehiculeInfos,
                CompletedDate = workSlip.CompletedDate ?? DateTime.Today
            };
            _db.RebuiltEngines.Add(rebuiltEngine);
            _db.SaveChanges();
            return rebuiltEngine;
        }
    }
}
