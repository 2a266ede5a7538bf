/*
 * View models for the slip list and the slip form. WorkSlipVM extends the list row with every
 * editable field and with choice lists for statuses and employees. It holds the entity's single
 * Tasks collection as two lists, Tasks and EmployeTasks. Every list starts empty, so views can
 * loop without null checks.
 */
using TorriLix.Data;

namespace TorriLix.UI.Models
{
    public class WorkSlipIndexVM
    {
        /// <summary>
        /// Null means all statuses, as with GetWorkSlips.
        /// </summary>
        public WorkSlipStatus? CurrentStatus { get; set; }
        public List<WorkSlipLookupVM> WorkSlips { get; set; } = new();
    }

    public class WorkSlipLookupVM
    {
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// GetWorkSlip starts a new slip with WorkSlipDate set to today and CreatedOn set to now;
        /// lists and searches sort and filter on WorkSlipDate.
        /// </summary>
        public DateTime WorkSlipDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string? Customer { get; set; }
        public string? EngineOrVehiculeInfos { get; set; }
        public bool MarkedAsImportant { get; set; }
        public WorkSlipStatus Status { get; set; }
    }

    public class WorkSlipVM : WorkSlipLookupVM
    {
        public string? CustomerPhone { get; set; }
        public string? HeadCastingNumber { get; set; }
        public string? BlockCastingNumber { get; set; }
        public string? CrankCastingNumber { get; set; }
        public string? Problem { get; set; }
        public string? OtherTasksInfos { get; set; }
        public string? OtherEmployeTaskInfos { get; set; }
        public bool Active { get; set; }
        public string? Notes { get; set; }
        public List<WorkTaskVM> Tasks { get; set; } = new();
        public List<WorkTaskVM> EmployeTasks { get; set; } = new();
        public List<SlipCategoryVM> SlipCategories { get; set; } = new();
        public List<HeadSlipPartVM> CylinderHeadParts { get; set; } = new();
        public List<EngineSlipPartVM> EngineParts { get; set; } = new();
        public IList<WorkTimeVM> WorkHours { get; set; } = new List<WorkTimeVM>();
        /// <summary>
        /// Choice lists for the form, filled from GetWorkSlipAvailableStatus and
        /// GetAvailableEmployes, with no entity counterpart.
        /// </summary>
        public List<WorkSlipStatus> Statuses { get; set; } = new();
        public List<EmployeVM> AvailableEmployes { get; set; } = new();
    }

    public class WorkTaskVM
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// Reuses Id, Name and Selected and adds the free text of SlipCategory.OtherInfos.
    /// </summary>
    public class SlipCategoryVM : WorkTaskVM
    {
        public string? OtherInfos { get; set; }
    }

    /// <summary>
    /// Mirrors the SlipPart entity; Id 0 marks a new row, and SaveWorkSlip deletes stored parts
    /// whose Id is no longer sent.
    /// </summary>
    public class SlipPartVM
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

    public class HeadSlipPartVM : SlipPartVM
    {
    }

    public class EngineSlipPartVM : SlipPartVM
    {
    }

    public class WorkTimeVM
    {
        public int Id { get; set; }
        public int EmployeId { get; set; }
        public string? EmployeName { get; set; }
        public DateTime Date { get; set; }
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public decimal TotalHours { get; set; }
        public int WorkSlipId { get; set; }
        // Lets the page match each answered id to the row it sent.
        public string? ClientKey { get; set; }
    }

    public class EmployeVM
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// Links the employee to an Identity user; null for an employee without a login.
        /// </summary>
        public Guid? ApplicationUserId { get; set; }
    }
}
