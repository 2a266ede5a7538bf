/*
 * Runs one search over work slips and rebuilt engines. Index shows the search form with default
 * filters. Search turns the ticked status boxes into a status list, lets the work slip layer
 * filter by status and date, then applies the free-text match in memory. Rebuilt engines in the
 * same date range are added when requested. Both kinds are projected into one SearchResultVM list,
 * which is rendered back through the Index view.
 */
using TorriLix.Data;
using TorriLix.Repository.Controllers;
using TorriLix.UI.Models;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;

namespace TorriLix.UI.Controllers
{
    public class GlobalSearchController : Controller
    {
        private readonly IWorkSlipLA _workSlipLA;
        private readonly IRebuiltEngineLA _rebuiltEngineLA;

        public GlobalSearchController(IWorkSlipLA workSlipLA, IRebuiltEngineLA rebuiltEngineLA)
        {
            _workSlipLA = workSlipLA;
            _rebuiltEngineLA = rebuiltEngineLA;
        }

        public IActionResult Index()
        {
            // The default range starts at 1975-01-01 and ends today, with every category ticked.
            // IncludeCompleted is not set here, so it keeps the model's default.
            GlobalSearchVM model = new()
            {
                StartDate = new DateTime(1975, 1, 1),
                EndDate = DateTime.Today,
                IncludeUpcoming  = true,
                IncludeInProgress = true,
                IncludeWaiting = true,
                IncludeMisc = true,
                IncludeRebuiltEngines = true
            };
            return View(model);
        }

        [HttpPost]
        public IActionResult Search(GlobalSearchVM model)
        {
            List<SearchResultVM> results = new();
            List<WorkSlipStatus> statuses = new();

            if (model.IncludeUpcoming)
                statuses.Add(WorkSlipStatus.Upcoming);

            if (model.IncludeInProgress)
                statuses.Add(WorkSlipStatus.InProgress);

            if (model.IncludeCompleted)
                statuses.Add(WorkSlipStatus.Completed);

            if (model.IncludeWaiting)
                statuses.Add(WorkSlipStatus.Waiting);

            if (model.IncludeMisc)
                statuses.Add(WorkSlipStatus.Misc);

            // Status and date filtering happen in the work slip layer. The text filter below runs
            // afterwards on the returned list.
            var workSlips = _workSlipLA.SearchWorkSlips(statuses.ToArray(), model.StartDate, model.EndDate);

            // Blank or whitespace-only text skips the filter, so every slip from the status/date
            // query is kept.
            if (!string.IsNullOrWhiteSpace(model.SearchText))
                workSlips = workSlips.Where(x => SearchObject(x, model.SearchText)).ToList();

            // For slips, CreatedOn comes from WorkSlipDate rather than the entity's CreatedOn.
            // Type shows the status's display name.
            results.AddRange(workSlips.Select(x => new SearchResultVM()
            {
                RelatedId = x.Id,
                Customer = x.Customer,
                EngineOrVehicleDetails = x.EngineOrVehiculeInfos,
                Type = GetEnumDisplayName(x.Status),
                CreatedOn = x.WorkSlipDate,
                CompletedOn = x.CompletedDate,
                SearchResultType = SearchResultType.WorkSlip
            }));

            if (model.IncludeRebuiltEngines)
            {
                // Rebuilt engines use only the date range; the status boxes have no effect on
                // them.
                var rebuiltEngines = _rebuiltEngineLA.GetRebuiltEngines(model.StartDate, model.EndDate);

                if (!string.IsNullOrWhiteSpace(model.SearchText))
                    rebuiltEngines = rebuiltEngines.Where(x => SearchObject(x, model.SearchText)).ToList();

                // An engine has one date here, so CompletedDate fills both CreatedOn and
                // CompletedOn. Type is a fixed label instead of an enum name.
                results.AddRange(rebuiltEngines.Select(x => new SearchResultVM()
                {
                    RelatedId = x.Id,
                    Customer = x.Customer,
                    EngineOrVehicleDetails = x.Model,
                    Type = "Moteur rebâti",
                    CreatedOn = x.CompletedDate,
                    CompletedOn = x.CompletedDate,
                    RebuiltEngineNumber = x.EngineNo,
                    SearchResultType = SearchResultType.RebuiltEngine
                }));
            }

            model.Results = results;
            // Re-renders the Index view with the posted model, so the form keeps the user's
            // choices and shows the results under it.
            return View("Index", model);
        }

        /// <summary>
        /// Returns true when any public instance string property contains the search text, ignoring
        /// case. Class-typed properties are searched recursively, so a match in a nested object
        /// counts. Numbers, dates, enums and other value types are never compared.
        /// </summary>
        private static bool SearchObject(object obj, string search)
        {
            // Besides guarding the first call, this ends recursion when a nested property holds
            // null.
            if (obj == null)
                return false;

            // Iterate over all properties of the object
            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Check if property is a string and contains the search string
                if (prop.PropertyType == typeof(string))
                {
                    string value = prop.GetValue(obj) as string;
                    // Null or empty values are skipped. For example, search "ford" matches a
                    // Customer of "Ford Garage".
                    if (!string.IsNullOrEmpty(value) && value.Contains(search, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                // Check if property is another object and recursively search it
                else if (prop.PropertyType.IsClass && prop.PropertyType != typeof(string))
                {
                    object value = prop.GetValue(obj);
                    if (SearchObject(value, search))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the enum member by its name and returns its [Display] Name. When there is no
        /// attribute or no matching member, it falls back to ToString().
        /// </summary>
        private static string GetEnumDisplayName(Enum value)
        {
            var field = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            var attribute = field?.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
            return attribute?.Name ?? value.ToString();
        }
    }
}
