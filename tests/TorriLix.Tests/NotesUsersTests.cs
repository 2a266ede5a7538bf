/*
 * Integration tests drive the notes and users admin pages through an HTTP client signed in by the
 * shared App fixture. Both sections require a second password check before use, which Recheck
 * performs. After that, each test steps through a full lifecycle over the same client, so later
 * steps rely on earlier ones. The notes test creates, edits, reorders and deletes notes, and the
 * users test creates, changes and deletes users. A third test signs in as the non-admin "jean" and
 * expects every admin page to redirect to the access-denied page.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace TorriLix.Tests
{
    public class NotesUsersTests(App app) : IClassFixture<App>
    {
        /// <summary>
        /// Performs the extra password check that the Notes and Users sections require, even from a
        /// signed-in client. A page request first redirects to the authenticate page, with the full
        /// return URL percent-encoded and the section name in authSrc. A wrong password re-renders
        /// the form with an error, and the right one redirects to the posted ReturnUrl. That
        /// ReturnUrl is "/section" rather than the original "?page=1" URL, so the last assertion
        /// expects the bare section path.
        /// </summary>
        private static async Task Recheck(HttpClient client, string section)
        {
            var asked = await client.GetAsync($"/{section}?page=1");
            // The returned Location is reused below as the post target, so this exact query string
            // is also what the password form is sent to.
            Assert.Equal($"/Authentication/Authenticate?returnUrl=%2F{section}%3Fpage%3D1&authSrc={section}", asked.Headers.Location!.OriginalString);
            var wrong = await App.PostPage(client, asked.Headers.Location.OriginalString, ("Password", "Wrong123!"), ("ReturnUrl", $"/{section}"), ("AuthSrc", section));
            Assert.Contains("Mot de passe invalide.", WebUtility.HtmlDecode(await wrong.Content.ReadAsStringAsync()));
            var right = await App.PostPage(client, asked.Headers.Location.OriginalString, ("Password", App.Password), ("ReturnUrl", $"/{section}"), ("AuthSrc", section));
            Assert.Equal($"/{section}", right.Headers.Location!.OriginalString);
        }

        [Fact]
        public async Task NotesAreCreatedEditedReorderedAndDeletedAfterThePasswordRecheck()
        {
            var client = await app.SignIn();
            await Recheck(client, "Notes");
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Notes")).StatusCode);

            var blank = await client.GetStringAsync("/Notes/Edit");
            Assert.Contains("name=\"CreatedBy\" value=\"admin\"", blank);
            // Posts a note form that always has the same creation date, creator and Active flag,
            // with the caller's fields spread after them. It fails the test unless the JSON reply
            // has success true.
            async Task Save(params (string, object?)[] note) =>
                Assert.True((await App.Json(client.PostAsync("/Notes/Save", App.Form([("CreationDate", "2026-01-02T03:04:05"), ("CreatedBy", "admin"), ("Active", true), .. note])))).GetProperty("success").GetBoolean());
            await Save(("Name", "Vidange"), ("DisplayIndex", 0));
            await Save(("Name", "Commande"), ("DisplayIndex", 1));
            // Finds the data-id of the table row whose first cell is exactly the given name. If
            // nothing matches, the group is empty and int.Parse throws, which fails the test.
            int IdOf(string html, string name) => int.Parse(Regex.Match(html, $"data-id=\"(\\d+)\">\\s*<td>{name}<").Groups[1].Value);
            var list = await client.GetStringAsync("/Notes");
            int first = IdOf(list, "Vidange"), second = IdOf(list, "Commande");

            // Sending an existing Id updates that note in place and does not add a new one, which
            // the edit page confirms on the next line.
            await Save(("Id", first), ("Name", "Vidange huile"), ("DisplayIndex", 0));
            Assert.Contains("value=\"Vidange huile\"", await client.GetStringAsync($"/Notes/Edit/{first}"));
            // Swaps the two display indexes in a single JSON post, so "Commande" moves to 0 and
            // "Vidange huile" moves to 1.
            var reordered = await App.Json(client.PostAsync("/Notes/UpdateIndexes", JsonContent.Create(new[] { new { id = second, displayIndex = 0 }, new { id = first, displayIndex = 1 } })));
            Assert.True(reordered.GetProperty("success").GetBoolean());
            list = await client.GetStringAsync("/Notes");
            // The list is rendered in DisplayIndex order, so after the swap "Commande" must appear
            // earlier in the HTML.
            Assert.True(list.IndexOf("Commande") < list.IndexOf("Vidange huile"));

            // A form that another site posts carries no antiforgery token and deletes nothing.
            var token = client.DefaultRequestHeaders.GetValues(App.TokenHeader).Single();
            // The removed header is put back right after, because every later post on this client
            // needs it.
            client.DefaultRequestHeaders.Remove(App.TokenHeader);
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Notes/Delete", App.Form(("id", second)))).StatusCode);
            client.DefaultRequestHeaders.Add(App.TokenHeader, token);
            Assert.True((await App.Json(client.PostAsync("/Notes/Delete", App.Form(("id", second))))).GetProperty("success").GetBoolean());
            // A second delete of the same id answers success false instead of an error status.
            Assert.False((await App.Json(client.PostAsync("/Notes/Delete", App.Form(("id", second))))).GetProperty("success").GetBoolean());
            Assert.DoesNotContain("Commande", await client.GetStringAsync("/Notes"));
        }

        [Fact]
        public async Task UsersAreCreatedSignInChangePasswordAndAreDeleted()
        {
            var client = await app.SignIn();
            await Recheck(client, "Users");

            // "Ab1!" has 4 characters, which is below the 6-character minimum shown in the
            // message.
            var tooShort = await App.PostPage(client, "/Users/Create", ("UserName", "luc"), ("Password", "Ab1!"));
            Assert.Contains("Le mot de passe doit contenir au moins 6 caractères.", WebUtility.HtmlDecode(await tooShort.Content.ReadAsStringAsync()));
            // The "jean" account already exists, since other tests sign in as it, so creating it
            // again gives the duplicate-name error.
            var duplicate = await App.PostPage(client, "/Users/Create", ("UserName", "jean"), ("Password", App.Password));
            Assert.Contains("Le nom d'utilisateur 'jean' existe déjà.", WebUtility.HtmlDecode(await duplicate.Content.ReadAsStringAsync()));
            Assert.Equal("/Users", (await App.PostPage(client, "/Users/Create", ("UserName", "luc"), ("Password", App.Password))).Headers.Location!.OriginalString);

            var users = await client.GetStringAsync("/Users");
            // Reads the id from the ChangePassword link in the row after the name cell. The id is
            // kept as a string because the pattern accepts any characters up to the closing quote.
            // It searches the list fetched once above, so later lookups still see rows that were
            // deleted afterward.
            string IdOf(string name) => Regex.Match(users, $"<td>{name}</td>\\s*<td><a href=\"/Users/ChangePassword/([^\"]+)").Groups[1].Value;
            var luc = IdOf("luc");
            var changed = await App.PostPage(client, $"/Users/ChangePassword/{luc}", ("Id", luc), ("Password", "Nouveau9?"));
            Assert.Equal("/Users", changed.Headers.Location!.OriginalString);
            // Signing in with the new password is the proof that the change worked. The new client
            // is not used.
            await app.SignIn("luc", "Nouveau9?");

            Assert.Equal("/Users", (await client.PostAsync($"/Users/Delete/{luc}", null)).Headers.Location!.OriginalString);
            Assert.DoesNotContain("<td>luc</td>", await client.GetStringAsync("/Users"));
            // The user is already gone, so a repeat delete gives 404 rather than a redirect.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"/Users/Delete/{luc}", null)).StatusCode);

            // Deleting one's own account is refused, and the reason is shown on the next load of
            // the user list.
            await client.PostAsync($"/Users/Delete/{IdOf("admin")}", null);
            Assert.Contains("Vous ne pouvez pas supprimer votre propre utilisateur.", WebUtility.HtmlDecode(await client.GetStringAsync("/Users")));
        }

        [Fact]
        public async Task NonAdminIsRefusedOnNotesAndUsers()
        {
            var jean = await app.SignIn("jean");
            // None of these calls runs the password recheck, so the refusal comes from the role
            // check before any recheck redirect.
            foreach (var page in new[] { "/Notes", "/Users", "/Notes/Edit" })
            {
                Assert.StartsWith("/Identity/Account/AccessDenied", (await jean.GetAsync(page)).Headers.Location!.AbsolutePath);
            }
        }
    }
}
