/*
 * Copies the five RebuiltEngine fields one to one between the entity and the view model, in either
 * direction, so a new field must be added to both methods.
 */
using TorriLix.Data;
using TorriLix.UI.Models;

namespace TorriLix.UI.Mappers
{
    /// <summary>
    /// Extension methods that map between RebuiltEngine entities and their view models.
    /// </summary>
    public static class RebuiltEngineMapper
    {
        /// <summary>
        /// Returns one full view model per engine, in input order, as a new list.
        /// </summary>
        public static List<RebuiltEngineVM> ToLookup(this IEnumerable<RebuiltEngine> engines)
        {
            return engines.Select(x => x.ToVM()).ToList();
        }

        public static RebuiltEngineVM ToVM(this RebuiltEngine entity)
        {
            return new RebuiltEngineVM
            {
                Id = entity.Id,
                EngineNo = entity.EngineNo,
                Model = entity.Model,
                Customer = entity.Customer,
                CompletedDate = entity.CompletedDate
            };
        }

        /// <summary>
        /// Id is copied too, so SaveRebuiltEngine's Update inserts when it is 0 and updates
        /// otherwise.
        /// </summary>
        public static RebuiltEngine ToEntity(this RebuiltEngineVM model)
        {
            return new RebuiltEngine
            {
                Id = model.Id,
                EngineNo = model.EngineNo,
                Model = model.Model,
                Customer = model.Customer,
                CompletedDate = model.CompletedDate
            };
        }
    }
}
