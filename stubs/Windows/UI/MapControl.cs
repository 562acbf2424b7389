// Stand-in for Windows.UI.Xaml.Controls.Maps: the map control keeps its view (centre and zoom level
// on a Web Mercator map the size of the window) and its elements; a person's tap, hold or element
// click typed on the console at a map point raises the event Windows would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Devices.Geolocation;
using Windows.Foundation;
using Windows.Services.Maps;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Controls.Maps
{
    public enum MapStyle
    {
        None = 0,
        Road = 1,
        Aerial = 2,
        AerialWithRoads = 3,
        Terrain = 4,
    }

    public enum MapInteractionMode
    {
        Auto = 0,
        Disabled = 1,
    }

    public enum MapPanInteractionMode
    {
        Auto = 0,
        Disabled = 1,
    }

    public enum MapAnimationKind
    {
        Default = 0,
        None = 1,
    }

    public enum MapLoadingStatus
    {
        Loading = 0,
        Loaded = 1,
    }

    public enum MapVisibleRegionKind
    {
        Full = 1,
    }

    public class MapElement : DependencyObject
    {
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        public string MapStyleSheetEntry { get; set; }
    }

    public sealed class MapIcon : MapElement
    {
        public Geopoint Location { get; set; }
        public string Title { get; set; }
        public RandomAccessStreamReference Image { get; set; }
        public Point NormalizedAnchorPoint { get; set; }
    }

    public sealed class MapPolygon : MapElement
    {
        public Geopath Path { get; set; }
        public Color StrokeColor { get; set; }
        public Color FillColor { get; set; }
        public double StrokeThickness { get; set; }
        public bool StrokeDashed { get; set; }
    }

    public sealed class MapPolyline : MapElement
    {
        public Geopath Path { get; set; }
        public Color StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
        public bool StrokeDashed { get; set; }
    }

    public class MapLayer : DependencyObject
    {
    }

    public sealed class MapElementsLayer : MapLayer
    {
        public IList<MapElement> MapElements { get; } = new List<MapElement>();
    }

    public sealed class MapRouteView : DependencyObject
    {
        public MapRouteView(MapRoute route) { Route = route; }
        public MapRoute Route { get; }
        public Color RouteColor { get; set; }
        public Color OutlineColor { get; set; }
    }

    public sealed class MapScene
    {
        private MapScene(GeoboundingBox bounds) { Bounds = bounds; }

        internal GeoboundingBox Bounds { get; }

        /// <summary>
        /// The view that shows every location; throws for none.
        /// </summary>
        public static MapScene CreateFromLocations(IEnumerable<Geopoint> locations)
        {
            var positions = locations.Select(location => location.Position).ToList();
            return new MapScene(new GeoboundingBox(
                new BasicGeoposition { Latitude = positions.Max(p => p.Latitude), Longitude = positions.Min(p => p.Longitude) },
                new BasicGeoposition { Latitude = positions.Min(p => p.Latitude), Longitude = positions.Max(p => p.Longitude) }));
        }
    }

    /// <summary>
    /// A style sheet's JSON; combining sheets merges them, later entries over earlier ones.
    /// </summary>
    public sealed class MapStyleSheet
    {
        private readonly JObject json;

        private MapStyleSheet(JObject json) { this.json = json; }

        public static MapStyleSheet ParseFromJson(string styleAsJson) => new MapStyleSheet(JObject.Parse(styleAsJson));

        public static MapStyleSheet Combine(IEnumerable<MapStyleSheet> styleSheets)
        {
            var json = new JObject();
            foreach (var sheet in styleSheets)
            {
                json.Merge(sheet.json);
            }
            return new MapStyleSheet(json);
        }
    }

    public sealed class MapInputEventArgs
    {
        public Geopoint Location { get; internal set; }
        public Point Position { get; internal set; }
    }

    public sealed class MapElementClickEventArgs
    {
        public IList<MapElement> MapElements { get; internal set; }
        public Geopoint Location { get; internal set; }
        public Point Position { get; internal set; }
    }

    public sealed class MapControl : FrameworkElement
    {
        private Geopoint center = new Geopoint(new BasicGeoposition());

        public MapControl()
        {
            // The map fills the window; without one, it takes the app's minimum size.
            var bounds = Window.Current?.Bounds ?? new Rect(0, 0, 800, 600);
            ActualWidth = bounds.Width;
            ActualHeight = bounds.Height;
        }

        public string MapServiceToken { get; set; }
        /// <summary>
        /// Only the view methods change ZoomLevel here; in Windows the property has a public
        /// setter.
        /// </summary>
        public double ZoomLevel { get; private set; } = 1;
        /// <summary>
        /// Always 0 and read-only here; Windows lets Heading be set to turn the map.
        /// </summary>
        public double Heading { get; }
        public double Pitch { get; }
        public MapStyle Style { get; set; } = MapStyle.Road;
        public MapStyleSheet StyleSheet { get; set; } = MapStyleSheet.ParseFromJson("{\"version\": \"1.*\"}");
        public IList<MapLayer> Layers { get; set; } = new List<MapLayer>();
        public IList<MapElement> MapElements { get; } = new List<MapElement>();
        public IList<MapRouteView> Routes { get; } = new List<MapRouteView>();
        public IList<DependencyObject> Children { get; } = new List<DependencyObject>();
        public Thickness ViewPadding { get; set; }
        public MapLoadingStatus LoadingStatus { get; private set; }
        public MapInteractionMode ZoomInteractionMode { get; set; }
        public MapPanInteractionMode PanInteractionMode { get; set; }
        public MapInteractionMode TiltInteractionMode { get; set; }

        public Geopoint Center
        {
            get => center;
            set => SetView(value, ZoomLevel);
        }

        public event TypedEventHandler<MapControl, MapElementClickEventArgs> MapElementClick;
        public event TypedEventHandler<MapControl, object> LoadingStatusChanged;
        public event TypedEventHandler<MapControl, MapInputEventArgs> MapTapped;
        public event TypedEventHandler<MapControl, MapInputEventArgs> MapHolding;
        public event TypedEventHandler<MapControl, object> CenterChanged;
        public event TypedEventHandler<MapControl, object> ZoomLevelChanged;
#pragma warning disable CS0067 // Nothing here turns or tilts the map.
        public event TypedEventHandler<MapControl, object> HeadingChanged;
        public event TypedEventHandler<MapControl, object> PitchChanged;
#pragma warning restore CS0067

        internal override IEnumerable<UIElement> InputChildren => Children.OfType<UIElement>();

        /// <summary>
        /// Places a XAML child at a map location: the renderer's work, which nothing here shows.
        /// </summary>
        public static void SetLocation(DependencyObject element, Geopoint value)
        {
        }

        /// <summary>
        /// Empty here; in Windows this sets the child's NormalizedAnchorPoint attached property,
        /// which places the child relative to its location.
        /// </summary>
        public static void SetNormalizedAnchorPoint(DependencyObject element, Point value)
        {
        }

        public IAsyncOperation<bool> TrySetSceneAsync(MapScene scene) => TrySetSceneAsync(scene, MapAnimationKind.Default);

        public IAsyncOperation<bool> TrySetSceneAsync(MapScene scene, MapAnimationKind animationKind) => TrySetViewBoundsAsync(scene.Bounds, null, animationKind);

        /// <summary>
        /// Centres the box and zooms (1 to 20) so it fits the map less its padding and the margin.
        /// </summary>
        public IAsyncOperation<bool> TrySetViewBoundsAsync(GeoboundingBox bounds, Thickness? margin, MapAnimationKind animation)
        {
            var margins = new[] { ViewPadding, margin ?? new Thickness() };
            var width = (bounds.SoutheastCorner.Longitude - bounds.NorthwestCorner.Longitude) * Math.PI / 180;
            var height = Mercator(bounds.NorthwestCorner.Latitude) - Mercator(bounds.SoutheastCorner.Latitude);
            var pixelsPerRadian = Math.Min((ActualWidth - margins.Sum(m => m.Left + m.Right)) / width, (ActualHeight - margins.Sum(m => m.Top + m.Bottom)) / height);
            SetView(new Geopoint(new BasicGeoposition
            {
                Latitude = (bounds.NorthwestCorner.Latitude + bounds.SoutheastCorner.Latitude) / 2,
                Longitude = (bounds.NorthwestCorner.Longitude + bounds.SoutheastCorner.Longitude) / 2,
            }), Math.Clamp(Math.Log2(pixelsPerRadian * Math.PI / 128), 1, 20));
            // The animation argument is ignored and the operation completes with true at once; in
            // Windows the change can be animated.
            return new TaskOperation<bool>(Task.FromResult(true));
        }

        /// <summary>
        /// The corners of the view, northwest first, clockwise.
        /// </summary>
        public Geopath GetVisibleRegion(MapVisibleRegionKind region)
        {
            var radiansPerPixel = Math.PI / 128 / Math.Pow(2, ZoomLevel);
            BasicGeoposition Corner(double right, double up) => new BasicGeoposition
            {
                Latitude = (2 * Math.Atan(Math.Exp(Mercator(center.Position.Latitude) + up * ActualHeight / 2 * radiansPerPixel)) - Math.PI / 2) * 180 / Math.PI,
                Longitude = center.Position.Longitude + right * ActualWidth / 2 * radiansPerPixel * 180 / Math.PI,
            };
            return new Geopath(new[] { Corner(-1, 1), Corner(1, 1), Corner(1, -1), Corner(-1, -1) });
        }

        internal override void OnLoaded()
        {
            base.OnLoaded();
            if (LoadingStatus != MapLoadingStatus.Loaded)
            {
                // Loaded is reached as soon as the control loads; Windows fetches map data first
                // and can report other states on the way.
                LoadingStatus = MapLoadingStatus.Loaded;
                LoadingStatusChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// "tap", "hold" and "elementClick" at the message's latitude, longitude, x and y. An
        /// element click reaches the shown icons at that point and the polygons holding it,
        /// topmost first; with none there, there is nothing to click.
        /// </summary>
        internal override bool OnInput(string input, JObject message)
        {
            var location = new Geopoint(new BasicGeoposition { Latitude = message.Value<double>("latitude"), Longitude = message.Value<double>("longitude") });
            var position = new Point(message.Value<double>("x"), message.Value<double>("y"));
            switch (input)
            {
                case "tap" when MapTapped != null:
                    MapTapped(this, new MapInputEventArgs { Location = location, Position = position });
                    return true;
                case "hold" when MapHolding != null:
                    MapHolding(this, new MapInputEventArgs { Location = location, Position = position });
                    return true;
                case "elementClick":
                    var elements = MapElements.Where(element => element.Visible && IsAt(element, location.Position)).Reverse().ToList();
                    if (elements.Count == 0 || MapElementClick == null)
                    {
                        return false;
                    }
                    MapElementClick(this, new MapElementClickEventArgs { MapElements = elements, Location = location, Position = position });
                    return true;
            }
            return base.OnInput(input, message);
        }

        private static double Mercator(double latitude) => Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360));

        private static bool IsAt(MapElement element, BasicGeoposition point)
        {
            switch (element)
            {
                // An icon is hit only at exactly its location; Windows hit-tests the icon's drawn
                // image, so points near it hit it too.
                case MapIcon icon when icon.Location != null:
                    return icon.Location.Position.Latitude == point.Latitude && icon.Location.Position.Longitude == point.Longitude;
                case MapPolygon polygon when polygon.Path != null:
                    // A ray from the point eastward crosses the outline an odd number of times.
                    var corners = polygon.Path.Positions;
                    var inside = false;
                    for (int i = 0, j = corners.Count - 1; i < corners.Count; j = i++)
                    {
                        if ((corners[i].Latitude > point.Latitude) != (corners[j].Latitude > point.Latitude)
                            && point.Longitude < corners[i].Longitude + (point.Latitude - corners[i].Latitude) * (corners[j].Longitude - corners[i].Longitude) / (corners[j].Latitude - corners[i].Latitude))
                        {
                            inside = !inside;
                        }
                    }
                    return inside;
            }
            // Polylines never count as clicked here, though Windows raises MapElementClick for
            // them too.
            return false;
        }

        private void SetView(Geopoint newCenter, double zoomLevel)
        {
            var moved = !newCenter.Position.Equals(center.Position);
            var zoomed = zoomLevel != ZoomLevel;
            center = newCenter;
            ZoomLevel = zoomLevel;
            if (moved)
            {
                CenterChanged?.Invoke(this, null);
            }
            if (zoomed)
            {
                ZoomLevelChanged?.Invoke(this, null);
            }
        }
    }
}
