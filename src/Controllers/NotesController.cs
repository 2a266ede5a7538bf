/*
 * Serves the admin notes page. Index lists notes through INotesLA and maps them to NoteVM for the
 * view, and Edit returns a partial form for one note. Save, Delete and UpdateIndexes are AJAX
 * endpoints that answer with a JSON object carrying success, plus the exception message when
 * something throws. Reads use NoteAccessRole.Admin, and every saved note is stamped with it.
 */
using TorriLix.Data;
using TorriLix.Repository.Controllers;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TorriLix.UI.Controllers
{
    /// <summary>
    /// Manages Gestion -> Notes page
    /// </summary>
    [Authorize(Roles = "Admin")]
    public class NotesController : Controller
    {
        /// <summary>
        /// Every read, write, delete and reorder goes through this layer, which is injected by the
        /// constructor.
        /// </summary>
        private readonly INotesLA _notesLA;

        public NotesController(INotesLA notesLA)
        {
            _notesLA = notesLA;
        }

        [NotesAuthentication]
        public IActionResult Index()
        {
            // Every returned note keeps its DisplayIndex, so the view gets the order data it needs
            // for reordering. The list order is whatever GetNotes returns.
            var notes = _notesLA.GetNotes(NoteAccessRole.Admin)
                .Select(x => new NoteVM
                {
                    Id = x.Id,
                    Name = x.Name,
                    Description = x.Description,
                    CreationDate = x.CreationDate,
                    CreatedBy = x.CreatedBy,
                    Active = x.Active,
                    DisplayIndex = x.DisplayIndex,
                })
                .ToList();

            return View(notes);
        }

        public IActionResult Edit(int? id)
        {
            // The nullable id is passed through unchanged, and the result is dereferenced without
            // a check, so GetNote must return a note for this id.
            var note = _notesLA.GetNote(NoteAccessRole.Admin, id);
            var model = new NoteVM
            {
                Id = note.Id,
                Name = note.Name,
                Description = note.Description,
                CreationDate = note.CreationDate,
                CreatedBy = note.CreatedBy,
                Active = note.Active,
                DisplayIndex = note.DisplayIndex
            };
            // Renders the _Edit partial without the layout, so the form can be loaded into an
            // existing page.
            return PartialView("_Edit", model);
        }

        /// <summary>
        /// Save note
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Save(NoteVM model)
        {
            try
            {
                // AccessRole is always set to Admin here, whatever the form posted, so a note
                // saved from this page stays in the admin set.
                var entity = new Note
                {
                    Id = model.Id,
                    Name = model.Name,
                    Description = model.Description,
                    CreationDate = model.CreationDate,
                    CreatedBy = model.CreatedBy,
                    Active = model.Active,
                    AccessRole = NoteAccessRole.Admin,
                    DisplayIndex = model.DisplayIndex
                };
                // success is whatever the layer reports.
                var success = _notesLA.Save(entity);
                return Json(new
                {
                    success
                });
            }
            catch (Exception ex)
            {
                // Failures still answer with HTTP 200 and success false, so the client must read
                // the flag rather than the status code.
                return Json(new
                {
                    success = false,
                    message = ex.Message
                });
            }

        }

        /// <summary>
        /// Delete note by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Delete(int id)
        {
            try
            {
                // Deletion is by id alone, without the Admin role argument that the reads pass.
                var success = _notesLA.DeleteNote(id);
                return Json(new
                {
                    success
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
        /// Changes Index's notes order
        /// </summary>
        /// <param name="notes"></param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult UpdateIndexes([FromBody] List<NoteReorderingVM> notes)
        {
            try
            {
                // Only Id and DisplayIndex are filled, and the other Note fields keep their
                // defaults. For example, [{Id:5,DisplayIndex:0},{Id:2,DisplayIndex:1}] becomes two
                // Notes carrying just those values. If the body fails to bind and notes is null,
                // Select throws and the catch returns success false.
                var entities = notes.Select(x => new Note
                {
                    Id = x.Id,
                    DisplayIndex = x.DisplayIndex
                })
                .ToList();
                var success = _notesLA.UpdateIndexes(entities);
                return Json(new
                {
                    success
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

    }
}
