// Stand-in for Windows.Devices.Geolocation: the device's location service. Whether the app may use
// it comes from EVDERIA_LOCATION_ACCESS (Allowed, Denied or Unspecified; Allowed when unset) and its
// fix from EVDERIA_POSITION ("lat,lng" or "lat,lng,altitude,accuracy"; unset means no fix).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Geolocation
{
    public enum GeolocationAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        Denied = 2,
    }

    public enum PositionAccuracy
    {
        Default = 0,
        High = 1,
    }

    public enum AltitudeReferenceSystem
    {
        Terrain = 1,
    }

    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    public sealed class Geopoint
    {
        public Geopoint(BasicGeoposition position) { Position = position; }
        /// <summary>
        /// The altitude reference system is dropped, while the real Geopoint keeps it in its
        /// AltitudeReferenceSystem property.
        /// </summary>
        public Geopoint(BasicGeoposition position, AltitudeReferenceSystem altitudeReferenceSystem) : this(position) { }
        public BasicGeoposition Position { get; }
    }

    public sealed class Geopath
    {
        public Geopath(IEnumerable<BasicGeoposition> positions) { Positions = positions.ToList(); }
        public IReadOnlyList<BasicGeoposition> Positions { get; }
    }

    public sealed class GeoboundingBox
    {
        public GeoboundingBox(BasicGeoposition northwestCorner, BasicGeoposition southeastCorner)
        {
            NorthwestCorner = northwestCorner;
            SoutheastCorner = southeastCorner;
        }

        public BasicGeoposition NorthwestCorner { get; }
        public BasicGeoposition SoutheastCorner { get; }
    }

    public sealed class Geocoordinate
    {
        public Geopoint Point { get; internal set; }
        public double Accuracy { get; internal set; }
        public double? Heading { get; internal set; }
        public double? Speed { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public sealed class Geoposition
    {
        public Geocoordinate Coordinate { get; internal set; }
    }

    public sealed class Geolocator
    {
        /// <summary>
        /// Neither desired accuracy is read here, so the fix is the same whatever they hold, while
        /// the real Geolocator uses them to choose how it locates the device.
        /// </summary>
        public PositionAccuracy DesiredAccuracy { get; set; }
        public uint? DesiredAccuracyInMeters { get; set; }

        public static IAsyncOperation<GeolocationAccessStatus> RequestAccessAsync()
        {
            return new TaskOperation<GeolocationAccessStatus>(Task.FromResult(Access()));
        }

        /// <summary>
        /// The fix is taken at once, so the operation has ended when it is returned.
        /// </summary>
        public IAsyncOperation<Geoposition> GetGeopositionAsync()
        {
            return AsyncInfo.Run(async _ =>
            {
                if (Access() == GeolocationAccessStatus.Denied)
                {
                    throw new UnauthorizedAccessException("Access to the location is denied.");
                }
                var parts = (Environment.GetEnvironmentVariable("EVDERIA_POSITION") ?? throw new TimeoutException("No position fix is available.")).Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                var position = new BasicGeoposition { Latitude = parts[0], Longitude = parts[1], Altitude = parts.ElementAtOrDefault(2) };
                return new Geoposition
                {
                    Coordinate = new Geocoordinate
                    {
                        Point = new Geopoint(position),
                        Accuracy = parts.ElementAtOrDefault(3),
                        Timestamp = DateTimeOffset.Now,
                    },
                };
            });
        }

        /// <summary>
        /// Any age and timeout are met by a fix taken at once.
        /// </summary>
        public IAsyncOperation<Geoposition> GetGeopositionAsync(TimeSpan maximumAge, TimeSpan timeout) => GetGeopositionAsync();

        private static GeolocationAccessStatus Access()
        {
            return Enum.Parse<GeolocationAccessStatus>(Environment.GetEnvironmentVariable("EVDERIA_LOCATION_ACCESS") ?? "Allowed");
        }
    }
}
