/*
 * Contracts for the data classes. Each interface has one implementation in this namespace,
 * registered per request in Program.cs, and ExportLA itself depends on IWorkSlipLA.
 */
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    public interface INotesLA
    {
        List<Note> GetNotes(NoteAccessRole role);
        /// <summary>
        /// A null id returns a new unsaved note for the role; otherwise a note with that id and
        /// role must exist.
        /// </summary>
        Note GetNote(NoteAccessRole role, int? id);
        bool Save(Note note);
        bool DeleteNote(int id);
        bool UpdateIndexes(List<Note> notes);
    }

    public interface INotificationLA
    {
        List<Notification> GetNotifications();
        bool SaveNotification(Notification notification);
    }

    public interface IWorkSlipLA
    {
        List<WorkSlip> GetWorkSlips(WorkSlipStatus? status);
        /// <summary>
        /// A null id gives a new unsaved slip with default names; a known id returns the slip with
        /// all its children loaded.
        /// </summary>
        WorkSlip GetWorkSlip(int? id);
        List<WorkSlipStatus> GetWorkSlipAvailableStatus();
        List<Employe> GetAvailableEmployes();
        WorkSlip SaveWorkSlip(WorkSlip entity);
        WorkTime? GetWorkTime(int id);
        /// <summary>
        /// Assigns the slip and the employee to every row before saving.
        /// </summary>
        void SaveWorkTimes(int workSlipId, int employeId, IList<WorkTime> workTimes);
        bool DeleteWorkTime(int id);
        bool MarkWorkSlipAsImportant(int id);
        bool DeleteWorkSlip(int id);
        List<WorkSlip> SearchWorkSlips(WorkSlipStatus[] statuses, DateTime start, DateTime end);
        /// <summary>
        /// Inserts and returns a rebuilt engine; the slip itself is left unchanged.
        /// </summary>
        RebuiltEngine ConvertIntoRebuiltEngine(WorkSlip workSlip, string noEngine);
    }

    public interface IRebuiltEngineLA
    {
        List<RebuiltEngine> GetRebuiltEngines();
        List<RebuiltEngine> GetRebuiltEngines(DateTime start, DateTime end);
        RebuiltEngine GetRebuiltEngine(int? id);
        void SaveRebuiltEngine(RebuiltEngine entity);
        bool DeleteRebuiltEngine(int id);
    }

    public interface IExportLA
    {
        bool ExportWorkSlipToExcel(int id, Stream stream);
        bool ExportRebuiltEngineToExcel(int id, Stream stream);
    }
}
