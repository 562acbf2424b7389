/*
 * Exposes a Windows map control to React Native as the "Map" component. The focusOn, pins, routeTo
 * and showUserLocation props are parsed into the MapState carried by each MyMapControl. The update
 * methods then redraw that control's icons, route and camera from the state. The user location is
 * fetched through Geolocator, cached in the state, and used both as a marker and as the start of
 * the driving route. Failures are reported to JavaScript through RoutingError, and icon taps
 * through MarkerClick. Camera moves go through a reentrancy guard because the async setters can
 * overlap.
 */
using Microsoft.ReactNative.Managed;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls.Maps;
using MapScene = Windows.UI.Xaml.Controls.Maps.MapScene;
using MapRoute = Windows.Services.Maps.MapRoute;
using MapRouteFinder = Windows.Services.Maps.MapRouteFinder;
using MapRouteFinderResult = Windows.Services.Maps.MapRouteFinderResult;
using MapRouteFinderStatus = Windows.Services.Maps.MapRouteFinderStatus;
using Geopoint = Windows.Devices.Geolocation.Geopoint;
using Geolocator = Windows.Devices.Geolocation.Geolocator;
using GeolocationAccessStatus = Windows.Devices.Geolocation.GeolocationAccessStatus;
using Colors = Windows.UI.Colors;
using ColorHelper = CommunityToolkit.WinUI.Helpers.ColorHelper;
using Windows.Storage.Streams;
using System.Linq;
using Windows.Foundation;

namespace EVDERIA
{
    /// <summary>
    /// The manager keeps no per-view data of its own; the setters read and write only the MapState
    /// of the control they are given, so several Map views can exist side by side.
    /// </summary>
    internal sealed class MapManager : AttributedViewManager<MyMapControl>
    {
        /**
         * Defines the name of the NativeComponent which
         * JavaScript requires to create the component.
         */
        public override string Name => "Map";

        public override FrameworkElement CreateView()
        {
            var map = new MyMapControl();
            // Subscribing here, when the view is created, routes every icon tap on this view to
            // Map_MapElementClick.
            map.MapElementClick += Map_MapElementClick;
            return map;
        }

        private void Map_MapElementClick (MyMapControl map, MapElementClickEventArgs args)
        {
            // Only the first clicked element is used; the cast to MapIcon fits because
            // UpdateMapMarkers adds nothing but MapIcons.
            var element = args.MapElements.First() as MapIcon;
            var state = GetMapState(map);
            // Pins are matched back by title and exact coordinates, because MapIcon keeps no id; a
            // pin without a title is drawn with an empty one, and one without a location is not
            // drawn. The user-location icon has no matching pin and sends a null id. Two pins with
            // the same title and position both resolve to the first one.
            Pin pin = state.Pins?.FirstOrDefault(x => (x.Title ?? "") == element.Title && x.Location != null && x.Location.Latitude == element.Location.Position.Latitude && x.Location.Longitude == element.Location.Position.Longitude);
            // JavaScript receives the matched pin's id, or null when nothing matched.
            MarkerClick?.Invoke(map, pin?.Id);
        }

        /**
         * Defines an event which uses Primitive Constant Event Handlers
         */
        [ViewManagerExportedDirectEventTypeConstant]
        public ViewManagerEvent<MyMapControl, string> RoutingError;

        [ViewManagerExportedDirectEventTypeConstant]
        public ViewManagerEvent<MyMapControl, string> MarkerClick;

        [ViewManagerProperty("focusOn")]
        public async void SetFocusOn(MyMapControl map, IList<JSValue> locations)
        {
            var state = GetMapState(map);

            var focusOn = new List<Geopoint>();

            foreach (var location in locations) 
            {
                var loc = location.AsObject();

                focusOn.Add(new Geopoint(new Windows.Devices.Geolocation.BasicGeoposition{
                    Latitude = loc["latitude"].AsDouble(),
                    Longitude = loc["longitude"].AsDouble()
                }));
            }

            state.FocusOn = focusOn;

            // Going through the guard means a new focus request that arrives while a scene is
            // still being set is replayed afterwards instead of running concurrently.
            await ReenterSafeUpdateMapFocus(map, state);
        }

