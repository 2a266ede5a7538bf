/*
 * Carries the search form and its mixed results. Slips and rebuilt engines flatten into one
 * SearchResultVM shape, and SearchResultType tells which entity RelatedId points at.
 */
namespace TorriLix.UI.Models
{
    public enum SearchResultType
    {
        WorkSlip,
        RebuiltEngine
    }

    public class GlobalSearchVM
    {
        public string? SearchText { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// One flag per WorkSlipStatus member, plus one for rebuilt engines.
        /// </summary>
        public bool IncludeUpcoming { get; set; }
        public bool IncludeInProgress { get; set; }
        public bool IncludeCompleted { get; set; }
        public bool IncludeWaiting { get; set; }
        public bool IncludeMisc { get; set; }
        public bool IncludeRebuiltEngines { get; set; }
        public List<SearchResultVM>? Results { get; set; }
    }

    public class SearchResultVM
    {
        public int RelatedId { get; set; }
        public string? Customer { get; set; }
        public string? EngineOrVehicleDetails { get; set; }
        public string? Type { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Nullable because a slip's CompletedDate can be unset.
        /// </summary>
        public DateTime? CompletedOn { get; set; }
        public string? RebuiltEngineNumber { get; set; }
        public SearchResultType SearchResultType { get; set; }
    }
}
