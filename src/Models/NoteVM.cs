/*
 * View models for notes and slip notifications. NoteReorderingVM holds just the two fields a
 * reorder needs, and NoteVM extends it with the note's content.
 */
namespace TorriLix.UI.Models
{
    public class NoteReorderingVM
    {
        public int Id { get; set; }
        /// <summary>
        /// Matches Note.DisplayIndex, the only column NotesLA.UpdateIndexes writes.
        /// </summary>
        public int DisplayIndex { get; set; }
    }

    public class NoteVM : NoteReorderingVM
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public DateTime CreationDate { get; set; }
        public string? CreatedBy { get; set; }
        public bool Active { get; set; }
    }

    public class NotificationVM
    {
        public int Id { get; set; }
        public int SlipId { get; set; }
        public string? CustomerName { get; set; }
        public string? Notes { get; set; }
        public DateTime NotificationDate { get; set; }
        public bool MarkedAsRead { get; set; }
        public bool Active { get; set; }
    }
}
