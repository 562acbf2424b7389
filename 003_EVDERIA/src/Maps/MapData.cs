/*
 * Plain data carriers for map coordinates, screen positions, visible regions and the event
 * payloads built from them. A Region can be read off a MapControl and its viewport corners, built
 * from four numbers, or copied from another Region. Two Regions compare equal when all four values
 * match after rounding to four decimal places.
 */
using Microsoft.ReactNative.Managed;
using Uri = System.Uri;
using Image = Windows.UI.Xaml.Controls.Image;
using System;

namespace EVDERIA.Maps
{
    public sealed class LatLng
    {
        public double latitude;

        public double longitude;
    }

    public sealed class Position
    {
        public double x;
        public double y;
    }

    public sealed class Region: IEquatable<Region>
    {
        public double latitude;

        public double longitude;

        public double latitudeDelta;

        public double longitudeDelta;

        public Region(Windows.UI.Xaml.Controls.Maps.MapControl map, MapViewPortCoordinates view)
        {
            latitude = map.Center.Position.Latitude;
            longitude = map.Center.Position.Longitude;
            latitudeDelta = view.NorthEast.Latitude - view.SouthWest.Latitude;
            // The longitude span comes from the latitude span scaled by the control's
            // width-to-height ratio, not from the viewport's east and west edges; for example, a
            // 10-degree latitude span on an 800x400 control gives 20 degrees.
            longitudeDelta = latitudeDelta * (map.ActualWidth / map.ActualHeight);
        }

        public Region(double latitude, double longitude, double latDelta, double lngDelta)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.latitudeDelta = latDelta;
            this.longitudeDelta = lngDelta;
        }

        public Region(Region region)
        {
            this.latitude = region.latitude;
            this.longitude = region.longitude;
            this.latitudeDelta = region.latitudeDelta;
            this.longitudeDelta = region.longitudeDelta;
        }

        /// <summary>
        /// Rounding to four decimals makes 51.50001 and 51.50004 both 51.5, so they count as equal;
        /// a null other is never equal.
        /// </summary>
        public bool Equals(Region other)
        {
            return other != null && Math.Round(other.latitude, 4) == Math.Round(this.latitude, 4) 
                && Math.Round(other.longitude, 4) == Math.Round(this.longitude, 4)
                && Math.Round(other.latitudeDelta, 4) == Math.Round(this.latitudeDelta, 4)
                && Math.Round(other.longitudeDelta, 4) == Math.Round(this.longitudeDelta, 4);
        }
    }

    public sealed class MapPressEvent
    {
        public LatLng coordinate;
        public Position position;
    }

    public sealed class MarkerDragStartEndEvent
    {
        public string id;

        public LatLng coordinate;

        public Position position;
    }

    public sealed class ChangeEvent
    {
        public Region region;

        public bool continuous;

        public bool? isGesture;
    }
}
