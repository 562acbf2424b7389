/*
 * Checks how the notification module maps onto toast output lines. Posting, scheduling and
 * cancelling write shown, scheduled, removed and unscheduled entries, keyed by the notification id
 * as a string. A toast's activation arguments come back as a notification, either as an emitted
 * event or as the initial notification.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static EVDERIA.Tests.AppHarness;

public class NotificationTests
{
    [Fact]
    public void PostedAndScheduledNotificationsAreToastsWithTheirContentAndCancelledById()
    {
        // Unix milliseconds a minute from now, passed as the schedule date.
        var date = DateTimeOffset.Now.AddMinutes(1).ToUnixTimeMilliseconds();
        var output = Run(
            Call(1, "RNBridgeModule", "postLocalNotification", new { title = "Hi", body = "There", data = new { k = "v" }, extra = 1 }, 7),
            Call(2, "RNBridgeModule", "cancelLocalNotifications", 7),
            Call(3, "RNBridgeModule", "scheduleLocalNotification", new { title = "Boat", body = "leaves", id = 5, date }),
            Call(4, "RNBridgeModule", "cancelLocalNotifications", 5));

        var shown = output.Single(line => line["toast"]?["shown"] != null)["toast"]["shown"];
        Assert.True(JToken.DeepEquals(new JArray("Hi", "There"), shown["text"]));
        // The arguments string is "notification=" followed by JSON, so cutting the prefix leaves a
        // payload that can be parsed. Only known fields such as data survive, so extra is absent.
        var notification = JObject.Parse(((string)shown["arguments"]).Substring("notification=".Length));
        Assert.Equal("v", (string)notification["data"]["k"]);
        Assert.Null(notification["extra"]);
        Assert.Contains(output, line => JToken.DeepEquals(line, JObject.Parse("{\"toast\":{\"removed\":[\"7\"]}}")));
        var scheduled = output.Single(line => line["toast"]?["scheduled"] != null)["toast"]["scheduled"];
        Assert.Equal("5", (string)scheduled["tag"]);
        Assert.True(JToken.DeepEquals(new JArray("Boat", "leaves"), scheduled["text"]));
        Assert.Contains(output, line => JToken.DeepEquals(line, JObject.Parse("{\"toast\":{\"unscheduled\":\"5\"}}")));
    }

    [Fact]
    public void ToastActivationReachesNotificationReceivedOrIsTheInitialNotification()
    {
        const string arguments = "notification={\"title\":\"Hi\",\"id\":7}";
        // The parsed notification fills every known field, with null where the arguments gave
        // nothing and badge 0. Both the event and the initial notification must match this.
        var written = JObject.Parse("{\"title\":\"Hi\",\"body\":null,\"id\":7,\"identifier\":null,\"badge\":0,\"sound\":null,\"topic\":null,\"data\":null,\"custom\":null}");

        var running = Run(
            new { type = "input", input = "toast", arguments },
            Call(1, "RNBridgeModule", "getInitialNotification"));
        // Setting this variable makes the second run start as if launched from that toast, so
        // getInitialNotification resolves it and nothing is emitted.
        Environment.SetEnvironmentVariable("EVDERIA_LAUNCH_TOAST", arguments);
        var launched = Run(Call(1, "RNBridgeModule", "getInitialNotification"));
        Environment.SetEnvironmentVariable("EVDERIA_LAUNCH_TOAST", null);

        var emitted = running.Single(line => (string)line["emit"] == "notificationReceived");
        Assert.True(JToken.DeepEquals(written, emitted["data"]));
        Assert.Equal(JTokenType.Null, running.Reply(1)["resolve"][0].Type);
        Assert.True(JToken.DeepEquals(written, launched.Reply(1)["resolve"][0]));
        Assert.DoesNotContain(launched, line => line["emit"] != null);
    }
}
