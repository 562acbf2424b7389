/*
 * Exposes a native MapView to React Native under the name CytatroMapView. It creates the view,
 * applies JS props such as regions, map type and interaction switches, runs commands that move the
 * camera, and passes child add, remove and replace calls on to the map. Region dictionaries are
 * checked by ValueObjectToRegion; invalid ones are logged and ignored. Events flow back to JS:
 * taps become onPress, and region changes become onChange. The onChange events are continuous
 * while the map moves, followed by one final non-continuous event after 300 ms with no further
 * change. The fields that hold this debounce state are shared by every map this manager creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ReactNative;
using Microsoft.ReactNative.Managed;
using Windows.Devices.Geolocation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed class MapViewManager : AttributedViewManager<MapView>, IViewManagerWithChildren
    {
        public override string Name => "CytatroMapView";

        /// <summary>
        /// Keys are case-sensitive; a name that is not listed leaves the current style unchanged
        /// (see MapType).
        /// </summary>
        private readonly Dictionary<string, MapStyle> MapTypes = new Dictionary<string, MapStyle> {
            { "standard", MapStyle.Road },
            { "none", MapStyle.None },
            { "satellite", MapStyle.Aerial },
            { "hybrid", MapStyle.AerialWithRoads },
            { "terrain", MapStyle.Terrain },
        };

        [ViewManagerExportedDirectEventTypeConstant("onChange", "onChange")]
        public ViewManagerEvent<MapView, ChangeEvent> onChange;

        [ViewManagerExportedDirectEventTypeConstant("onPress", "onPress")]
        public ViewManagerEvent<MapView, MapPressEvent> onPress;

        /// <summary>
        /// Cancels the pending final onChange when another region change arrives; a new one
        /// replaces it on every change.
        /// </summary>
        private CancellationTokenSource regionChangeCancellationToken;
        /// <summary>
        /// Copy of the most recent region, which the delayed callback reads to build the final
        /// event.
        /// </summary>
        private Region lastRegion = null;
        /// <summary>
        /// Quiet period, in milliseconds, before the final non-continuous onChange is sent.
        /// </summary>
        private readonly int timeoutDelay = 300;

        /// <summary>
        /// Every handler receives the MapView that raised it, so this one manager can serve every
        /// map it creates.
        /// </summary>
        public override FrameworkElement CreateView()
        {
            var map = new MapView();
            map.MapElementClick += OnMapElementClick;
            map.MapLoadingStatusChanged += OnMapLoadingStatusChanged;
            map.MapTapped += OnMapTapped;
            map.MapRegionChanged += MapRegionChanged;
            return map;
        }

        [ViewManagerProperty("initialRegion")]
        public async void InitialRegion(MapView map, IReadOnlyDictionary<string, JSValue> arg)
        {
            // A missing key, a latitude or longitude of exactly 0, or a NaN value throws
            // ArgumentException in ValueObjectToRegion; it is logged and no initial region is
            // applied.
            try
            {
                var region = ValueObjectToRegion(arg);
                await map.SetInitialRegion(region);
            }
            catch (ArgumentException err)
            {
                System.Diagnostics.Debug.WriteLine(err.Message);
            }

        }

        [ViewManagerProperty("region")]
        public void Region(MapView map, IReadOnlyDictionary<string, JSValue> arg)
        {
            // An invalid region is logged, and Region is not assigned, so the map keeps its
            // current region.
            try
            {
                Region region = ValueObjectToRegion(arg);
                map.Region = region;
            }
            catch (ArgumentException err)
            {
                System.Diagnostics.Debug.WriteLine(err.Message);
            }
        }

        [ViewManagerProperty("zoomControlEnabled")]
        public void ZoomControlEnabled(MapView map, bool enabled)
        {
            if (enabled)
            {
                map.MapControl.ZoomInteractionMode = Windows.UI.Xaml.Controls.Maps.MapInteractionMode.Auto;
            } else
            {
                map.MapControl.ZoomInteractionMode = Windows.UI.Xaml.Controls.Maps.MapInteractionMode.Disabled;
            }
        }

        [ViewManagerProperty("zoomEnabled")]
        public void ZoomEnabled(MapView map, bool enabled)
        {
            // zoomEnabled and zoomControlEnabled share one setter, so whichever prop is applied
            // last decides the zoom mode.
            ZoomControlEnabled(map, enabled);
        }

        [ViewManagerProperty("showsUserLocation")]
        public void ShowsUserLocation(MapView map, bool showUserLocation) => map.ShowsUserLocation = showUserLocation;

        [ViewManagerProperty("scrollEnabled")]
        public void ScrollEnabled(MapView map, bool scrollEnabled) => map.ScrollEnabled = scrollEnabled;

        [ViewManagerProperty("pitchEnabled")]
        public void PitchEnabled(MapView map, bool pitchEnabled) => map.PitchEnabled = pitchEnabled;

        [ViewManagerProperty("mapType")]
        public void MapType(MapView map, string mapType)
        {
            // An unlisted or differently cased name is ignored, and the current style stays.
            if (MapTypes.TryGetValue(mapType, out MapStyle style))
            {
                map.MapStyle = style;
            }
        }

        [ViewManagerCommand("fitToCoordinates")]
        public async Task FitToCoordinates(MapView mapView, IReadOnlyList<JSValue> commandArgs)
        {
            // commandArgs[0] is the coordinate list and commandArgs[1] is an options object; an
            // empty list returns before the options are read.
            var locations = commandArgs[0].AsArray();

            if (locations.Count == 0)
            {
                return;
            }

            var options = commandArgs[1].AsObject();
            // Animation defaults to on unless the options say otherwise; padding is applied only
            // when edgePadding is present.
            var animated = true;
            Thickness? edgePadding = null;
            if (options.ContainsKey("animated"))
            {
                animated = options["animated"].AsBoolean();
            }
            if (options.ContainsKey("edgePadding"))
            {
                edgePadding = ParseEdgePadding(options["edgePadding"]);
            }
            await FocusOnLocations(mapView, locations, animated, edgePadding);
        }

        [ViewManagerCommand("fitToElements")]
        public async Task FitToElements(MapView mapView, IReadOnlyList<JSValue> commandArgs)
        {
            // The early return checks for elements, not icons. A map whose elements include no
            // MapIcon still reaches FocusOnLocations with no positions.
            var mapElements = mapView.MapControl.MapElements.ToArray();
            var locations = new Dictionary<string, LatLng>();
            if (mapElements.Length == 0)
            {
                return;
            }
            foreach (var element in mapElements)
            {
                if (element is MapIcon icon)
                {
                    var latlng = new LatLng { latitude = icon.Location.Position.Latitude, longitude = icon.Location.Position.Longitude };
                    // Icons at exactly the same coordinates build the same key and count once.
                    var id = $"{latlng.latitude}_{latlng.longitude}";
                    locations[id] = latlng;
                }
            }
            // Here the options object is commandArgs[0], because this command takes no coordinate
            // list.
            var options = commandArgs[0].AsObject();
            var animated = true;
            Thickness? edgePadding = null;
            if (options.ContainsKey("animated"))
            {
                animated = options["animated"].AsBoolean();
            }
            if (options.ContainsKey("edgePadding"))
            {
                edgePadding = ParseEdgePadding(options["edgePadding"]);
            }
            await FocusOnLocations(mapView, locations, animated, edgePadding);
        }

        [ViewManagerCommand("animateToRegion")]
        public async Task AnimateToRegion(MapView mapView, IReadOnlyList<JSValue> commandArgs)
        {
            var regionObj = commandArgs[0].AsObject();
            if (regionObj == null)
            {
                return;
            }

            // An invalid region is logged and the camera does not move.
            try
            {
                var region = ValueObjectToRegion(regionObj);
                await mapView.AnimateToRegion(region);
            }
            catch (ArgumentException err)
            {
                System.Diagnostics.Debug.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// All four keys must be present. The &amp;&amp; chain stops at the first missing key, and
        /// any miss, or a null dictionary, throws "Region object error". A latitude or longitude of
        /// exactly 0, such as a point on the equator, is rejected along with any NaN value; deltas
        /// of 0 are accepted.
        /// </summary>
        private Region ValueObjectToRegion(IReadOnlyDictionary<string, JSValue> regionObj)
        {
            // Defaults are needed because out arguments in a short-circuited chain are not
            // definitely assigned.
            JSValue latitude = default, longitude = default, latitudeDelta = default, longitudeDelta = default;
            var success = regionObj != null
                && regionObj.TryGetValue("latitude", out latitude)
                && regionObj.TryGetValue("longitude", out longitude)
                && regionObj.TryGetValue("latitudeDelta", out latitudeDelta)
                && regionObj.TryGetValue("longitudeDelta", out longitudeDelta);
            
            if (success)
            {
                var lat = latitude.AsDouble();
                var lng = longitude.AsDouble();
                var latDelta = latitudeDelta.AsDouble();
                var lngDelta = longitudeDelta.AsDouble();

                if(lat == 0 || lng == 0 || Double.IsNaN(lat) || Double.IsNaN(lng) || Double.IsNaN(latDelta) || Double.IsNaN(lngDelta))
                {
                    throw new ArgumentException("Invalid region properties");
                }

                return new Region(lat, lng, latDelta, lngDelta);
            }
            else
            {
                throw new ArgumentException("Region object error");
            }
        }

        private Thickness ParseEdgePadding(JSValue edgePaddingObj)
        {
            var left = (int)edgePaddingObj["left"];
            var top = (int)edgePaddingObj["top"];
            var right = (int)edgePaddingObj["right"];
            var bottom = (int)edgePaddingObj["bottom"];
            return new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// For these child methods, a parent that is not a MapView is ignored through the as-cast
        /// and the null-conditional call.
        /// </summary>
        public void AddView(FrameworkElement parent, UIElement child, long index)
        {
            var parentAsMap = parent as MapView;
            parentAsMap?.AddFeature(child, index);
        }

        public void RemoveAllChildren(FrameworkElement parent)
        {
            var parentAsMap = parent as MapView;
            parentAsMap?.Clear();
        }

        public void RemoveChildAt(FrameworkElement parent, long index)
        {
            var parentAsMap = parent as MapView;
            parentAsMap?.RemoveFeatureAt(index);
        }

        /// <summary>
        /// The new child goes in at the old child's index, which keeps the order. When
        /// RemoveFeature returns -1, nothing is added.
        /// </summary>
        public void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild)
        {
            var parentAsMap = parent as MapView;
            if (parentAsMap != null)
            {
                var index = parentAsMap.RemoveFeature(oldChild);
                if (index != -1)
                {
                    parentAsMap.AddFeature(newChild, index);
                }
            }
        }

        /// <summary>
        /// locationData is either the raw JS array from fitToCoordinates or the icon dictionary
        /// from fitToElements; any other type adds no positions. JS entries without latitude or
        /// longitude are skipped. The JS path builds points with AltitudeReferenceSystem.Terrain,
        /// while the dictionary path uses the default reference system.
        /// </summary>
        private async Task FocusOnLocations(MapView map, object locationData, bool animated, Thickness? edgePadding = null)
        {
            var positions = new List<Geopoint>();

            if (locationData is IReadOnlyList<JSValue> locations)
            {
                foreach (var location in locations)
                {
                    if (location.TryGetObjectProperty("latitude", out var latitude) && location.TryGetObjectProperty("longitude", out var longitude))
                    {
                        var point = new Geopoint(new BasicGeoposition { Latitude = latitude.AsDouble(), Longitude = longitude.AsDouble() }, AltitudeReferenceSystem.Terrain);
                        positions.Add(point);
                    }
                }
            }
            else if (locationData is Dictionary<string, LatLng> locationMap)
            {
                foreach (var location in locationMap.Values)
                {
                    var latitude = location.latitude;
                    var longitude = location.longitude;
                    var point = new Geopoint(new BasicGeoposition { Latitude = latitude, Longitude = longitude });
                    positions.Add(point);
                }
            }

            var scene = MapScene.CreateFromLocations(positions);

            var animationKind = animated ? MapAnimationKind.Default : MapAnimationKind.None;

            // ViewPadding is only set when padding is given; otherwise the padding from an earlier
            // call stays on the control.
            if (edgePadding != null)
            {
                map.MapControl.ViewPadding = (Thickness)edgePadding;
            }
            
            await map.MapControl.TrySetSceneAsync(scene, animationKind);
        }

        private void OnMapElementClick(MapView map, MapElementClickEventArgs args)
        {
            
        }


        /// <summary>
        /// Only the Loaded status triggers map.UpdateInitialRegion; every other status is ignored.
        /// </summary>
        private async Task OnMapLoadingStatusChanged(MapView map, object args)
        {
            switch (map.MapControl.LoadingStatus)
            {
                case MapLoadingStatus.Loaded:
                    {
                        await map.UpdateInitialRegion();
                        break;
                    }
            }
        }

        /// <summary>
        /// Each change cancels the previous delay, starts a new 300 ms delay, and sends a
        /// continuous onChange at once. For example, changes at 0, 100 and 250 ms give three
        /// continuous events, and only the delay started at 250 ms runs to the end. It sends one
        /// final event at about 550 ms, carrying the region stored last.
        /// </summary>
        private void MapRegionChanged(MapView map, MapViewPort view)
        {
            if (onChange == null)
            {
                return;
            }


            if (regionChangeCancellationToken != null)
            {
                regionChangeCancellationToken.Cancel();
                regionChangeCancellationToken.Dispose();
            }

            regionChangeCancellationToken = new CancellationTokenSource();

            Task.Delay(timeoutDelay, regionChangeCancellationToken.Token).ContinueWith(t => {
                // A cancelled delay ends as canceled, not as completed successfully, so a
                // superseded timer sends nothing. The final event goes through the control's
                // dispatcher so it is raised on the UI thread.
                if (t.IsCompletedSuccessfully && lastRegion != null)
                {
                    var endChangeEvent = new ChangeEvent
                    {
                        region = lastRegion,
                        continuous = false,
                    };
                    void DispatchEndChangeEvent()
                    {
                        onChange?.Invoke(map, endChangeEvent);
                    }
                    map.MapControl.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, DispatchEndChangeEvent).AsTask();
                }
            });

            var changeEvent = new ChangeEvent
            {
                region = view.Region,
                continuous = true,
            };

            // A copy is stored, so the delayed final event carries the region as it was at this
            // change.
            lastRegion = new Region(view.Region);
            onChange.Invoke(map, changeEvent);
        }


        private void OnMapTapped(MapView map, MapInputEventArgs args)
        {
            var computedPress = new MapPressEvent
            {
                coordinate = new LatLng { latitude = args.Location.Position.Latitude, longitude = args.Location.Position.Longitude },
                position = new Position { x = args.Position.X, y = args.Position.Y },
            };

            onPress?.Invoke(map, computedPress);
        }
    }
}
