/*
 * Drives the location and geocoding modules through the harness's Run and Call, then checks the
 * resolve or reject payload of each reply by call id. The device fix and the permission state come
 * from process-wide environment variables, which each step sets and the test clears again so that
 * later runs start from the defaults.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static EVDERIA.Tests.AppHarness;

namespace EVDERIA.Tests
{
    public class LocationTests
    {
        [Fact]
        public void FusedLocationGivesTheDevicePositionUnlessAccessIsDenied()
        {
            // The four numbers become latitude, longitude, altitude and accuracy in that order,
            // matching the coords expected below.
            Environment.SetEnvironmentVariable("EVDERIA_POSITION", "52.5,13.4,34,5");
            // The reply's timestamp must fall between these two readings taken around the call,
            // both in Unix milliseconds.
            var before = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var allowed = Run(Call(1, "RNFusedLocation", "getCurrentPosition", new { enableHighAccuracy = true, timeout = 5000 }));
            var after = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Environment.SetEnvironmentVariable("EVDERIA_LOCATION_ACCESS", "Denied");
            var denied = Run(Call(1, "RNFusedLocation", "getCurrentPosition", new { }));
            Environment.SetEnvironmentVariable("EVDERIA_LOCATION_ACCESS", "Unspecified");
            var unspecified = Run(Call(1, "RNFusedLocation", "getCurrentPosition", new { }));
            // With access cleared and no position set, the last call has no fix and rejects with
            // code 2, like the unspecified case.
            Environment.SetEnvironmentVariable("EVDERIA_LOCATION_ACCESS", null);
            Environment.SetEnvironmentVariable("EVDERIA_POSITION", null);
            var noFix = Run(Call(1, "RNFusedLocation", "getCurrentPosition", new { }));

            var coords = JObject.FromObject(new { latitude = 52.5, longitude = 13.4, altitude = 34.0, accuracy = 5.0 });
            Assert.True(JToken.DeepEquals(coords, allowed.Reply(1)["resolve"][0]["coords"]));
            Assert.InRange((long)allowed.Reply(1)["resolve"][0]["timestamp"], before, after);
            var deniedError = denied.Reply(1)["reject"][0];
            Assert.Equal((1, 1), ((int)deniedError["PERMISSION_DENIED"], (int)deniedError["code"]));
            Assert.NotNull((string)deniedError["message"]);
            Assert.Equal(2, (int)unspecified.Reply(1)["reject"][0]["code"]);
            Assert.Equal(2, (int)noFix.Reply(1)["reject"][0]["code"]);
        }

        [Fact]
        public void GeocoderFindsAnAddressAndRejectsAPositionWithoutLatitude()
        {
            // The lower-case query must still resolve to exactly one place, and a position that
            // lacks lat must reject.
            var output = Run(Call(1, "RNGeocoder", "geocodeAddress", "eiffel tower, Paris"), Call(2, "RNGeocoder", "geocodePosition", new { lng = 2.29 }));

            var place = output.Reply(1)["resolve"][0].Single();
            Assert.Equal(("Eiffel Tower", "75007", "FR"), ((string)place["feature"], (string)place["postalCode"], (string)place["countryCode"]));
            Assert.NotNull(output.Reply(2)["reject"]);
        }
    }
}
