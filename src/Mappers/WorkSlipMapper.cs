/*
 * Extension methods that copy work slip data between database entities and view models, field by
 * field. ToLookup builds light list rows. ToVM builds the full edit model, splitting the single
 * Tasks collection into two lists by TaskType and turning any null child collection into an empty
 * list. ToEntity goes the other way, merging the two task lists back into one collection and
 * stamping each item's TaskType from the list it came from. The WorkTime overloads handle hour
 * entries one by one and as sequences.
 */
using TorriLix.Data;
using TorriLix.UI.Models;
using System.Collections.Generic;
using System.Linq;

namespace TorriLix.UI.Mappers
{
    public static class WorkSlipMapper
    {
        /// <summary>
        /// Copies only summary fields and no child collections. An empty sequence gives an empty
        /// list, and slips itself must not be null.
        /// </summary>
        public static List<WorkSlipLookupVM> ToLookup(this IEnumerable<WorkSlip> slips)
        {
            return slips.Select(s => new WorkSlipLookupVM
            {
                Id = s.Id,
                CreatedOn = s.CreatedOn,
                WorkSlipDate = s.WorkSlipDate,
                CompletedDate = s.CompletedDate,
                Customer = s.Customer,
                EngineOrVehiculeInfos = s.EngineOrVehiculeInfos,
                MarkedAsImportant = s.MarkedAsImportant,
                Status = s.Status
            }).ToList();
        }
            
