/*
 * Rebuilt engine view model mirroring the entity field for field, plus a list wrapper for the
 * index page.
 */
namespace TorriLix.UI.Models
{
    public class RebuiltEngineIndexVM
    {
        public List<RebuiltEngineVM> Engines { get; set; } = new();
    }

    public class RebuiltEngineVM
    {
        public int Id { get; set; }
        public string? EngineNo { get; set; }
        public string? Model { get; set; }
        public string? Customer { get; set; }
        public DateTime CompletedDate { get; set; }
    }
}
