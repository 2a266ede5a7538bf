/*
 * Checks the start of the app. Anonymous visitors are redirected to the login page, while the
 * error page still renders for them. A wrong password leaves the login page with an error, and the
 * seeded admin's home page redirects to the in-progress work slips.
 */
using System.Net;

namespace TorriLix.Tests
{
    public class StartTests(App app) : IClassFixture<App>
    {
        [Fact]
        public async Task AnonymousVisitIsSentToSignInWhileTheErrorPageRenders()
        {
            var client = app.Anonymous();

            var home = await client.GetAsync("/");
            Assert.StartsWith("/Identity/Account/Login", home.Headers.Location!.AbsolutePath);

            var error = await client.GetAsync("/Home/Error");
            Assert.Equal(HttpStatusCode.OK, error.StatusCode);
            // The label is HTML-decoded first, because the rendered page may encode the accented
            // character.
            Assert.Contains("Identifiant de la requête", WebUtility.HtmlDecode(await error.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task SeededAdminSignsInAndHomeOpensInProgressSlips()
        {
            // The user name "admin" goes into the Email field of the login form.
            var refused = await App.PostPage(app.Anonymous(), "/Identity/Account/Login", ("Input.Email", "admin"), ("Input.Password", "Wrong123!"));
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Contains("Invalid login attempt", await refused.Content.ReadAsStringAsync());

            var client = await app.SignIn();
            var home = await client.GetAsync("/");
            // The home page redirects to the work-slip list filtered to in-progress slips.
            Assert.Equal("/WorkSlips?status=InProgress", home.Headers.Location!.OriginalString);
            Assert.Contains("En cours", await client.GetStringAsync(home.Headers.Location.OriginalString));
        }
    }
}
