/*
 * One Entity Framework context holds both the Identity tables for ApplicationUser and the app's
 * own tables. Every repository class receives it through its constructor.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace TorriLix.Data
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each set is an expression body over Set&lt;T&gt;(), so it is never null and needs no
        /// setter.
        /// </summary>
        public DbSet<WorkSlip> WorkSlips => Set<WorkSlip>();
        public DbSet<WorkTask> WorkTasks => Set<WorkTask>();
        public DbSet<SlipCategory> SlipCategories => Set<SlipCategory>();
        public DbSet<HeadSlipPart> HeadSlipParts => Set<HeadSlipPart>();
        public DbSet<EngineSlipPart> EngineSlipParts => Set<EngineSlipPart>();
        public DbSet<WorkTime> WorkTimes => Set<WorkTime>();
        public DbSet<Employe> Employes => Set<Employe>();
        public DbSet<Note> Notes => Set<Note>();
        public DbSet<Notification> Notifications => Set<Notification>();
        public DbSet<RebuiltEngine> RebuiltEngines => Set<RebuiltEngine>();
    }
}
