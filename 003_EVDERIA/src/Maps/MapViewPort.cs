/*
 * Describes what a map currently shows: its center, zoom, optional heading and pitch, the corner
 * coordinates of the visible area, and the Region derived from them. MapViewPortCoordinates builds
 * its four corners from the bounding box of a visible-region path. Two instances are equal only
 * when all four corners match exactly.
 */
using System;
using System.Linq;
using System.Timers;
using Microsoft.ReactNative.Managed;

namespace EVDERIA.Maps
{
    public sealed class MapViewPort
    {
        public Windows.Devices.Geolocation.Geopoint Center { get; set; }

        public double ZoomLevel { get; set; }

        public double? Heading { get; set; }

        public double? Pitch { get; set; }

        public MapViewPortCoordinates Coordinates { get; set; }

        public Region Region { get; set; }
    }

    public sealed class MapViewPortCoordinates : IEquatable<MapViewPortCoordinates>
    {
        /// <summary>
        /// The box takes the extreme latitudes and longitudes over all path points. For example,
        /// points at (10, 20), (12, 25) and (11, 18) give north 12, south 10, east 25 and west 18.
        /// Max and Min throw on a path with no positions.
        /// </summary>
        public static MapViewPortCoordinates FromVisibleRegion(Windows.Devices.Geolocation.Geopath visibleRegionBounds)
        {
            var northBound = visibleRegionBounds.Positions.Max(p => p.Latitude);

            var southBound = visibleRegionBounds.Positions.Min(p => p.Latitude);

            var eastBound = visibleRegionBounds.Positions.Max(p => p.Longitude);

            var westBound = visibleRegionBounds.Positions.Min(p => p.Longitude);

            var northWest = new Windows.Devices.Geolocation.BasicGeoposition() { Latitude = northBound, Longitude = westBound };
            var northEast = new Windows.Devices.Geolocation.BasicGeoposition() { Latitude = northBound, Longitude = eastBound };
            var southWest = new Windows.Devices.Geolocation.BasicGeoposition() { Latitude = southBound, Longitude = westBound };
            var southEast = new Windows.Devices.Geolocation.BasicGeoposition() { Latitude = southBound, Longitude = eastBound };

            return new MapViewPortCoordinates(northWest, northEast, southWest, southEast);
        }

        public MapViewPortCoordinates(
            Windows.Devices.Geolocation.BasicGeoposition northWest,
            Windows.Devices.Geolocation.BasicGeoposition northEast,
            Windows.Devices.Geolocation.BasicGeoposition southWest,
            Windows.Devices.Geolocation.BasicGeoposition southEast)
        {
            this.NorthWest = northWest;
            this.NorthEast = northEast;
            this.SouthWest = southWest;
            this.SouthEast = southEast;
        }

        public Windows.Devices.Geolocation.BasicGeoposition NorthWest { get; }
        public Windows.Devices.Geolocation.BasicGeoposition NorthEast { get; }
        public Windows.Devices.Geolocation.BasicGeoposition SouthWest { get; }
        public Windows.Devices.Geolocation.BasicGeoposition SouthEast { get; }

        /// <summary>
        /// Corners are compared as BasicGeoposition structs, with exact equality on every field,
        /// altitude included. This differs from Region.Equals, which rounds to four decimals. The
        /// nested checks return false at the first corner that differs.
        /// </summary>
        public bool Equals(MapViewPortCoordinates other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.NorthEast.Equals(other.NorthEast))
            {
                if (this.SouthWest.Equals(other.SouthWest))
                {
                    if (this.NorthWest.Equals(other.NorthWest))
                    {
                        if (this.SouthEast.Equals(other.SouthEast))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
