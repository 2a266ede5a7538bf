/*
 * Integration tests for work slips cover the tasks, categories and parts saved through the details
 * form. They also cover per-employee work hours, the important mark and deletion, and conversion
 * into a rebuilt engine with Excel export. Hours are posted as indexed form fields built by Hours
 * and sent by SaveHours. The hours tests use employee ids 1 and 2, where 2 is shown as "Marc" and
 * "jean" is linked to 1. Several tests sign in both admin and "jean" on the same fixture to
 * compare what each may change.
 */
using System.Net;
using System.Net.Http.Json;
using ClosedXML.Excel;

namespace TorriLix.Tests
{
    public class WorkSlipTests(App app) : IClassFixture<App>
    {
        /// <summary>
        /// Flattens each row into the workTimes[i] fields that the form binder expects. Every row
        /// gets the same date, the given employee and a ClientKey of "k" plus its index. For
        /// example, the row (0, "22:00", "02:00") becomes workTimes[0].Id=0, StartTime=22:00,
        /// EndTime=02:00 and ClientKey=k0.
        /// </summary>
        private static (string, object?)[] Hours(int employeId, params (int Id, string Start, string? End)[] rows) =>
            rows.SelectMany((x, i) => new (string, object?)[]
            {
                ($"workTimes[{i}].Id", x.Id), ($"workTimes[{i}].EmployeId", employeId), ($"workTimes[{i}].Date", "2026-03-10"),
                ($"workTimes[{i}].StartTime", x.Start), ($"workTimes[{i}].EndTime", x.End), ($"workTimes[{i}].ClientKey", "k" + i)
            }).ToArray();

        /// <summary>
        /// The employee id is sent twice, once at the top level and once in every row.
        /// </summary>
        private static Task<HttpResponseMessage> SaveHours(HttpClient client, int slipId, int employeId, params (int, string, string?)[] rows) =>
            client.PostAsync("/WorkSlips/SaveWorkTimes", App.Form([("workSlipId", slipId), ("employeId", employeId), .. Hours(employeId, rows)]));

        [Fact]
        public async Task NewSlipKeepsTasksCategoriesAndPartsThroughEdits()
        {
            var client = await app.SignIn();
            var form = WebUtility.HtmlDecode(await client.GetStringAsync("/WorkSlips/Details"));
            Assert.Contains("Surfaçage culasse", form);

            var id = await App.SaveSlip(client, ("Customer", "Garage Roy"),
                ("Tasks[0].Name", "Surfaçage culasse"), ("Tasks[0].Selected", true), ("Tasks[1].Name", "Nettoyage"), ("Tasks[1].Selected", true),
                ("SlipCategories[0].Name", "Culasse"), ("SlipCategories[0].Selected", true),
                ("CylinderHeadParts[0].Name", "Joint de culasse"), ("CylinderHeadParts[0].Quantity", 1),
                ("EngineParts[0].Name", "Piston"), ("EngineParts[0].Quantity", 4));
            var slip = WebUtility.HtmlDecode(await client.GetStringAsync($"/WorkSlips/Details/{id}"));
            // Three boxes are checked: the two tasks and the one category.
            Assert.Equal(3, CountOf(slip, "checked=\"checked\""));
            Assert.Contains("value=\"Joint de culasse\"", slip);
            Assert.Contains("value=\"Piston\"", slip);

            // Reads the id given to the saved head part. The pattern requires a number that does
            // not start with 0, so an unsaved part cannot match.
            var headPartId = System.Text.RegularExpressions.Regex.Match(slip, "CylinderHeadParts\\[0\\].Id\" value=\"([1-9]\\d*)").Groups[1].Value;
            // The second save sends only the head part, with its existing id. The engine part is
            // left out, which removes "Piston".
            await App.SaveSlip(client, ("Id", id), ("Customer", "Garage Roy"),
                ("CylinderHeadParts[0].Id", headPartId), ("CylinderHeadParts[0].Name", "Joint MLS"), ("CylinderHeadParts[0].Quantity", 2));
            slip = await client.GetStringAsync($"/WorkSlips/Details/{id}");
            // The part keeps its id across the rename, so it was updated rather than replaced.
            Assert.Contains($"name=\"CylinderHeadParts[0].Id\" value=\"{headPartId}\"", slip);
            Assert.Contains("value=\"Joint MLS\"", slip);
            Assert.DoesNotContain("Piston", slip);
        }

