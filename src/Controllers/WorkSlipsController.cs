/*
 * Drives the work slip screens. Index lists slips, optionally filtered by status, and Details
 * assembles a slip with its statuses and the employees who can be picked. The other actions save
 * slips, save or delete time entries, toggle importance, delete slips, convert a slip into a
 * rebuilt engine and export it to Excel. Time entries get the strictest handling: SaveWorkTimes
 * checks permission through CanEditEmployeeHours, confirms that existing rows belong to the
 * employee and the slip, validates the date and HH:mm times, and recomputes hours before saving.
 */
using System.Security.Claims;
using System.Text.RegularExpressions;
using TorriLix.Data;
using TorriLix.Repository.Controllers;
using TorriLix.UI.Mappers;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    public class WorkSlipsController : Controller
    {
        private readonly IWorkSlipLA _workSlipsLA;
        private readonly IExportLA _exportLA;

        public WorkSlipsController(IWorkSlipLA workSlipsLA, IExportLA exportLA)
        {
            _workSlipsLA = workSlipsLA;
            _exportLA = exportLA;
        }

        public IActionResult Index(WorkSlipStatus? status = null)
        {
            // A null status is passed on to GetWorkSlips unchanged and echoed back in
            // CurrentStatus.
            var slips = _workSlipsLA.GetWorkSlips(status);
            var model = new WorkSlipIndexVM
            {
                CurrentStatus = status,
                WorkSlips = WorkSlipMapper.ToLookup(slips)
            };

            return View(model);
        }

        public IActionResult Details(int? id)
        {
            var workSlipEntity = _workSlipsLA.GetWorkSlip(id);
            var workSlip = WorkSlipMapper.ToVM(workSlipEntity);
            // Statuses and AvailableEmployes are filled after mapping. The employee filter reads
            // workSlip.WorkHours, so it depends on the mapper having populated that list. An
            // inactive employee with no time row on this slip is left out.
            workSlip.Statuses = _workSlipsLA.GetWorkSlipAvailableStatus();
            // Inactive employees stay pickable for rows already logged.
            workSlip.AvailableEmployes = _workSlipsLA.GetAvailableEmployes()
                .Where(x => x.Active || workSlip.WorkHours.Any(t => t.EmployeId == x.Id))
                .Select(x => new EmployeVM
                {
                    Id = x.Id,
                    Name = x.Name,
                    ApplicationUserId = x.ApplicationUserId
                })
                .ToList();
            return View(workSlip);
        }

        /// <summary>
        /// Save workslip
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Save(WorkSlipVM model)
        {
            try
            {
                // The entity returned by the layer replaces the mapped one, so slipId and
                // slipStatus report the stored values rather than the posted ones.
                var entity = WorkSlipMapper.ToEntity(model);
                entity = _workSlipsLA.SaveWorkSlip(entity);
                return Json(new
                {
                    success = true,
                    slipId = entity.Id,
                    slipStatus = entity.Status
                });
            }
            catch (Exception ex)
            {
                return Json(new
                {
                    success = false,
                    message = ex.Message
                });
            }

        }

        /// <summary>
        /// The checks run in a fixed order: permission, then row ownership, then field validation.
        /// Nothing is saved until all of them pass, so one bad row rejects the whole batch and
        /// nothing is written.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SaveWorkTimes(int workSlipId, int employeId, IList<WorkTimeVM> workTimes)
        {
            // Admins edit any employee; members only their own.
            if (!CanEditEmployeeHours(employeId) || workTimes.Any(x => x.EmployeId != employeId))
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            // Existing rows must belong to this employee and to this slip.
            foreach (var workTime in workTimes.Where(x => x.Id > 0))
            {
                var existing = _workSlipsLA.GetWorkTime(workTime.Id);
                // When the row does not exist, existing?.EmployeId is null and never equals
                // employeId. An unknown Id is therefore refused with 403 before existing is
                // dereferenced below.
                if (existing?.EmployeId != employeId)
                {
                    return StatusCode(StatusCodes.Status403Forbidden);
                }

                // Prevents an entry that belongs to the right employee from being moved onto
                // another slip by posting it under a different workSlipId.
                if (existing.WorkSlipId != workSlipId)
                {
                    return BadRequest("Cette entrée de temps n'appartient pas à ce bon de travail.");
                }
            }

            foreach (var workTime in workTimes)
            {
                var error = ValidateWorkTime(workTime);
                if (error is not null)
                {
                    return BadRequest(error);
                }

                // Hours are recomputed from the start/end pair; the client's value is ignored.
                workTime.TotalHours = ComputeTotalHours(workTime.StartTime, workTime.EndTime);
            }

            // The response pairs each row's ClientKey with entities[i].Id, read after the save.
            // This relies on ToEntity keeping the same count and order as workTimes.
            var entities = WorkSlipMapper.ToEntity(workTimes);
            _workSlipsLA.SaveWorkTimes(workSlipId, employeId, entities);
            return Json(workTimes.Select((x, i) => new
            {
                clientKey = x.ClientKey,
                workTimeId = entities[i].Id
            }));
        }

        /// <summary>
        /// Accepts only 24-hour HH:mm with two-digit hours, from 00:00 to 23:59. For example, 7:30,
        /// 24:00 and 12:60 all fail.
        /// </summary>
        private static readonly Regex TimeOfDay = new(@"^([01]\d|2[0-3]):[0-5]\d$");


        // A real date and a well-formed start are required; the end may still be open.
        private static string? ValidateWorkTime(WorkTimeVM workTime)
        {
            // default catches a date that never bound, and any year before 2000 is rejected as
            // well.
            if (workTime.Date == default || workTime.Date.Year < 2000)
            {
                return "Date invalide.";
            }

            // A null start is tested as an empty string, which fails the pattern rather than
            // throwing.
            if (!TimeOfDay.IsMatch(workTime.StartTime ?? string.Empty))
            {
                return "Heure de début invalide (HH:mm).";
            }

            // A null or empty end passes, so an entry can stay open.
            if (!string.IsNullOrEmpty(workTime.EndTime) && !TimeOfDay.IsMatch(workTime.EndTime))
            {
                return "Heure de fin invalide (HH:mm).";
            }

            return null;
        }

        // Hours between start and end, wrapping past midnight.
        private static decimal ComputeTotalHours(string? start, string? end)
        {
            // An open entry counts as zero hours.
            if (string.IsNullOrEmpty(end))
            {
                return 0m;
            }

            // The slicing relies on ValidateWorkTime having matched exactly HH:mm, with characters
            // 0 and 1 as hours and 3 and 4 as minutes. For example, 08:15 gives 8*60+15 = 495.
            var startMinutes = int.Parse(start![0..2]) * 60 + int.Parse(start[3..]);
            var endMinutes = int.Parse(end[0..2]) * 60 + int.Parse(end[3..]);
            // An end earlier than the start is read as the next day. For 22:00 to 02:00 the end
            // becomes 120+1440 = 1560, and 1560-1320 = 240 minutes, or 4.00 h. Equal start and end
            // give 0, not 24.
            if (endMinutes < startMinutes)
            {
                endMinutes += 1440;
            }

            // The result is rounded to two decimals, so 08:00 to 08:20 is 20/60 = 0.333…, which
            // becomes 0.33.
            return Math.Round((endMinutes - startMinutes) / 60m, 2);
        }

        [HttpDelete]
        public IActionResult DeleteWorkTime(int id)
        {
            var workTime = _workSlipsLA.GetWorkTime(id);
            // A missing row and another employee's row both get 403, so the caller cannot tell the
            // two cases apart.
            if (workTime is null || !CanEditEmployeeHours(workTime.EmployeId))
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            var success = _workSlipsLA.DeleteWorkTime(id);
            return Json(success);
        }

        // Admins manage everyone; a member only their own employee.
        private bool CanEditEmployeeHours(int employeId)
        {
            // An admin passes at once, with no employee lookup.
            if (User.IsInRole("Admin"))
            {
                return true;
            }

            var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
            // Otherwise the employee must be linked to the signed-in user: its ApplicationUserId,
            // as a string, must equal the NameIdentifier claim.
            return _workSlipsLA.GetAvailableEmployes().Any(x => x.Id == employeId && x.ApplicationUserId.ToString() == userId);
        }


        /// <summary>
        /// Because of the attribute route, this action is reached at /ToggleImportant from the site
        /// root, not through the conventional controller/action path. The id is a bare JSON number
        /// in the body.
        /// </summary>
        [HttpPost("ToggleImportant")]
        public IActionResult ToggleImportant([FromBody] int id)
        {
            var success = _workSlipsLA.MarkWorkSlipAsImportant(id);
            return Json(success);
        }

        [HttpDelete]
        public IActionResult Delete([FromBody] int id)
        {
            // The id comes from the JSON body, and the layer's boolean result is returned as-is.
            var success = _workSlipsLA.DeleteWorkSlip(id);
            return Json(success);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ConvertIntoRebuiltEngine(WorkSlipVM model, string noEngine)
        {
            // The posted slip is mapped as in Save and handed with noEngine to the layer, and the
            // result is returned as a 200 response.
            var entity = WorkSlipMapper.ToEntity(model);
            var rebuiltEngine = _workSlipsLA.ConvertIntoRebuiltEngine(entity, noEngine);
            return Ok(rebuiltEngine);
        }

        [HttpGet]
        public IActionResult ExportExcel(int id, string customerName)
        {
            // Create a memory stream to hold the final bytes
            using var ms = new MemoryStream();

            // Ask the layer to fill it
            var found = _exportLA.ExportWorkSlipToExcel(id, ms);

            // A false result from the export layer becomes 404 Not Found.
            if (!found)
            {
                return NotFound();
            }

            // Stream is reset to the start so ASP.NET can send it
            ms.Position = 0;

            // Return the file plus its MIME type
            var fileName = $"Bon_{customerName}_{DateTime.Now:yyyy_MM_dd}.xlsx";
            // customerName is inserted as sent, and yyyy_MM_dd formats the server's local date
            // with underscores. ms is disposed after return, so ToArray hands File its own copy of
            // the bytes.
            return File(
                ms.ToArray(),
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                fileName);
        }


    }
}
