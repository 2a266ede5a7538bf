/*
 * Builds .xlsx exports with ClosedXML. The work slip export checks that the slip exists, then
 * loads the full graph through IWorkSlipLA.GetWorkSlip so employee names are filled. It writes
 * rows top to bottom through a local helper that advances a shared row counter. The engine export
 * writes a four-row block. Both return false without writing when the id is unknown.
 */
using ClosedXML.Excel;
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    /// <summary>
    /// Writes a work slip or a rebuilt engine as an .xlsx workbook into the given stream.
    /// </summary>
    public class ExportLA : IExportLA
    {
        private readonly ApplicationDbContext _db;
        private readonly IWorkSlipLA _workSlipLA;

        public ExportLA(ApplicationDbContext db, IWorkSlipLA workSlipLA)
        {
            _db = db;
            _workSlipLA = workSlipLA;
        }

        public bool ExportWorkSlipToExcel(int id, Stream stream)
        {
            // GetWorkSlip uses Single and would throw on an unknown id, so existence is tested
            // first.
            if (!_db.WorkSlips.Any(x => x.Id == id))
            {
                return false;
            }

            var slip = _workSlipLA.GetWorkSlip(id);

            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Bon de travail");
            // 1-based current row, shared by Line and the blank-row increments below.
            var row = 1;
            // Writes each value into its own column starting at A, then moves down one row;
            // Line("Client", name) fills A and B of a single row.
            void Line(params object?[] values)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    // FromObject picks the cell type from the runtime value, so dates and numbers
                    // keep their type.
                    sheet.Cell(row, i + 1).Value = XLCellValue.FromObject(values[i]);
                }
                row++;
            }

            Line("Client", slip.Customer);
            Line("Téléphone", slip.CustomerPhone);
            Line("Date", slip.WorkSlipDate);
            Line("Terminé le", slip.CompletedDate);
            Line("Moteur / véhicule", slip.EngineOrVehiculeInfos);
            Line("No coulée culasse", slip.HeadCastingNumber);
            Line("No coulée bloc", slip.BlockCastingNumber);
            Line("No coulée vilebrequin", slip.CrankCastingNumber);
            Line("Problème", slip.Problem);
            Line("Autres travaux", slip.OtherTasksInfos);
            Line("Autres tâches employé", slip.OtherEmployeTaskInfos);
            Line("Notes", slip.Notes);
            row++;
            // Only ticked tasks are listed, joined by commas; Tasks is non-null because
            // GetWorkSlip loads it with Include.
            Line("Travaux", string.Join(", ", slip.Tasks!.Where(x => x.Selected && x.TaskType == TaskType.Task).Select(x => x.Name)));
            Line("Tâches employé", string.Join(", ", slip.Tasks!.Where(x => x.Selected && x.TaskType == TaskType.EmployeTask).Select(x => x.Name)));
            foreach (var category in slip.SlipCategories!.Where(x => x.Selected))
            {
                Line("Catégorie", category.Name, category.OtherInfos);
            }

            // Head parts are cast to the base type so both tuples share one element type, letting
            // one loop write both tables, each under its own header row.
            foreach (var (title, parts) in new[] { ("Pièces culasse", slip.CylinderHeadParts!.Cast<SlipPart>()), ("Pièces moteur", slip.EngineParts!) })
            {
                row++;
                Line(title, "No pièce", "Quantité", "Coût", "Prix client", "Requise", "Infos");
                foreach (var part in parts)
                {
                    Line(part.Name, part.PartNumber, part.Quantity, part.Cost, part.CustomerPrice, part.Required ? "Oui" : "Non", part.AdditionalInfos);
                }
            }

            row++;
            Line("Heures", "Date", "Début", "Fin", "Total");
            // Sorted by date only; entries with equal dates keep their load order.
            foreach (var workTime in slip.WorkHours!.OrderBy(x => x.Date))
            {
                Line(workTime.EmployeName, workTime.Date, workTime.StartTime, workTime.EndTime, workTime.TotalHours);
            }

            // Grand total in the fifth column, under the per-line totals; with no hours it is 0.
            Line("Total", null, null, null, slip.WorkHours!.Sum(x => x.TotalHours));
            workbook.SaveAs(stream);
            return true;
        }

        public bool ExportRebuiltEngineToExcel(int id, Stream stream)
        {
            var engine = _db.RebuiltEngines.Find(id);
            if (engine is null)
            {
                return false;
            }

            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Moteur rebâti");
            // InsertData writes each inner array as a row from A1, giving four label-value rows.
            sheet.Cell(1, 1).InsertData(new[]
            {
                new object?[] { "No moteur", engine.EngineNo },
                new object?[] { "Modèle", engine.Model },
                new object?[] { "Client", engine.Customer },
                new object?[] { "Terminé le", engine.CompletedDate }
            });
            workbook.SaveAs(stream);
            return true;
        }
    }
}
