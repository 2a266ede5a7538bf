using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using TorriLix.Data;

namespace TorriLix.Tests
{
    /// <summary>
    /// The program on a SQLite file of its own, seeded with the admin "admin", the user "jean" and
    /// the employees Jean (id 1, linked to jean) and Marc (id 2).
    /// </summary>
    public sealed class App : IDisposable
    {
        public const string Password = "Admin123!";
        private readonly string _db = Path.Combine(Path.GetTempPath(), $"torrilix-{Guid.NewGuid():N}.db");
        private readonly Factory _factory;

        public App()
        {
            // The employees are seeded at the second start, once the user jean exists to be linked.
            using (var first = new Factory(_db, false))
            using (var scope = first.Services.CreateScope())
            {
                var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                users.CreateAsync(new ApplicationUser { UserName = "jean" }, Password).GetAwaiter().GetResult();
            }
            _factory = new Factory(_db, true);
        }

        public HttpClient Anonymous() => _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        public async Task<HttpClient> SignIn(string user = "admin", string password = Password)
        {
            var client = Anonymous();
            var response = await PostPage(client, "/Identity/Account/Login", ("Input.Email", user), ("Input.Password", password));
            Assert.Equal("/", response.Headers.Location?.OriginalString);
            // As site.js does, later requests carry the page's antiforgery token in a header.
            client.DefaultRequestHeaders.Add(TokenHeader, Token(await client.GetStringAsync("/WorkSlips")));
            return client;
        }

        public const string TokenHeader = "RequestVerificationToken";

        private static string Token(string html) =>
            Regex.Match(html, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;

        /// <summary>Posts to a page with the antiforgery token that the page gives.</summary>
        public static async Task<HttpResponseMessage> PostPage(HttpClient client, string page, params (string, object?)[] fields) =>
            await client.PostAsync(page, Form([.. fields, ("__RequestVerificationToken", Token(await client.GetStringAsync(page)))]));

        public static FormUrlEncodedContent Form(params (string Key, object? Value)[] fields) =>
            new(fields.Select(x => new KeyValuePair<string, string>(x.Key, Convert.ToString(x.Value) ?? "")));

        public static async Task<JsonElement> Json(Task<HttpResponseMessage> request)
        {
            var response = await request;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        /// <summary>Saves a slip as the details form does, the given fields over the defaults, and answers its id.</summary>
        public static async Task<int> SaveSlip(HttpClient client, params (string, object?)[] fields)
        {
            (string, object?)[] defaults = [("Active", true), ("WorkSlipDate", "2026-03-10"), ("Status", "InProgress"), ("CreatedOn", "2026-03-10T08:00:00")];
            var form = defaults.Where(x => fields.All(f => f.Item1 != x.Item1)).Concat(fields).ToArray();
            var result = await Json(client.PostAsync("/WorkSlips/Save", Form(form)));
            Assert.True(result.GetProperty("success").GetBoolean(), result.ToString());
            return result.GetProperty("slipId").GetInt32();
        }

        public void Dispose()
        {
            _factory.Dispose();
            SqliteConnection.ClearAllPools();
            File.Delete(_db);
        }

        private sealed class Factory(string db, bool employes) : WebApplicationFactory<Program>
        {
            protected override void ConfigureWebHost(IWebHostBuilder builder)
            {
                builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + db);
                builder.UseSetting("Seed:AdminUserName", "admin");
                builder.UseSetting("Seed:AdminPassword", Password);
                if (employes)
                {
                    builder.UseSetting("Seed:Employes:0:Name", "Jean");
                    builder.UseSetting("Seed:Employes:0:UserName", "jean");
                    builder.UseSetting("Seed:Employes:1:Name", "Marc");
                }
            }
        }
    }
}
