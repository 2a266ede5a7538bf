/*
 * Tests the rebuilt-engine pages and the global search over work slips and engines. Engines are
 * saved as JSON through SaveEngine, which returns the new or updated engine id. The first test
 * edits an engine, exports it to Excel, checks the workbook contents with ClosedXML, and then
 * deletes an engine. The second test saves slips and an engine with fixed May 2025 dates. It then
 * checks which detail links the search results contain as the text, date range, status and engine
 * options change.
 */
using System.Net;
using System.Net.Http.Json;
using ClosedXML.Excel;

namespace TorriLix.Tests
{
    public class RebuiltEngineSearchTests(App app) : IClassFixture<App>
    {
        /// <summary>
        /// The server answers with success and engineId. An Id of 0 creates a new engine, and any
        /// other Id updates that engine.
        /// </summary>
        private static async Task<int> SaveEngine(HttpClient client, object engine)
        {
            var result = await App.Json(client.PostAsync("/RebuiltEngines/Save", JsonContent.Create(engine)));
            Assert.True(result.GetProperty("success").GetBoolean());
            return result.GetProperty("engineId").GetInt32();
        }

        [Fact]
        public async Task EnginesAreCreatedEditedExportedAndDeleted()
        {
            var client = await app.SignIn();
            var first = await SaveEngine(client, new { Id = 0, EngineNo = "A12", Model = "Chevy 350", CompletedDate = "2026-02-01" });
            var second = await SaveEngine(client, new { Id = 0, EngineNo = "B7", Model = "Ford 302", CompletedDate = "2026-02-02" });
            // Saving with the existing Id returns that same id, so the model changes in place.
            Assert.Equal(first, await SaveEngine(client, new { Id = first, EngineNo = "A12", Model = "Chevy 383", CompletedDate = "2026-02-01" }));
            Assert.Contains("value=\"Chevy 383\"", await client.GetStringAsync($"/RebuiltEngines/Details/{first}"));

            var file = await client.GetAsync($"/RebuiltEngines/ExportExcel?id={first}&engineNo=A12");
            // The download name is built from the engineNo query value.
            Assert.Equal("Moteur_Rebati_A12.xlsx", file.Content.Headers.ContentDisposition!.FileName);
            using (var workbook = new XLWorkbook(await file.Content.ReadAsStreamAsync()))
            {
                // Cell B2 of the first sheet holds the model after the edit.
                Assert.Equal("Chevy 383", workbook.Worksheet(1).Cell(2, 2).GetString());
            }
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/RebuiltEngines/ExportExcel?id=999")).StatusCode);

            // The delete endpoint takes the id as a JSON body on an HTTP DELETE, so a plain
            // DeleteAsync cannot be used.
            Task<HttpResponseMessage> Delete(int id) =>
                client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/RebuiltEngines/Delete") { Content = JsonContent.Create(id) });
            Assert.True((await App.Json(Delete(second))).GetBoolean());
            Assert.False((await App.Json(Delete(second))).GetBoolean());
            var list = await client.GetStringAsync("/RebuiltEngines");
            Assert.Contains($"/RebuiltEngines/Details/{first}\"", list);
            Assert.DoesNotContain($"/RebuiltEngines/Details/{second}\"", list);
        }

        [Fact]
        public async Task SearchFiltersByTextStatusDatesAndEngines()
        {
            var client = await app.SignIn();
            var phone = await App.SaveSlip(client, ("Customer", "Garage Côté"), ("CustomerPhone", "418-555-0101"), ("WorkSlipDate", "2025-05-05"));
            var completed = await App.SaveSlip(client, ("Customer", "Fini"), ("Status", "Completed"), ("WorkSlipDate", "2025-05-06"));
            var lastDay = await App.SaveSlip(client, ("Customer", "Dernier jour"), ("WorkSlipDate", "2025-05-31T15:00:00"));
            var engine = await SaveEngine(client, new { Id = 0, EngineNo = "S1", Model = "Cummins 5.9", CompletedDate = "2025-05-07" });

            // Every search uses 2025-05-01 as the start date and includes in-progress slips. Only
            // the end date, the search text and the engine option change between calls.
            async Task<string> Search(string text, string end = "2025-05-31", bool engines = true) => await (await client.PostAsync("/GlobalSearch/Search",
                App.Form(("SearchText", text), ("StartDate", "2025-05-01"), ("EndDate", end), ("IncludeInProgress", true), ("IncludeRebuiltEngines", engines)))).Content.ReadAsStringAsync();
            // The trailing quote makes the match exact, so a link to id 1 does not also match id
            // 12.
            string Slip(int id) => $"/WorkSlips/Details/{id}\"";
            string Engine(int id) => $"/RebuiltEngines/Details/{id}\"";

            var byPhone = await Search("555-0101");
            Assert.Contains(Slip(phone), byPhone);
            // The phone text matches no engine field, so the engine is not listed even though
            // engines are included.
            Assert.DoesNotContain(Engine(engine), byPhone);
            // A lowercase query finds an engine whose model is capitalised, so engine matching
            // ignores case.
            Assert.Contains(Engine(engine), await Search("cummins"));

            // A blank query matches every record in the date range. The completed slip is still
            // left out because only in-progress slips are requested.
            var all = await Search(" ");
            Assert.Contains(Slip(phone), all);
            // The slip dated 15:00 on the end date is included, so the end date covers the whole
            // day.
            Assert.Contains(Slip(lastDay), all);
            Assert.Contains(Engine(engine), all);
            Assert.DoesNotContain(Slip(completed), all);

            // Moving the end date back one day to 2025-05-30 drops that slip.
            Assert.DoesNotContain(Slip(lastDay), await Search("", "2025-05-30"));
            Assert.DoesNotContain(Engine(engine), await Search("", engines: false));
        }
    }
}
