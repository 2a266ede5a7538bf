/*
 * Reads and writes Note rows. Queries filter by access role. Saves use Update, so Id 0 inserts and
 * any other Id updates. Deletes run as one SQL statement.
 */
using Microsoft.EntityFrameworkCore;
using TorriLix.Data;

namespace TorriLix.Repository.Controllers
{
    public class NotesLA : INotesLA
    {
        private readonly ApplicationDbContext _db;

        public NotesLA(ApplicationDbContext db)
        {
            _db = db;
        }

        public List<Note> GetNotes(NoteAccessRole role) =>
            _db.Notes.Where(x => x.AccessRole == role).OrderBy(x => x.DisplayIndex).ToList();

        /// <summary>
        /// Single throws when no note matches, including when the note belongs to another role.
        /// </summary>
        public Note GetNote(NoteAccessRole role, int? id) =>
            id is null
                ? new Note { Active = true, CreationDate = DateTime.Now, AccessRole = role }
                : _db.Notes.Single(x => x.Id == id && x.AccessRole == role);

        public bool Save(Note note)
        {
            _db.Update(note);
            return _db.SaveChanges() > 0;
        }

        /// <summary>
        /// ExecuteDelete runs in the database at once, without SaveChanges, and returns the row
        /// count.
        /// </summary>
        public bool DeleteNote(int id) => _db.Notes.Where(x => x.Id == id).ExecuteDelete() > 0;

        /// <summary>
        /// The notes carry only Id and DisplayIndex, so only DisplayIndex is written.
        /// </summary>
        public bool UpdateIndexes(List<Note> notes)
        {
            foreach (var note in notes)
            {
                // Attaching marks the note Unchanged, and flagging DisplayIndex makes SaveChanges
                // update that column alone.
                _db.Attach(note).Property(x => x.DisplayIndex).IsModified = true;
            }

            return _db.SaveChanges() == notes.Count;
        }
    }
}