        /// <summary>
        /// Builds a new view model each call. Every child collection is set to a list, never null,
        /// so views can iterate without checks.
        /// </summary>
        public static WorkSlipVM ToVM(this WorkSlip entity)
        {
            // Tasks are split by TaskType. For example, two Task items and one EmployeTask item
            // give Tasks a count of 2 and EmployeTasks a count of 1, and an item with any other
            // TaskType lands in neither list. WorkHours goes through the sequence overload below.
            // Slip categories are ordered by Id so their display order does not depend on load
            // order. Part rows keep WorkSlipId so each part stays tied to its slip.
            return new WorkSlipVM
            {
                Id = entity.Id,
                Customer = entity.Customer,
                CustomerPhone = entity.CustomerPhone,
                CreatedOn = entity.CreatedOn,
                WorkSlipDate = entity.WorkSlipDate,
                HeadCastingNumber = entity.HeadCastingNumber,
                BlockCastingNumber = entity.BlockCastingNumber,
                CrankCastingNumber = entity.CrankCastingNumber,
                EngineOrVehiculeInfos = entity.EngineOrVehiculeInfos,
                Problem = entity.Problem,
                OtherTasksInfos = entity.OtherTasksInfos,
                OtherEmployeTaskInfos = entity.OtherEmployeTaskInfos,
                Status = entity.Status,
                Active = entity.Active,
                Notes = entity.Notes,
                CompletedDate = entity.CompletedDate,
                MarkedAsImportant = entity.MarkedAsImportant,
                Tasks = entity.Tasks?
                    .Where(x => x.TaskType == TaskType.Task)
                    .Select(x => new WorkTaskVM
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Selected = x.Selected
                    })
                    .ToList() ?? new List<WorkTaskVM>(),
                EmployeTasks = entity.Tasks?
                    .Where(x => x.TaskType == TaskType.EmployeTask)
                    .Select(x => new WorkTaskVM
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Selected = x.Selected
                    })
                    .ToList() ?? new List<WorkTaskVM>(),
                WorkHours = entity.WorkHours?.ToVM() ?? new List<WorkTimeVM>(),
                SlipCategories = entity.SlipCategories?.OrderBy(x => x.Id).Select(x => new SlipCategoryVM
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = x.Selected,
                    OtherInfos = x.OtherInfos
                }).ToList() ?? new List<SlipCategoryVM>(),
                CylinderHeadParts = entity.CylinderHeadParts?.Select(x => new HeadSlipPartVM
                {
                    Id = x.Id,
                    Required = x.Required,
                    Name = x.Name,
                    PartNumber = x.PartNumber,
                    Quantity = x.Quantity,
                    Cost = x.Cost,
                    CustomerPrice = x.CustomerPrice,
                    AdditionalInfos = x.AdditionalInfos,
                    WorkSlipId = x.WorkSlipId
                }).ToList() ?? new List<HeadSlipPartVM>(),
                EngineParts = entity.EngineParts?.Select(x => new EngineSlipPartVM
                {
                    Id = x.Id,
                    Required = x.Required,
                    Name = x.Name,
                    PartNumber = x.PartNumber,
                    Quantity = x.Quantity,
                    Cost = x.Cost,
                    CustomerPrice = x.CustomerPrice,
                    AdditionalInfos = x.AdditionalInfos,
                    WorkSlipId = x.WorkSlipId
                }).ToList() ?? new List<EngineSlipPartVM>()
            };
        }

        /// <summary>
        /// Builds a new WorkSlip from the form model and copies ids as posted, so the caller
        /// decides whether each row is new or existing.
        /// </summary>
        public static WorkSlip ToEntity(this WorkSlipVM model)
        {
            // Both task lists are merged through Union into one Tasks list. TaskType is set from
            // the source list, so a later ToVM splits them the same way again. A null task list
            // counts as empty. Slip categories keep the posted order and are not re-sorted by Id.
            return new WorkSlip
            {
                Id = model.Id,
                Customer = model.Customer,
                CustomerPhone = model.CustomerPhone,
                CreatedOn = model.CreatedOn,
                WorkSlipDate = model.WorkSlipDate,
                HeadCastingNumber = model.HeadCastingNumber,
                BlockCastingNumber = model.BlockCastingNumber,
                CrankCastingNumber = model.CrankCastingNumber,
                EngineOrVehiculeInfos = model.EngineOrVehiculeInfos,
                Problem = model.Problem,
                OtherTasksInfos = model.OtherTasksInfos,
                OtherEmployeTaskInfos = model.OtherEmployeTaskInfos,
                Status = model.Status,
                Active = model.Active,
                Notes = model.Notes,
                CompletedDate = model.CompletedDate,
                MarkedAsImportant = model.MarkedAsImportant,
                Tasks = (model.Tasks?.Select(x => new WorkTask
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = x.Selected,
                    TaskType = TaskType.Task
                }) ?? new List<WorkTask>()).Union(model.EmployeTasks?.Select(x => new WorkTask
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = x.Selected,
                    TaskType = TaskType.EmployeTask
                }) ?? new List<WorkTask>()).ToList(),
                SlipCategories = model.SlipCategories?.Select(x => new SlipCategory
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = x.Selected,
                    OtherInfos = x.OtherInfos
                }).ToList() ?? new List<SlipCategory>(),
                CylinderHeadParts = model.CylinderHeadParts?.Select(x => new HeadSlipPart
                {
                    Id = x.Id,
                    Required = x.Required,
                    Name = x.Name,
                    PartNumber = x.PartNumber,
                    Quantity = x.Quantity,
                    Cost = x.Cost,
                    CustomerPrice = x.CustomerPrice,
                    AdditionalInfos = x.AdditionalInfos,
                    WorkSlipId = x.WorkSlipId
                }).ToList() ?? new List<HeadSlipPart>(),
                EngineParts = model.EngineParts?.Select(x => new EngineSlipPart
                {
                    Id = x.Id,
                    Required = x.Required,
                    Name = x.Name,
                    PartNumber = x.PartNumber,
                    Quantity = x.Quantity,
                    Cost = x.Cost,
                    CustomerPrice = x.CustomerPrice,
                    AdditionalInfos = x.AdditionalInfos,
                    WorkSlipId = x.WorkSlipId
                }).ToList() ?? new List<EngineSlipPart>()
            };
        }

        /// <summary>
        /// Converts each hour entry through the single-item overload. An empty input gives an empty
        /// list.
        /// </summary>
        public static IList<WorkTimeVM> ToVM(this IEnumerable<WorkTime> workTimes)
        {
            return workTimes.Select(x => x.ToVM()).ToList();
        }

        /// <summary>
        /// Mirror of the sequence overload above, producing entities.
        /// </summary>
        public static IList<WorkTime> ToEntity(this IEnumerable<WorkTimeVM> workTimes)
        {
            return workTimes.Select(x => x.ToEntity()).ToList();
        }

        /// <summary>
        /// Copies TotalHours as stored, without recomputing it from StartTime and EndTime.
        /// </summary>
        public static WorkTimeVM ToVM(this WorkTime workTime)
        {
            return new WorkTimeVM
            {
                Id = workTime.Id,
                EmployeId = workTime.EmployeId,
                EmployeName = workTime.EmployeName,
                Date = workTime.Date,
                StartTime = workTime.StartTime,
                EndTime = workTime.EndTime,
                TotalHours = workTime.TotalHours,
                WorkSlipId = workTime.WorkSlipId
            };
        }

        /// <summary>
        /// Keeps WorkSlipId and EmployeId, so the entry stays linked to its slip and employee.
        /// </summary>
        public static WorkTime ToEntity(this WorkTimeVM workTime)
        {
            return new WorkTime
            {
                Id = workTime.Id,
                EmployeId = workTime.EmployeId,
                EmployeName = workTime.EmployeName,
                Date = workTime.Date,
                StartTime = workTime.StartTime,
                EndTime = workTime.EndTime,
                TotalHours = workTime.TotalHours,
                WorkSlipId = workTime.WorkSlipId
            };
        }
    }
}
