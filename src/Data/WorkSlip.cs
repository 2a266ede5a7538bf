/*
 * Entity model for a work slip and its child rows: tasks, categories, head and engine parts, and
 * logged hours. Each child carries WorkSlipId back to its slip. WorkSlipLA loads the children with
 * Include and saves the whole graph with Update, and ExportLA flattens it into a sheet. Employe
 * stands apart and is linked from WorkTime only by EmployeId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TorriLix.Data
{
    /// <summary>
    /// Display names are the labels shown for each status. Values are stored as their integer, so
    /// reordering the members would change the meaning of saved rows.
    /// </summary>
    public enum WorkSlipStatus
    {
        [Display(Name = "À venir")] Upcoming,
        [Display(Name = "En cours")] InProgress,
        [Display(Name = "Terminé")] Completed,
        [Display(Name = "En attente")] Waiting,
        [Display(Name = "Divers")] Misc
    }

    /// <summary>
    /// Splits WorkSlip.Tasks into two kinds that share one table; ExportLA lists each kind on its
    /// own row.
    /// </summary>
    public enum TaskType
    {
        Task,
        EmployeTask
    }

    public class WorkSlip
    {
        public int Id { get; set; }
        public string? Customer { get; set; }
        public string? CustomerPhone { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime WorkSlipDate { get; set; }
        public string? HeadCastingNumber { get; set; }
        public string? BlockCastingNumber { get; set; }
        public string? CrankCastingNumber { get; set; }
        public string? EngineOrVehiculeInfos { get; set; }
        public string? Problem { get; set; }
        public string? OtherTasksInfos { get; set; }
        public string? OtherEmployeTaskInfos { get; set; }
        public WorkSlipStatus Status { get; set; }
        /// <summary>
        /// False marks a deleted slip: DeleteWorkSlip clears it, and the list and search queries
        /// filter on it.
        /// </summary>
        public bool Active { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Null until completed; ConvertIntoRebuiltEngine falls back to today when it is null.
        /// </summary>
        public DateTime? CompletedDate { get; set; }
        public bool MarkedAsImportant { get; set; }
        public ICollection<WorkTask>? Tasks { get; set; }
        public ICollection<SlipCategory>? SlipCategories { get; set; }
        public ICollection<HeadSlipPart>? CylinderHeadParts { get; set; }
        public ICollection<EngineSlipPart>? EngineParts { get; set; }
        public ICollection<WorkTime>? WorkHours { get; set; }
    }

    public class WorkTask
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// Ticked state; only ticked tasks reach the export.
        /// </summary>
        public bool Selected { get; set; }
        public TaskType TaskType { get; set; }
        public int WorkSlipId { get; set; }
    }

    public class SlipCategory
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool Selected { get; set; }
        public string? OtherInfos { get; set; }
        public int WorkSlipId { get; set; }
    }

    /// <summary>
    /// A part line of a slip; head and engine parts differ only by the list they belong to.
    /// </summary>
    public abstract class SlipPart
    {
        public int Id { get; set; }
        public bool Required { get; set; }
        public string? Name { get; set; }
        public string? PartNumber { get; set; }
        public int Quantity { get; set; }
        public decimal? Cost { get; set; }
        public decimal? CustomerPrice { get; set; }
        public string? AdditionalInfos { get; set; }
        public int WorkSlipId { get; set; }
    }

    public class HeadSlipPart : SlipPart
    {
    }

    public class EngineSlipPart : SlipPart
    {
    }

    public class WorkTime
    {
        public int Id { get; set; }
        public int EmployeId { get; set; }
        /// <summary>
        /// Filled by GetWorkSlip from the Employes table; NotMapped keeps it out of the schema.
        /// </summary>
        [NotMapped]
        public string? EmployeName { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Start and end are free text; TotalHours is stored as given and is not derived from them
        /// here.
        /// </summary>
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public decimal TotalHours { get; set; }
        public int WorkSlipId { get; set; }
    }

    public class Employe
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Identity ids are strings; the seed parses them into this Guid.
        /// </summary>
        public Guid? ApplicationUserId { get; set; }
    }
}
