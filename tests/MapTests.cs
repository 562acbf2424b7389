/*
 * Builds view-tree messages (create, addChild, input, update, command) for the map components,
 * runs them through the harness and reads back the events written for a tag. Inputs are addressed
 * to the map by tag and carry a map coordinate, so the views decide which marker, pin or shape
 * sits there. The asserts then check which events fire, in what order and with what payload, and
 * which inputs are refused with an error line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static EVDERIA.Tests.AppHarness;

namespace EVDERIA.Tests
{
    public class MapTests
    {
        private static object Create(int tag, string view, object props) => new { type = "create", view, tag, props };

        private static object Add(int parent, int child, int index) => new { type = "addChild", parent, child, index };

        /// <summary>
        /// The screen point is fixed at 5,7, so only the latitude and longitude vary between
        /// inputs.
        /// </summary>
        private static object Input(int tag, string input, double latitude, double longitude) => new { type = "input", input, tag, latitude, longitude, x = 5, y = 7 };

        /// <summary>
        /// Gives the corners of a one-by-one square starting at corner. For example, Square(1)
        /// gives (1,1), (1,2), (2,2) and (2,1), so a click at 1.5,1.5 falls inside it.
        /// </summary>
        private static object Square(double corner) => new[] { (corner, corner), (corner, corner + 1), (corner + 1, corner + 1), (corner + 1, corner) }.Select(c => new { latitude = c.Item1, longitude = c.Item2 });

        /// <summary>
        /// Returns the data payload of every line for that event and tag, in output order, so tests
        /// can check both counts and sequence.
        /// </summary>
        private static List<JToken> Events(List<JObject> output, string name, int tag) => output.Where(line => (string)line["event"] == name && (int)line["tag"] == tag).Select(line => line["data"]).ToList();

        [Fact]
        public void MapSendsTheClickedPinAndARoutingErrorWhenLocationIsDenied()
        {
            // Location access is denied only for this first run, so turning on showUserLocation
            // must produce a routing error instead of a position.
            Environment.SetEnvironmentVariable("EVDERIA_LOCATION_ACCESS", "Denied");
            var output = Run(Create(1, "Map", new { pins = new[] { new { id = "p1", title = "Home", location = new { latitude = 10.5, longitude = 20.5 } } } }),
                Input(1, "elementClick", 10.5, 20.5), new { type = "update", tag = 1, props = new { showUserLocation = true } });
            Environment.SetEnvironmentVariable("EVDERIA_LOCATION_ACCESS", null);
            // Only latitude and longitude are given here, and a click on that spot hits the
            // user-location marker, which reports a null id.
            Environment.SetEnvironmentVariable("EVDERIA_POSITION", "1.5,2.5");
            var untitled = Run(Create(1, "Map", new { showUserLocation = true }), Input(1, "elementClick", 1.5, 2.5),
                new { type = "update", tag = 1, props = new { pins = new object[] { new { id = "nowhere" }, new { id = "p2", location = new { latitude = 10.5, longitude = 20.5 } } } } },
                Input(1, "elementClick", 10.5, 20.5));
            Environment.SetEnvironmentVariable("EVDERIA_POSITION", null);

            Assert.Equal("p1", (string)Events(output, "onMarkerClick", 1).Single());
            Assert.Equal("Unable to get geoposition", (string)Events(output, "onRoutingError", 1).Single());
            // The pin without a location adds no event, so the clicks give exactly the user
            // location's null id and then p2.
            Assert.Equal(new string[] { null, "p2" }, Events(untitled, "onMarkerClick", 1).Select(id => (string)id));
        }

        [Fact]
        public void MapViewReportsRegionChangesThenTheFinalOneAndTaps()
        {
            var output = Run(Create(1, "CytatroMapView", new { region = new { latitude = 48.85, longitude = 2.29, latitudeDelta = 0.1, longitudeDelta = 0.1 } }),
                new { type = "update", tag = 1, props = new { region = new { latitude = 0, longitude = 2.29, latitudeDelta = 0.1, longitudeDelta = 0.1 } } },
                new { type = "command", tag = 1, command = "animateToRegion", args = new[] { new { latitude = 52.5, longitude = 13.4, latitudeDelta = 0.05, longitudeDelta = 0.05 } } },
                Input(1, "tap", 52.51, 13.41));

            // The first change reports the created region as continuous. The region update to
            // latitude 0 never shows up, and the last change is the animated target, marked not
            // continuous.
            var changes = Events(output, "onChange", 1);
            Assert.Equal((48.85, true), ((double)changes[0]["region"]["latitude"], (bool)changes[0]["continuous"]));
            Assert.DoesNotContain(changes, change => (double)change["region"]["latitude"] == 0);
            var last = changes.Last();
            // The delta is rounded to three places, so the reported span is compared with the
            // requested 0.05 only to that precision.
            Assert.Equal((52.5, 13.4, 0.05, false), ((double)last["region"]["latitude"], (double)last["region"]["longitude"], Math.Round((double)last["region"]["latitudeDelta"], 3), (bool)last["continuous"]));
            Assert.Equal(52.51, (double)Events(output, "onPress", 1).Single()["coordinate"]["latitude"]);
        }

        [Fact]
        public void AnInitialRegionGivenAfterTheMapLoadedIsApplied()
        {
            // The map starts with no props, and an initialRegion arriving in a later update must
            // still move it to 48.85.
            var output = Run(Create(1, "CytatroMapView", new { }),
                new { type = "update", tag = 1, props = new { initialRegion = new { latitude = 48.85, longitude = 2.35, latitudeDelta = 0.2, longitudeDelta = 0.2 } } });

            Assert.Equal(48.85, (double)Events(output, "onChange", 1).Last()["region"]["latitude"]);
        }

        [Fact]
        public void ATapRightAfterASecondMarkerClickIsStillIgnored()
        {
            // The 150 ms pause follows the second marker click, so the ignored tap shows that the
            // window in which map taps are ignored counts from the latest click.
            var output = Run(Create(1, "CytatroMapView", new { }), Create(2, "CytatroMapMarker", new { coordinate = new { latitude = 10.5, longitude = 20.5 } }), Add(1, 2, 0),
                Input(1, "elementClick", 10.5, 20.5), Input(1, "elementClick", 10.5, 20.5), TimeSpan.FromMilliseconds(150), Input(1, "tap", 1, 2));

            Assert.Equal(2, Events(output, "onPress", 2).Count);
            Assert.Empty(Events(output, "onPress", 1));
        }

        [Fact]
        public void MarkersArePressedDraggedAndCalloutPressedOnlyWhileShownAndACustomOneHidesItsIcon()
        {
            // The same press on callout tag 3 is sent three times: before the marker is clicked,
            // after the click, and after the hold drags the marker to 11.5,21.5. Only the middle
            // press is taken, so two error lines are expected and the callout press carries
            // latitude 10.5.
            var press = new { type = "input", input = "press", tag = 3 };
            var output = Run(Create(1, "CytatroMapView", new { }),
                Create(2, "CytatroMapMarker", new { coordinate = new { latitude = 10.5, longitude = 20.5 }, identifier = "m1", draggable = true, pinColor = "red" }),
                Create(3, "CytatroMapCallout", new { }), Add(2, 3, 0), Add(1, 2, 0),
                press, Input(1, "elementClick", 10.5, 20.5), press, Input(1, "hold", 11.5, 21.5), press,
                Create(4, "CytatroMapMarker", new { coordinate = new { latitude = 30.5, longitude = 40.5 }, identifier = "m2" }),
                Create(5, "RCTView", new { }), Create(6, "CytatroMapCallout", new { }), Add(4, 5, 0), Add(4, 6, 1), Add(1, 4, 1),
                Input(1, "elementClick", 30.5, 40.5), new { type = "input", input = "tap", tag = 5 });

            Assert.Equal("m1", (string)Events(output, "onPress", 2).Single()["id"]);
            var drag = Events(output, "onDragEnd", 2).Single();
            Assert.Equal(("m1", 11.5), ((string)drag["id"], (double)drag["coordinate"]["latitude"]));
            Assert.Equal(10.5, (double)Events(output, "onCalloutPress", 2).Single()["coordinate"]["latitude"]);
            Assert.Equal(2, output.Count(line => (string)line["error"] == "nothing at tag 3 takes the input press"));
            // Marker m2 has a custom child view at tag 5, so the map refuses an elementClick at
            // m2's coordinate and m2 is pressed only through the tap on that child.
            Assert.Equal("m2", (string)Events(output, "onPress", 4).Single()["id"]);
            Assert.Contains(output, line => (string)line["error"] == "nothing at tag 1 takes the input elementClick");
        }

        [Fact]
        public void TappablePolygonsOfAnyColourArePressedAndElementsFitDespiteMarkersAtOneSpot()
        {
            // Both markers share one coordinate, and the final region of the fit below centres on
            // that shared spot, 10.5,20.5.
            var marker = new { coordinate = new { latitude = 10.5, longitude = 20.5 } };
            var output = Run(Create(1, "CytatroMapView", new { }),
                Create(2, "CytatroMapPolygon", new { fillColor = "rgba(0, 128, 0, 0.5)", strokeColor = "#0F0", nativeID = "a", coordinates = Square(1) }),
                Create(3, "CytatroMapPolygon", new { fillColor = "#80FF0000", tappable = false, nativeID = "b", coordinates = Square(3) }),
                Create(4, "CytatroMapPolygon", new { fillColor = "no such colour", strokeColor = "teal", nativeID = "c", coordinates = Square(5) }),
                Create(5, "CytatroMapPolyline", new { strokeColor = "rgb(0, 0, 128)", coordinates = Square(7) }),
                Create(6, "CytatroMapMarker", marker), Create(7, "CytatroMapMarker", marker),
                Add(1, 2, 0), Add(1, 3, 1), Add(1, 4, 2), Add(1, 5, 3), Add(1, 6, 4), Add(1, 7, 5),
                Input(1, "elementClick", 1.5, 1.5), Input(1, "elementClick", 3.5, 3.5), Input(1, "elementClick", 5.5, 5.5),
                new { type = "command", tag = 1, command = "fitToElements", args = new[] { new { animated = false } } });

            // Polygon b is not tappable, so its click yields nothing, while c is still pressed
            // although its fill colour cannot be parsed. The ids come from the nativeID props.
            Assert.Equal(new[] { "2 a", "4 c" }, output.Where(line => (string)line["event"] == "onPress").Select(line => $"{line["tag"]} {line["data"]["id"]}"));
            var region = Events(output, "onChange", 1).Last()["region"];
            Assert.Equal((10.5, 20.5), ((double)region["latitude"], (double)region["longitude"]));
        }
    }
}
