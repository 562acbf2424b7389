/*
 * Plain per-view data for the Map component: MapState holds the parsed props, the cached user
 * location, the route and the focus-guard flags that MapManager reads and writes, while Pin holds
 * one parsed marker.
 */
using System.Collections.Generic;
using Geopoint = Windows.Devices.Geolocation.Geopoint;

namespace EVDERIA
{
    internal sealed class MapState
    {
        public Location RouteTo;	
        public Geopoint UserLocation;
        public Windows.Services.Maps.MapRoute Route;
        public bool ShowUserLocation;
        public List<Geopoint> FocusOn;
        public List<Pin> Pins;
        public bool Focusing;
        public bool RefocusWhenDoneFocusing;
    }

    public sealed class Pin
    {
        public Location Location;
        public string Title;
        public string Id;
    }
}
