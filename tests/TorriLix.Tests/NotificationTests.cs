/*
 * Tests the notification bell that work slips raise when their Notes field is filled. One test
 * counts unread notifications with the Bell helper while it saves slips with and without notes. It
 * then reads the notification list, marks one as read and deletes the other. Each step depends on
 * the state left by the step before it.
 */
using System.Text.RegularExpressions;

namespace TorriLix.Tests
{
    public class NotificationTests(App app) : IClassFixture<App>
    {
        [Fact]
        public async Task SlipNotesRaiseNotificationsThatAreReadAndDeleted()
        {
            var client = await app.SignIn();
            // Pulls the unread count out of the first <span>number</span> in the bell fragment.
            async Task<int> Bell() => int.Parse(Regex.Match(await client.GetStringAsync("/Notification/Bell"), "<span>(\\d+)</span>").Groups[1].Value);
            Assert.Equal(0, await Bell());

            var first = await App.SaveSlip(client, ("Customer", "Premier"), ("Notes", "Rappeler lundi"));
            await App.SaveSlip(client, ("Customer", "Second"), ("Notes", "Pièces reçues"));
            Assert.Contains("<span>2</span>", await client.GetStringAsync("/WorkSlips"));
            // Saving the first slip again with the same note does not add a notification, and a
            // slip without notes adds none either, so the count stays at 2.
            await App.SaveSlip(client, ("Id", first), ("Customer", "Premier"), ("Notes", "Rappeler lundi"));
            await App.SaveSlip(client, ("Customer", "Sans notes"));
            Assert.Equal(2, await Bell());

            var list = await client.GetStringAsync("/Notification/GetNotifications");
            // Newest notifications come first, so "Second" appears before "Premier".
            Assert.True(list.IndexOf("Second") < list.IndexOf("Premier"));
            // The ids are collected from the delete buttons in list order. ids[0] is therefore the
            // "Second" notification and ids[1] is the "Premier" one.
            var ids = Regex.Matches(list, "notificationAction\\('Delete', (\\d+)\\)").Select(x => x.Groups[1].Value).ToList();

            Assert.True((await App.Json(client.PostAsync("/Notification/MarkAsRead", App.Form(("id", ids[0]))))).GetBoolean());
            Assert.Equal(1, await Bell());
            Assert.True((await App.Json(client.PostAsync("/Notification/Delete", App.Form(("id", ids[1]))))).GetBoolean());
            Assert.DoesNotContain("Premier", await client.GetStringAsync("/Notification/GetNotifications"));
            // Deleting an id that is already gone answers false.
            Assert.False((await App.Json(client.PostAsync("/Notification/Delete", App.Form(("id", ids[1]))))).GetBoolean());
        }
    }
}
