// Stand-in for Windows.Services.Maps: the map service's geocoder searches the places in places.json
// (beside the program), and its router goes straight from start to end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Devices.Geolocation;
using Windows.Foundation;

namespace Windows.Services.Maps
{
    public enum MapLocationFinderStatus
    {
        Success = 0,
        InvalidCredentials = 2,
    }

    public enum MapRouteFinderStatus
    {
        Success = 0,
    }

    public static class MapService
    {
        public static string ServiceToken { get; set; }
    }

    public sealed class MapAddress
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string District { get; set; }
        public string Neighborhood { get; set; }
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string PostCode { get; set; }
        public string Town { get; set; }
    }

    public sealed class MapLocation
    {
        public Geopoint Point { get; internal set; }
        public string DisplayName { get; internal set; }
        public MapAddress Address { get; internal set; }
    }

    public sealed class MapLocationFinderResult
    {
        public MapLocationFinderStatus Status { get; internal set; }
        public IReadOnlyList<MapLocation> Locations { get; internal set; } = new List<MapLocation>();
    }

    public static class MapLocationFinder
    {
        /// <summary>
        /// The places whose name or address holds every word of the query, in any case.
        /// </summary>
        public static IAsyncOperation<MapLocationFinderResult> FindLocationsAsync(string searchText, Geopoint referencePoint)
        {
            // The reference point is never read, and matches keep the order of places.json, unlike
            // the real geocoder, which uses the point to favour nearby results.
            var words = searchText.ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            return Find(places => places.Where(place => words.All((place["name"] + " " + string.Join(" ", place["address"].Values())).ToLowerInvariant().Contains)));
        }

        /// <summary>
        /// The place nearest the point.
        /// </summary>
        public static IAsyncOperation<MapLocationFinderResult> FindLocationsAtAsync(Geopoint queryPoint)
        {
            // This gives the nearest listed place however far away it is, rather than an address
            // found at the point as the real service gives.
            return Find(places => places.OrderBy(place => MapRouteFinder.Distance(Position(place), queryPoint.Position)).Take(1));
        }

        private static IAsyncOperation<MapLocationFinderResult> Find(Func<IEnumerable<JToken>, IEnumerable<JToken>> query)
        {
            return new TaskOperation<MapLocationFinderResult>(Task.Run(() =>
            {
                if (string.IsNullOrEmpty(MapService.ServiceToken))
                {
                    return new MapLocationFinderResult { Status = MapLocationFinderStatus.InvalidCredentials };
                }
                var places = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));
                return new MapLocationFinderResult
                {
                    Locations = query(places).Select(place => new MapLocation
                    {
                        DisplayName = (string)place["name"],
                        Point = new Geopoint(Position(place)),
                        Address = place["address"].ToObject<MapAddress>(),
                    }).ToList(),
                };
            }));
        }

        private static BasicGeoposition Position(JToken place)
        {
            return new BasicGeoposition { Latitude = (double)place["latitude"], Longitude = (double)place["longitude"] };
        }
    }

    public sealed class MapRoute
    {
        public double LengthInMeters { get; internal set; }
        public Geopath Path { get; internal set; }
    }

    public sealed class MapRouteFinderResult
    {
        public MapRouteFinderStatus Status { get; internal set; }
        public MapRoute Route { get; internal set; }
    }

    public static class MapRouteFinder
    {
        public static IAsyncOperation<MapRouteFinderResult> GetDrivingRouteAsync(Geopoint startPoint, Geopoint endPoint)
        {
            return new TaskOperation<MapRouteFinderResult>(Task.FromResult(new MapRouteFinderResult
            {
                Route = new MapRoute
                {
                    LengthInMeters = Distance(startPoint.Position, endPoint.Position),
                    Path = new Geopath(new[] { startPoint.Position, endPoint.Position }),
                },
            }));
        }

        /// <summary>
        /// The great-circle distance in metres (haversine, on a sphere of the Earth's mean radius).
        /// </summary>
        internal static double Distance(BasicGeoposition a, BasicGeoposition b)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Radians(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(Radians(a.Latitude)) * Math.Cos(Radians(b.Latitude)) * Math.Pow(Math.Sin(Radians(b.Longitude - a.Longitude) / 2), 2);
            return 2 * 6371008.8 * Math.Asin(Math.Sqrt(h));
        }
    }
}
