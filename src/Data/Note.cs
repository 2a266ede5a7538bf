/*
 * Plain entities for notes, for notifications raised from work slips and for rebuilt engines, all
 * mapped by ApplicationDbContext.
 */
namespace TorriLix.Data
{
    /// <summary>
    /// Single member; NotesLA filters and fetches notes by it.
    /// </summary>
    public enum NoteAccessRole
    {
        Admin
    }

    public class Note
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public DateTime CreationDate { get; set; }
        public string? CreatedBy { get; set; }
        public bool Active { get; set; }
        public NoteAccessRole AccessRole { get; set; }
        /// <summary>
        /// Sort key for GetNotes; NotesLA.UpdateIndexes rewrites only this column.
        /// </summary>
        public int DisplayIndex { get; set; }
    }

    public class Notification
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the WorkSlip whose new or changed notes raised this row, set by
        /// WorkSlipLA.SaveWorkSlip.
        /// </summary>
        public int SlipId { get; set; }
        public string? CustomerName { get; set; }
        public string? Notes { get; set; }
        public DateTime NotificationDate { get; set; }
        public bool MarkedAsRead { get; set; }
        public bool Active { get; set; }
    }

    public class RebuiltEngine
    {
        public int Id { get; set; }
        public string? EngineNo { get; set; }
        public string? Model { get; set; }
        public string? Customer { get; set; }
        public DateTime CompletedDate { get; set; }
    }
}