        [Fact]
        public async Task HoursAreTotalledPastMidnightAndMalformedTimesRefused()
        {
            var client = await app.SignIn();
            var id = await App.SaveSlip(client, ("Customer", "Heures"));

            // The first row runs from 22:00 to 02:00 across midnight, which is 4 hours. The second
            // row has no end time and adds nothing. Each result echoes its ClientKey, and the rows
            // get ids in order.
            var saved = await App.Json(SaveHours(client, id, 2, (0, "22:00", "02:00"), (0, "08:00", null)));
            Assert.Equal("k0", saved[0].GetProperty("clientKey").GetString());
            Assert.True(saved[1].GetProperty("workTimeId").GetInt32() > saved[0].GetProperty("workTimeId").GetInt32());
            Assert.Contains("Marc : 4.00 h", await client.GetStringAsync($"/WorkSlips/Details/{id}"));

            // "7:30" has a one-digit hour, so it fails the HH:mm format. The reply is 400 with the
            // message as plain text.
            var refused = await SaveHours(client, id, 2, (0, "7:30", null));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("Heure de début invalide (HH:mm).", await refused.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LinkedUserEditsOnlyTheirOwnEmployeesHoursOnTheirSlip()
        {
            var admin = await app.SignIn();
            var slip = await App.SaveSlip(admin, ("Customer", "Droits"));
            var other = await App.SaveSlip(admin, ("Customer", "Autre"));
            var marcRow = (await App.Json(SaveHours(admin, slip, 2, (0, "08:00", "09:00"))))[0].GetProperty("workTimeId").GetInt32();

            var jean = await app.SignIn("jean");
            var own = (await App.Json(SaveHours(jean, slip, 1, (0, "08:00", "10:00"))))[0].GetProperty("workTimeId").GetInt32();
            // Jean may save only for employee 1. Saving for employee 2, or editing Marc's row, is
            // refused with 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await SaveHours(jean, slip, 2, (0, "08:00", "09:00"))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SaveHours(jean, slip, 1, (marcRow, "08:00", "09:00"))).StatusCode);
            // A row id that does not exist gets the same 403 as someone else's row.
            Assert.Equal(HttpStatusCode.Forbidden, (await SaveHours(jean, slip, 1, (999, "08:00", "09:00"))).StatusCode);
            // Jean's own row sent under a different slip is answered with 400, not 403.
            Assert.Equal(HttpStatusCode.BadRequest, (await SaveHours(jean, other, 1, (own, "08:00", "09:00"))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await jean.DeleteAsync($"/WorkSlips/DeleteWorkTime?id={marcRow}")).StatusCode);

            Assert.True((await App.Json(jean.DeleteAsync($"/WorkSlips/DeleteWorkTime?id={own}"))).GetBoolean());
            // The row was deleted on the previous line, so this shows that even the admin gets 403
            // for a row id that no longer exists.
            Assert.Equal(HttpStatusCode.Forbidden, (await admin.DeleteAsync($"/WorkSlips/DeleteWorkTime?id={own}")).StatusCode);
        }

        [Fact]
        public async Task ImportantMarkTogglesAndDeletedSlipLeavesTheList()
        {
            var client = await app.SignIn();
            var id = await App.SaveSlip(client, ("Customer", "Client à supprimer"));

            Assert.True((await App.Json(client.PostAsync("/ToggleImportant", JsonContent.Create(id)))).GetBoolean());
            Assert.Contains("class=\"important\"", await client.GetStringAsync("/WorkSlips?status=InProgress"));
            // Toggling an unknown slip id answers false instead of an error status.
            Assert.False((await App.Json(client.PostAsync("/ToggleImportant", JsonContent.Create(999)))).GetBoolean());

            // The slip delete also takes a JSON id body on an HTTP DELETE.
            var delete = new HttpRequestMessage(HttpMethod.Delete, "/WorkSlips/Delete") { Content = JsonContent.Create(id) };
            Assert.True((await App.Json(client.SendAsync(delete))).GetBoolean());
            Assert.DoesNotContain($"/WorkSlips/Details/{id}\"", await client.GetStringAsync("/WorkSlips"));
        }

        [Fact]
        public async Task SlipConvertsIntoEngineAndExportsToExcel()
        {
            var client = await app.SignIn();
            var id = await App.SaveSlip(client, ("Customer", "Atelier Gagné"), ("EngineOrVehiculeInfos", "Ford 302"), ("CompletedDate", "2026-03-20"),
                ("EngineParts[0].Name", "Bielle"), ("EngineParts[0].Quantity", 8));

            // The conversion posts the slip form plus noEngine. The engine's model is taken from
            // EngineOrVehiculeInfos, and its number later appears in the engine list.
            var engine = await App.Json(client.PostAsync("/WorkSlips/ConvertIntoRebuiltEngine",
                App.Form(("Id", id), ("Customer", "Atelier Gagné"), ("EngineOrVehiculeInfos", "Ford 302"), ("CompletedDate", "2026-03-20"), ("noEngine", "M-302"))));
            Assert.Equal("Ford 302", engine.GetProperty("model").GetString());
            Assert.Contains("M-302", await client.GetStringAsync("/RebuiltEngines"));

            var file = await client.GetAsync($"/WorkSlips/ExportExcel?id={id}&customerName=Gagne");
            // The file name starts with "Bon_" and the customerName query value. The rest of the
            // name is not checked.
            Assert.StartsWith("Bon_Gagne_", file.Content.Headers.ContentDisposition!.FileName);
            using var workbook = new XLWorkbook(await file.Content.ReadAsStreamAsync());
            // Collects the text of every non-empty cell, so the test does not depend on where the
            // layout puts each value.
            var cells = workbook.Worksheet(1).CellsUsed().Select(x => x.GetString()).ToList();
            Assert.Contains("Atelier Gagné", cells);
            Assert.Contains("Bielle", cells);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/WorkSlips/ExportExcel?id=999")).StatusCode);
        }

        /// <summary>
        /// Splitting on the substring gives one more piece than there are matches. For example,
        /// "axbx" split on "x" gives 3 pieces, which means 2 matches.
        /// </summary>
        private static int CountOf(string text, string part) => text.Split(part).Length - 1;
    }
}