        [ViewManagerProperty("pins")]
        public void SetPins(MyMapControl map, IList<JSValue> pins)
        {
            var state = GetMapState(map);

            state.Pins = new List<Pin>();

            foreach (var pin in pins) {
                var newPin = new Pin();
                var item = pin.AsObject();
                
                if (item.ContainsKey("id")) {
                    newPin.Id = item["id"].AsString();
                }
                if (item.ContainsKey("title")) {
                    newPin.Title = item["title"].AsString();
                }
                if (item.ContainsKey("location")) {
                    newPin.Location = new Location();
                    
                    var location = item["location"].AsObject();

                    if (location.ContainsKey("latitude")) {
                        newPin.Location.Latitude = location["latitude"].AsDouble();
                    }
                    if (location.ContainsKey("longitude")) {
                       newPin.Location.Longitude = location["longitude"].AsDouble();
                    }
                }

                state.Pins.Add(newPin);
            }
            
            // All markers are rebuilt, the user-location icon included, so the previous pin set
            // disappears.
            UpdateMapMarkers(map, state);
        }

        [ViewManagerProperty("routeTo")]
        public async void SetRouteTo(MyMapControl map, IReadOnlyDictionary<string, JSValue> loc)
        {
            var state = GetMapState(map);

            state.RouteTo = new Location();

            if (loc.ContainsKey("latitude")) {
                state.RouteTo.Latitude = loc["latitude"].AsDouble();
            }

            if(loc.ContainsKey("longitude")) {
                state.RouteTo.Longitude = loc["longitude"].AsDouble();
            }

            try
            {
                await BuildRoute(map, state);
                // This runs after BuildRoute so the map shows the new state.Route. When no user
                // location was available, BuildRoute returns before touching state.Route, so the
                // old route stays on screen.
                UpdateMapRoute(map, state);
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        [ViewManagerProperty("showUserLocation")]
        public async void SetShowUserLocation(MyMapControl map, bool showUserLocation)
        {
            var state = GetMapState(map);

            state.ShowUserLocation = showUserLocation;

            if (state.ShowUserLocation) {
                await GetUserLocation(map, state);
            }

            // Markers and focus are refreshed after the location lookup so that the icon and the
            // scene can include it.
            UpdateMapMarkers(map, state);
            await ReenterSafeUpdateMapFocus(map, state);
        }

        private MapState GetMapState(MyMapControl map)
        {
            return map.mapState;
        }

        /// <summary>
        /// With no RouteTo, state.Route becomes null, and UpdateMapRoute then clears the map's
        /// route. A non-success status also yields null without an error event; only a thrown
        /// exception sends RoutingError.
        /// </summary>
        private async Task BuildRoute(MyMapControl map, MapState state)
        {
            Location routeTo = state.RouteTo;
            MapRoute route = null;

            if (routeTo != null)
            {
                Geopoint start = await GetUserLocation(map, state);
                if(start == null)
                {
                    return;
                }
                Geopoint end = new Geopoint(new Windows.Devices.Geolocation.BasicGeoposition{
                    Latitude = routeTo.Latitude,
                    Longitude = routeTo.Longitude
                });
                
                try
                {
                    MapRouteFinderResult result = await MapRouteFinder.GetDrivingRouteAsync(start, end);

                    if (result.Status == MapRouteFinderStatus.Success)
                    {
                        route = result.Route;
                    }
                }
                catch(Exception)
                {
                    RoutingError?.Invoke(map, "Unable to build route");
                }
            }

            state.Route = route;
        }

        /// <summary>
        /// The first successful position is cached and reused by later calls. On denial or failure,
        /// RoutingError gets "Unable to get geoposition" and null is returned. The cache stays
        /// empty in that case, so the next call asks again.
        /// </summary>
        private async Task<Geopoint> GetUserLocation(MyMapControl map, MapState state)
        {
            if (state.UserLocation == null) {
                GeolocationAccessStatus accessStatus = await Geolocator.RequestAccessAsync();

                try
                {    
                    if (accessStatus == GeolocationAccessStatus.Allowed)
                    {
                        Geolocator geolocator = new Geolocator();
                        Windows.Devices.Geolocation.Geoposition pos = await geolocator.GetGeopositionAsync();

                        state.UserLocation = pos.Coordinate.Point;
                    }
                    else 
                    {
                        // Throwing here sends the denied case into the same catch as a failed
                        // lookup, so both report the same message.
                        throw new Exception("Location Access is not allowed");
                    }
                }
                catch
                {
                    RoutingError?.Invoke(map, "Unable to get geoposition");
                }
            }

            return state.UserLocation;
        }

        /// <summary>
        /// The route views are compared by reference with the one at index 0. If the same MapRoute
        /// object is still shown, the collection is left untouched; otherwise it is cleared and at
        /// most one view is added.
        /// </summary>
        private void UpdateMapRoute(MyMapControl map, MapState state)
        {
            var newRoute = state.Route; 
            
            MapRoute currentRoute = null;
            if (map.mapControl.Routes.Count > 0)
            {
                currentRoute = map.mapControl.Routes[0].Route;
            }

            if (currentRoute != newRoute)
            {
                map.mapControl.Routes.Clear();
                // Add new route if not null
                if (newRoute != null)
                {
                    MapRouteView routeView = new MapRouteView(newRoute);
                    routeView.RouteColor = Colors.Yellow;
                    routeView.OutlineColor = Colors.Black;
                    map.mapControl.Routes.Add(routeView);
                }
            }
        }

        /// <summary>
        /// The shown user location comes first, then the FocusOn points; for example, a shown user
        /// location plus two focus points frames all three. With no points the camera is not moved,
        /// and MapAnimationKind.None jumps without animation.
        /// </summary>
        private async Task UpdateMapFocus(MyMapControl map, MapState state)
        {
            var focusOn = new List<Geopoint>();

            if (state.ShowUserLocation && state.UserLocation != null) {
                focusOn.Add(state.UserLocation);
            }

            if (state.FocusOn != null && state.FocusOn.Count > 0) 
            {
                focusOn = focusOn.Concat(state.FocusOn).ToList();
            }

            if (focusOn.Count > 0)
            {
                // It can sometimes take more than one try to set the preview map scene 
                bool mapAnimationFinished = false;

                while (!mapAnimationFinished)
                {
                    MapScene mapScene = MapScene.CreateFromLocations(focusOn);
                    // A false result triggers a retry after 10 ms, with the scene rebuilt from the
                    // same point list each time.
                    mapAnimationFinished = await map.mapControl.TrySetSceneAsync(mapScene, MapAnimationKind.None);

                    if (!mapAnimationFinished)
                    {
                        await Task.Delay(10);
                    }
                }
            }
        }

        /// <summary>
        /// While a pass runs, Focusing is true and further calls only set RefocusWhenDoneFocusing.
        /// The running pass then repeats with the latest state, so any number of requests during
        /// one pass collapse into one extra pass.
        /// </summary>
        private async Task ReenterSafeUpdateMapFocus(MyMapControl map, MapState state)
        {
            if (state.Focusing)
            {
                state.RefocusWhenDoneFocusing = true;
                return;
            }
            
            state.Focusing = true;
            await UpdateMapFocus(map, state);
            while (state.RefocusWhenDoneFocusing)
            {
                state.RefocusWhenDoneFocusing = false;
                await UpdateMapFocus(map, state);
            }
            state.Focusing = false;
        }

        /// <summary>
        /// The map's elements are cleared and rebuilt from state, and pins without a location are
        /// skipped. Pins are anchored at their bottom centre so the tip sits on the coordinate,
        /// while the user icon is centred on it.
        /// </summary>
        private void UpdateMapMarkers(MyMapControl map, MapState state)
        {
            map.mapControl.MapElements.Clear();

            if (state.Pins != null) {
                // for each pin, generate an equivalent MapElement
                foreach (Pin pin in state.Pins) {           
                    if (pin.Location != null)
                    {
                        map.mapControl.MapElements.Add(new MapIcon{
                            Location = new Geopoint(new Windows.Devices.Geolocation.BasicGeoposition {
                                Longitude = pin.Location.Longitude,
                                Latitude = pin.Location.Latitude
                            }),
                            NormalizedAnchorPoint = new Point(0.5, 1.0),
                            Title = pin.Title ?? ""
                        });
                    }
                }
            }

            if (state.ShowUserLocation && state.UserLocation != null) {
                map.mapControl.MapElements.Add(new MapIcon{
                    Location = state.UserLocation,
                    Image = RandomAccessStreamReference.CreateFromUri(new Uri("ms-appx:///Assets/UserLocation.png")),
                    NormalizedAnchorPoint = new Point(0.5, 0.5)
                });
            }
        }
    }

    /// <summary>
    /// A latitude/longitude pair parsed from JavaScript; a coordinate that was not supplied stays
    /// 0.
    /// </summary>
    public sealed class Location
    {
        public double Latitude;
        public double Longitude;
    }
}
