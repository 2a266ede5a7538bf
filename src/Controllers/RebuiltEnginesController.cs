/*
 * Handles the rebuilt engine pages. Index and Details read through IRebuiltEngineLA and convert
 * with RebuiltEngineMapper. Save and Delete take JSON request bodies and answer in JSON.
 * ExportExcel has IExportLA write a workbook into memory and sends it back as an .xlsx download.
 */
using TorriLix.UI.Mappers;
using TorriLix.UI.Models;
using TorriLix.Repository.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    public class RebuiltEnginesController : Controller
    {
        private readonly IRebuiltEngineLA _rebuiltEngineLA;
        private readonly IExportLA _exportLA;

        public RebuiltEnginesController(
            IRebuiltEngineLA rebuiltEngineLA,
            IExportLA exportLA)
        {
            _rebuiltEngineLA = rebuiltEngineLA;
            _exportLA = exportLA;
        }

        public IActionResult Index()
        {
            var engines = _rebuiltEngineLA.GetRebuiltEngines();
            var model = new RebuiltEngineIndexVM
            {
                Engines = RebuiltEngineMapper.ToLookup(engines)
            };

            return View(model);
        }

        public IActionResult Details(int? id)
        {
            // The nullable id goes straight to the layer, and the mapper receives whatever
            // GetRebuiltEngine returns.
            var engine = _rebuiltEngineLA.GetRebuiltEngine(id);
            var model = RebuiltEngineMapper.ToVM(engine);

            return View(model);
        }

        [HttpPost]
        public IActionResult Save([FromBody] RebuiltEngineVM model)
        {
            try
            {
                var entity = RebuiltEngineMapper.ToEntity(model);
                _rebuiltEngineLA.SaveRebuiltEngine(entity);
                // entity.Id is read after SaveRebuiltEngine, so the reported engineId is whatever
                // the layer left on the entity it was given.
                return Json(new
                {
                    success = true,
                    engineId = entity.Id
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
        /// The id arrives as a bare JSON number in the request body, not in the route or query
        /// string, and the layer's boolean result is returned as-is.
        /// </summary>
        [HttpDelete]
        public IActionResult Delete([FromBody] int id)
        {
            var success = _rebuiltEngineLA.DeleteRebuiltEngine(id);
            return Json(success);
        }

        [HttpGet]
        public IActionResult ExportExcel(int id, string engineNo)
        {
            // Create a memory stream to hold the final bytes
            using var ms = new MemoryStream();

            // Ask the layer to fill it
            var found = _exportLA.ExportRebuiltEngineToExcel(id, ms);

            // A false result from the export layer becomes 404 Not Found.
            if (!found)
            {
                return NotFound();
            }
            // Stream is reset to the start so ASP.NET can send it
            ms.Position = 0;

            // Return the file plus MIME type
            var fileName = $"Moteur_Rebati_" + engineNo + ".xlsx";
            // ms is disposed when the action returns, so ToArray gives File its own copy of the
            // bytes. The name uses engineNo as sent, so "A12" gives Moteur_Rebati_A12.xlsx.
            return File(
                ms.ToArray(),
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                fileName);
        }
    }
}
