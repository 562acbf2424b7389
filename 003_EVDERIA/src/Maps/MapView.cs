/*
 * Wraps a MapControl so that callers can add and remove markers, polygons and polylines by index,
 * and get events for element clicks, map taps, loading status and viewport changes. MapFeatures
 * keeps the caller's order, while the map's element and child collections and two observer sets
 * hold the same features for drawing and click routing. A click on an element is sent to the
 * matching marker or to every polygon, and blocks plain map taps for a short time afterwards. An
 * initial region is applied once, as soon as the map is loaded. The control can also show the
 * user's position in its own layer and turn panning, zooming and tilting on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;
using Windows.Devices.Geolocation;
using System.Threading;
using Windows.Foundation;
using System.Collections.ObjectModel;

namespace EVDERIA.Maps
{
    internal sealed partial class MapView : UserControl
    {
        public MapControl MapControl;

        public Guid uuid = Guid.NewGuid();

        /// <summary>
        /// Markers that can receive clicks; the click handler tests them in set order and stops at
        /// the first one whose InBounds accepts the click.
        /// </summary>
        private readonly HashSet<DependencyObject> markerObservers = new HashSet<DependencyObject>();
        /// <summary>
        /// Polygons that receive every polygon click, whatever polygon was hit.
        /// </summary>
        private readonly HashSet<DependencyObject> polygonObservers = new HashSet<DependencyObject>();
        /// <summary>
        /// Features in the order the caller gave them; index-based removal and the index returned
        /// by RemoveFeature refer to this list.
        /// </summary>
        private readonly List<UIElement> MapFeatures = new List<UIElement>();

        private Region InitialRegion;
        /// <summary>
        /// Becomes true after the initial region has been animated to once; later calls that set it
        /// only store the region.
        /// </summary>
        private bool InitialRegionSet;
        private Region CurrentRegion;
        /// <summary>
        /// Suppresses MapTapped for a short time after an element click, so one touch is not
        /// handled as both a click and a tap.
        /// </summary>
        private readonly MapTapWorkaround mapTaps = new MapTapWorkaround();
        private bool showUserLocation;
        private readonly MapElementsLayer UserLocationLayer = new MapElementsLayer();
        /// <summary>
        /// The same collection is assigned to MapControl.Layers in the constructor, so adding or
        /// removing the user-location layer here updates the map.
        /// </summary>
        private readonly IList<MapLayer> layers = new ObservableCollection<MapLayer>();

        /// <summary>
        /// Interaction modes to restore when scrolling or pitch is turned back on; the constructor
        /// first fills them with the map's own defaults.
        /// </summary>
        private MapInteractionMode PrevZoomInteractionMode;
        private MapPanInteractionMode PrevPanInteractionMode;
        private MapInteractionMode PrevTiltInteractionMode;

        private MapMarker selectedMarker;
        private CancellationTokenSource userLocationCancellationToken;

        public event MapElementEventHandler MapElementClick;
        public event MapLoadingStatusHandler MapLoadingStatusChanged;
        public event MapTappedHandler MapTapped;
        public event MapRegionChangedHandler MapRegionChanged;

        /// <summary>
        /// The getter returns the last assigned value; map movements raise MapRegionChanged but do
        /// not update it.
        /// </summary>
        public Region Region
        {
            get
            {
                return CurrentRegion;
            }
            set
            {
                CurrentRegion = value;
                // Only the centre moves, with no animation; the zoom level stays as it is.
                SetCenter(value);
            }
        }

        public bool ShowsUserLocation
        {
            get
            {
                return showUserLocation;
            }
            set
            {
                showUserLocation = value;
                SetOrClearUserLocation(value);
            }
        }

        /// <summary>
        /// Write-only switches; each one is applied to the map at once.
        /// </summary>
        public bool ScrollEnabled
        {
            set
            {
                SetOrClearScrollEnabled(value);
            }
        }
        public bool PitchEnabled
        {
            set
            {
                SetOrClearPitchEnabled(value);
            }
        }
        public MapStyle MapStyle
        {
            set
            {
                MapControl.Style = value;
            }
        }

        public MapView()
        {
            MapControl = new MapControl()
            {
                MapServiceToken = "YOUR_MAP_SERVICE_TOKEN",
                Name = "MapControl"
            };

            // The default style sheet is built before UpdateStyleSheet runs, so UpdateStyleSheet
            // has a current sheet to apply unless CurrentStyleSheet is null.
            StyleSheet.Instance.CreateDefaultStyleSheet(MapControl.StyleSheet);
            UpdateStyleSheet();

            MapControl.Layers = layers;

            MapControl.MapElementClick += MapViewControl_OnMapElementClick;
            MapControl.LoadingStatusChanged += MapViewControl_MapLoadingStatusChanged;
            MapControl.MapTapped += MapViewControl_MapTapped;
            MapControl.MapHolding += MapViewControl_MapHolding;
            // Centre, heading, pitch and zoom changes all share one handler, so a single gesture
            // can raise MapRegionChanged several times.
            MapControl.CenterChanged += MapViewControl_MapRegionChanged;
            MapControl.HeadingChanged += MapViewControl_MapRegionChanged;
            MapControl.PitchChanged += MapViewControl_MapRegionChanged;
            MapControl.ZoomLevelChanged += MapViewControl_MapRegionChanged;

            PrevPanInteractionMode = MapControl.PanInteractionMode;
            PrevZoomInteractionMode = MapControl.ZoomInteractionMode;
            PrevTiltInteractionMode = MapControl.TiltInteractionMode;

            Content = MapControl;
        }

        protected void MapViewControl_MapRegionChanged(MapControl map, object args)
        {
            MapViewPortCoordinates coordinates = MapViewPortCoordinates.FromVisibleRegion(map.GetVisibleRegion(MapVisibleRegionKind.Full));
            var eventArgs = new MapViewPort()
            {
                Center = map.Center,
                ZoomLevel = map.ZoomLevel,
                Heading = map.Heading,
                Pitch = map.Pitch,
                Coordinates = coordinates,
                Region = new Region(map, coordinates)
            };

            // When the visible region cannot be turned into a valid span, the latitude or
            // longitude delta is NaN and no event is raised for that change.
            if (!Double.IsNaN(eventArgs.Region.latitudeDelta) && !Double.IsNaN(eventArgs.Region.longitudeDelta))
            {
                MapRegionChanged?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// A long press moves the selected marker to the pressed spot, using both its geographic
        /// location and its screen position, and then deselects it; with no marker selected,
        /// nothing happens.
        /// </summary>
        protected void MapViewControl_MapHolding(MapControl map, MapInputEventArgs args)
        {
            if (selectedMarker != null)
            {
                selectedMarker.HideCallout();
                selectedMarker.SetNewPosition(args.Location, args.Position);
                selectedMarker.UnmarkSelected();
                selectedMarker = null;
            }
        }

        protected void MapViewControl_OnMapElementClick(MapControl map, MapElementClickEventArgs args)
        {
            // Taps are blocked before the listeners run, and Allow at the end starts the delay
            // after which taps work again.
            mapTaps.Prevent();
            MapElementClick?.Invoke(this, args);
            HideCallouts();

            // Only the first element under the click is handled, even when several overlap.
            MapElement element = args.MapElements.First();
            //// 1, what it defeinately is, is a MapIcon
            // An icon without a location cannot be matched to a marker, so it is ignored.
            if (element is MapIcon mapicon && mapicon.Location != null)
            {
                var markerInfo = new MarkerInfo
                {
                    coordinate = new LatLng
                    {
                        latitude = mapicon.Location.Position.Latitude,
                        longitude = mapicon.Location.Position.Longitude
                    }
                };
                foreach (DependencyObject child in markerObservers)
                {
                    if (child is MapMarker marker && marker.InBounds(markerInfo))
                    {
                        marker.Click(markerInfo);

                        // Clicking the marker that is already selected toggles it off; any other
                        // match becomes the new selection.
                        if (selectedMarker != null && selectedMarker == marker)
                        {
                            selectedMarker.UnmarkSelected();
                            selectedMarker.HideCallout();
                            selectedMarker = null;
                            break;
                        }
                        selectedMarker = marker;
                        selectedMarker.MarkSelected();
                        break;
                    }
                }
            }

            //// 2 it's a Polygon
            else if (element is MapPolygon mapPolygon)
            {
                var polygonInfo = new PolygonInfo
                {
                    id = (mapPolygon.Tag?.ToString()) ?? ""
                };
                foreach (DependencyObject child in polygonObservers)
                {
                    if (child is Polygon polygon)
                    {
                        polygon.OnNext(polygonInfo);
                    }
                }
            }
            mapTaps.Allow();
        }

        /// <summary>
        /// The event is raised only after any animation to the initial region has finished, because
        /// that animation is awaited first.
        /// </summary>
        protected async void MapViewControl_MapLoadingStatusChanged(MapControl map, object args)
        {
            // The initial region is applied only once, after the first Loaded status that has one.
            // If the map is already loaded when it is set, SetInitialRegion applies it instead.
            if (!InitialRegionSet && InitialRegion != null && map.LoadingStatus == MapLoadingStatus.Loaded)
            {
                await AnimateToRegion(InitialRegion);
                InitialRegionSet = true;
            }

            MapLoadingStatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Runs only when the tap is not inside the blocking window that follows an element click.
        /// </summary>
        public void MapViewControl_MapTapped(MapControl map, MapInputEventArgs args)
        {
            if (mapTaps.Disabled)
            {
                return;
            }
            HideCallouts();

            // While a marker is selected, a tap only deselects it and MapTapped is not raised; the
            // next tap raises it.
            if (selectedMarker != null)
            {
                selectedMarker.UnmarkSelected();
                selectedMarker = null;
            }
            else
            {
                MapTapped?.Invoke(this, args);
            }
        }

        private void HideCallouts()
        {
            foreach (DependencyObject child in markerObservers)
            {
                if (child is MapMarker marker)
                {
                    marker.MarkerCallout?.Hide();
                }
            }
        }

        /// <summary>
        /// The index is cast to int and used with List.Insert, so a value below zero or above the
        /// feature count throws before the map is changed.
        /// </summary>
        public void AddFeature(UIElement child, long index)
        {
            MapFeatures.Insert((int)index, child);
            switch (child)
            {
                case MapMarker marker:
                    MapControl.MapElements.Add(marker.Element);
                    AddMarkerSubscriber(marker);
                    marker.Update();
                    // The marker's container is a XAML child placed at the same location as its
                    // map element and centred on it by the 0.5, 0.5 anchor.
                    MapControl.Children.Add(marker.Container);
                    MapControl.SetLocation(marker.Container, marker.Element.Location);
                    MapControl.SetNormalizedAnchorPoint(marker.Container, new Point(0.5, 0.5));
                    break;
                case Polygon polygon:
                    // A polygon or polyline with no Path stays in MapFeatures but is not drawn or
                    // subscribed.
                    if (polygon.Element.Path != null)
                    {
                        MapControl.MapElements.Add(polygon.Element);
                        AddPolygonSubscriber(polygon);
                    }
                    break;
                case Polyline polyline:
                    if (polyline.Element.Path != null)
                    {
                        MapControl.MapElements.Add(polyline.Element);
                    }
                    break;
            }

            // The current style sheet is applied again after each addition.
            UpdateStyleSheet();
        }

        /// <summary>
        /// Returns the feature's former position in MapFeatures, or -1 with nothing changed when
        /// the feature is not in the list.
        /// </summary>
        public int RemoveFeature(UIElement feature)
        {
            int index = MapFeatures.IndexOf(feature);

            if (index != -1)
            {
                MapFeatures.RemoveAt(index);
                switch (feature)
                {
                    case MapMarker marker:
                        ClearMarkerSubscriber(marker);
                        MapControl.MapElements.Remove(marker.Element);
                        MapControl.Children.Remove(marker.Container);
                        break;
                    case Polygon polygon:
                        ClearPolygonSubscriber(polygon);
                        MapControl.MapElements.Remove(polygon.Element);
                        break;
                    case Polyline polyline:
                        MapControl.MapElements.Remove(polyline.Element);
                        break;
                }
            }
            return index;
        }

        /// <summary>
        /// An index outside MapFeatures, including a negative one, throws
        /// ArgumentOutOfRangeException, which is caught and ignored, so nothing is removed.
        /// </summary>
        public void RemoveFeatureAt(long index)
        {
            try
            {
                UIElement feature = MapFeatures[(int)index];
                RemoveFeature(feature);
            }
            catch (ArgumentOutOfRangeException) { }
        }

        /// <summary>
        /// Layers are left as they are, so a user-location icon stays visible after Clear.
        /// </summary>
        public void Clear()
        {
            MapFeatures.Clear();
            MapControl.MapElements.Clear();
            MapControl.Children.Clear();
            markerObservers.Clear();
            polygonObservers.Clear();
        }

        /// <summary>
        /// If the map is not loaded yet, only the region is stored, and the loading-status handler
        /// applies it on the first Loaded status.
        /// </summary>
        public async Task SetInitialRegion(Region region)
        {
            InitialRegion = region;
            if (!InitialRegionSet && MapControl.LoadingStatus == MapLoadingStatus.Loaded)
            {
                await AnimateToRegion(InitialRegion);
                InitialRegionSet = true;
            }
        }

        /// <summary>
        /// Goes through SetInitialRegion again, so it does nothing more once the initial region has
        /// been applied.
        /// </summary>
        public async Task UpdateInitialRegion()
        {
            if (InitialRegion != null)
            {
                await SetInitialRegion(InitialRegion);
            }
        }

        /// <summary>
        /// Turns a centre and span into corner points: with latitude 10, latitudeDelta 4, longitude
        /// 20 and longitudeDelta 6, northwest is (12, 17) and southeast is (8, 23). A null region
        /// does nothing.
        /// </summary>
        public async Task AnimateToRegion(Region region)
        {
            if (region != null)
            {
                var northwest = new BasicGeoposition()
                {
                    Latitude = region.latitude + (region.latitudeDelta / 2),
                    Longitude = region.longitude - (region.longitudeDelta / 2)
                };
                var southeast = new BasicGeoposition()
                {
                    Latitude = region.latitude - (region.latitudeDelta / 2),
                    Longitude = region.longitude + (region.longitudeDelta / 2)
                };
                var mapRegion = new GeoboundingBox(northwest, southeast);
                bool success = await MapControl.TrySetViewBoundsAsync(mapRegion, null, MapAnimationKind.Default);
                if (success)
                {
                    // After a successful fit, the exact centre of the region is set as well; if
                    // the fit fails, the view is left unchanged.
                    SetCenter(region);
                }
            }
        }

        //// Set location without animation
        private void SetCenter(Region region)
        {
            MapControl.Center = new Geopoint(new BasicGeoposition()
            {
                Latitude = region.latitude,
                Longitude = region.longitude
            });
        }

        private void AddMarkerSubscriber(DependencyObject marker)
        {
            if (!markerObservers.Contains(marker))
            {
                markerObservers.Add(marker);
            }
        }

        private void AddPolygonSubscriber(DependencyObject polygon)
        {
            if (!polygonObservers.Contains(polygon))
            {
                polygonObservers.Add(polygon);
            }
        }

        private void ClearPolygonSubscriber(DependencyObject polygon)
        {
            polygonObservers.Remove(polygon);
        }

        private void ClearMarkerSubscriber(DependencyObject marker)
        {
            markerObservers.Remove(marker);
        }

        private void UpdateStyleSheet()
        {
            // When there is no current sheet, the map keeps whatever sheet it already has.
            MapStyleSheet currentStyleSheet = StyleSheet.Instance.CurrentStyleSheet;
            if (currentStyleSheet != null)
            {
                MapControl.StyleSheet = currentStyleSheet;
            }
        }

        /// <summary>
        /// This runs asynchronously after the setter returns, so rapid toggles can complete out of
        /// order; a request that a later one cancels shows nothing.
        /// </summary>
        private async void SetOrClearUserLocation(bool showUserLocation)
        {
            // Permission is requested on every call, even when the location is being hidden.
            var hasPermission = await HasPermission();

            if (showUserLocation && hasPermission)
            {
                Geoposition position;
                try
                {
                    // A later call to GetUserLocation cancels this request, which throws
                    // OperationCanceledException here, so an outdated request shows nothing.
                    position = await GetUserLocation();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                var newPoint = position.Coordinate.Point.Position;
                var mapIcon = new MapIcon
                    {
                        Location =
                        new Geopoint(new BasicGeoposition()
                        {
                            Latitude = newPoint.Latitude,
                            Longitude = newPoint.Longitude
                        })
                    };
                mapIcon.MapStyleSheetEntry = "cytatro.home";
                // Each call with true replaces the icon; the layer is added to the collection once.
                UserLocationLayer.MapElements.Clear();
                UserLocationLayer.MapElements.Add(mapIcon);
                if (!layers.Contains(UserLocationLayer))
                {
                    layers.Add(UserLocationLayer);
                }
            }
            else
            {
                // Hiding the location empties the whole layer collection, not only the
                // user-location layer.
                UserLocationLayer.MapElements.Clear();
                layers.Clear();
            }
        }


        private void SetOrClearScrollEnabled(bool enabled)
        {
            if (enabled)  // Go back to original Interaction Mode
            {
                MapControl.ZoomInteractionMode = PrevZoomInteractionMode;
                MapControl.PanInteractionMode = PrevPanInteractionMode;
            }
            else  // Disable Interaction Mode
            {
                // The current modes are saved before they are disabled, unless they already are.
                // Enabling twice in a row restores the same saved values.
                if (MapControl.PanInteractionMode != MapPanInteractionMode.Disabled)
                {
                    PrevZoomInteractionMode = MapControl.ZoomInteractionMode;
                    PrevPanInteractionMode = MapControl.PanInteractionMode;
                }
                MapControl.ZoomInteractionMode = MapInteractionMode.Disabled;
                MapControl.PanInteractionMode = MapPanInteractionMode.Disabled;
            }
        }

        private void SetOrClearPitchEnabled(bool enabled)
        {
            if (enabled)  // Go back to original Interaction Mode
            {
                // The saved tilt mode is never updated after the constructor, so turning pitch
                // back on restores the mode the map had at construction.
                MapControl.TiltInteractionMode = PrevTiltInteractionMode;
            }
            else  // Disable Interaction Mode
            {
                MapControl.TiltInteractionMode = MapInteractionMode.Disabled;
            }
        }

        /// <summary>
        /// Only the newest location request stays active: any request still pending is cancelled
        /// and its token source disposed before a new one starts.
        /// </summary>
        private async Task<Geoposition> GetUserLocation()
        {
            if (userLocationCancellationToken != null)
            {
                userLocationCancellationToken.Cancel();
                userLocationCancellationToken.Dispose();
            }
            userLocationCancellationToken = new CancellationTokenSource();
            CancellationToken cancellationToken = userLocationCancellationToken.Token;

            Geolocator gl = new Geolocator
            {
                DesiredAccuracyInMeters = 10
            };
            Geoposition pos = await gl.GetGeopositionAsync().AsTask(cancellationToken);
            return pos;
        }

        /// <summary>
        /// Access must be requested on the main view's dispatcher. RunAsync returns once the async
        /// lambda reaches its first await, so the TaskCompletionSource is what waits for the real
        /// answer. Both Allowed and Unspecified count as permission.
        /// </summary>
        private async Task<bool> HasPermission()
        {
            var result = new TaskCompletionSource<bool>();
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                async () =>
                 {
                     GeolocationAccessStatus permissionAccessStatus = await Geolocator.RequestAccessAsync();
                     result.SetResult(permissionAccessStatus == GeolocationAccessStatus.Allowed
                         || permissionAccessStatus == GeolocationAccessStatus.Unspecified);
                 });
            return await result.Task;
        }
        /// <summary>
        /// Keeps a flag that is cleared while an element click is handled and set again 500 ms
        /// after the click finishes.
        /// </summary>
        private sealed class MapTapWorkaround
        {
            public bool Disabled { get => !allowed; }

            public void Prevent()
            {
                allowed = false;
            }

            /// <summary>
            /// Each call cancels the delay before it, so only the most recent click's 500 ms window
            /// re-enables taps: two clicks 300 ms apart keep taps blocked until 500 ms after the
            /// second. OnlyOnRanToCompletion stops cancelled delays from setting the flag.
            /// </summary>
            public void Allow()
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
                Task.Delay(500, tokenSource.Token)
                    .ContinueWith((task) =>
                    {
                        allowed = true;
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
            }

            private CancellationTokenSource tokenSource = new CancellationTokenSource();
            private bool allowed = true;
        }
    }
}
