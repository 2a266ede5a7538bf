/*
 * Configures and starts the web app. It registers SQLite through Entity Framework, Identity with
 * roles and French error texts, and a fallback policy that requires sign-in. It also adds
 * in-memory sessions, MVC with Razor Pages, and scoped repository classes. Before serving
 * requests, it seeds the database, then builds the middleware pipeline in a fixed order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using TorriLix.Data;
using TorriLix.Repository.Controllers;
using TorriLix.UI.Areas.Identity.Utility;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddDefaultIdentity<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddErrorDescriber<FrenchIdentityErrorDescriber>();
// Any endpoint without its own authorization attribute requires an authenticated user.
builder.Services.AddAuthorization(options =>
    options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());
// Session data lives in process memory, so it is lost on restart together with the session flags
// SessionAuthenticationAttribute checks.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddControllersWithViews();
// Adds UserNameSignInFilter to the Identity login page only.
builder.Services.AddRazorPages(options => options.Conventions.AddAreaPageApplicationModelConvention(
    "Identity", "/Account/Login", model => model.Filters.Add(new UserNameSignInFilter())));

// Scoped, so the repositories of one request share that request's ApplicationDbContext.
builder.Services.AddScoped<INotesLA, NotesLA>();
builder.Services.AddScoped<INotificationLA, NotificationLA>();
builder.Services.AddScoped<IWorkSlipLA, WorkSlipLA>();
builder.Services.AddScoped<IRebuiltEngineLA, RebuiltEngineLA>();
builder.Services.AddScoped<IExportLA, ExportLA>();

var app = builder.Build();

// A scope is needed because the context and the Identity managers are scoped services.
using (var scope = app.Services.CreateScope())
{
    await SeedAsync(scope.ServiceProvider, app.Configuration);
}

app.UseExceptionHandler("/Home/Error");
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
// Placed before the endpoint mappings so the action filters can read the session.
app.UseSession();

app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home}/{action=Index}/{id?}");
app.MapRazorPages();

app.Run();

// Creates the schema, the Admin role, the configured admin user and the configured employees.
static async Task SeedAsync(IServiceProvider services, IConfiguration configuration)
{
    var db = services.GetRequiredService<ApplicationDbContext>();
    // EnsureCreated builds the schema only when the database is missing; it does not apply later
    // model changes to an existing database.
    db.Database.EnsureCreated();

    var roleManager = services.GetRequiredService<RoleManager<IdentityRole>>();
    if (!await roleManager.RoleExistsAsync("Admin"))
    {
        await roleManager.CreateAsync(new IdentityRole("Admin"));
    }

    var userManager = services.GetRequiredService<UserManager<ApplicationUser>>();
    var adminUserName = configuration["Seed:AdminUserName"];
    var adminPassword = configuration["Seed:AdminPassword"];
    // The admin is created only when both settings are present and no user has that name, so later
    // starts skip it.
    if (!string.IsNullOrEmpty(adminUserName) && !string.IsNullOrEmpty(adminPassword)
        && await userManager.FindByNameAsync(adminUserName) is null)
    {
        var admin = new ApplicationUser { UserName = adminUserName };
        var result = await userManager.CreateAsync(admin, adminPassword);
        if (!result.Succeeded)
        {
            // A rejected name or password stops startup, with Identity's messages joined by
            // spaces.
            throw new InvalidOperationException(string.Join(" ", result.Errors.Select(x => x.Description)));
        }

        await userManager.AddToRoleAsync(admin, "Admin");
    }

    foreach (var section in configuration.GetSection("Seed:Employes").GetChildren())
    {
        var name = section["Name"];
        // Employees are matched by name, so a renamed configuration entry adds a second employee.
        if (string.IsNullOrEmpty(name) || db.Employes.Any(x => x.Name == name))
        {
            continue;
        }

        // UserName is optional; an unknown user name also leaves ApplicationUserId null.
        var user = section["UserName"] is { } userName ? await userManager.FindByNameAsync(userName) : null;
        db.Employes.Add(new Employe { Name = name, Active = true, ApplicationUserId = user is null ? null : Guid.Parse(user.Id) });
    }

    db.SaveChanges();
}
