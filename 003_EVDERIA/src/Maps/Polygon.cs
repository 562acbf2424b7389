/*
 * Exposes a map polygon to React Native. The manager creates a wrapper control that owns a visible
 * MapPolygon, and each prop setter writes onto that element's path, stroke, fill or tag. Clicks go
 * through two steps: OnNext raises PolygonClick only for the polygon whose Tag matches the
 * incoming id, and the manager, subscribed when the view is created, fills the id from the Tag and
 * sends onPress only while tapping is enabled. Both color setters also register their color with
 * the shared StyleSheet singleton.
 */
using CommunityToolkit.WinUI.Helpers;
using Microsoft.ReactNative.Managed;
using System.Collections.Generic;
using Windows.Devices.Geolocation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed partial class Polygon : MapElementControl<MapPolygon>
    {
        private MapPolygon polygon;
        public event MapPolygonEvent PolygonClick;

        public sealed override MapPolygon Element => polygon;

        /// <summary>
        /// Raises PolygonClick only when the id in info equals the id stored in the element's Tag
        /// by the nativeID setter; any other info is ignored.
        /// </summary>
        public void OnNext(PolygonInfo info)
        {
            if ((string)Element.Tag == info.id)
            {
                PolygonClick?.Invoke(this, info);
            }
        }

        public Polygon()
        {
            polygon = new MapPolygon
            {
                Visible = true
            };
        }
    }

    internal sealed class PolygonManager : AttributedViewManager<Polygon>
    {
        public sealed override string Name => "CytatroMapPolygon";
        [ViewManagerExportedDirectEventTypeConstant("onPress", "onPress")]
        public ViewManagerEvent<Polygon, PolygonInfo> press = null;

        public sealed override FrameworkElement CreateView()
        {
            Polygon polygon = new Polygon();
            // This subscription routes every PolygonClick from this view into OnPolygonClick,
            // which turns it into the onPress event.
            polygon.PolygonClick += OnPolygonClick;
            return polygon;
        }

        [ViewManagerProperty("coordinates")]
        public void Coordinates(Polygon polygon, IReadOnlyList<JSValue> coordinates)
        {
            // An empty list returns early, so the previous path stays in place rather than being
            // cleared.
            if (coordinates.Count == 0) { return; }

            List<BasicGeoposition> positions = new List<BasicGeoposition>();
            foreach (JSValue coordinate in coordinates)
            {
                // Each entry is read as an object with latitude and longitude fields, kept in the
                // order given.
                positions.Add(new BasicGeoposition { Latitude = coordinate["latitude"].AsDouble(),
                                                     Longitude = coordinate["longitude"].AsDouble() });
            }

            polygon.Element.Path = new Geopath(positions);
        }

        [ViewManagerProperty("nativeID")]
        public void NativeID(Polygon polygon, string nativeID)
        {
            // The Tag serves as the polygon's id: OnNext matches against it and OnPolygonClick
            // copies it into the event payload.
            polygon.Element.Tag = nativeID;
        }

        [ViewManagerProperty("strokeWidth")]
        public void StrokeWidth(Polygon polygon, double thickness) =>
            polygon.Element.StrokeThickness = thickness;

        [ViewManagerProperty("strokeColor")]
        public void StrokeColor(Polygon polygon, string colorString)
        {
            AddColorToStyleSheet(colorString);

            Color color = ColorHelper.ToColor(colorString);
            polygon.Element.StrokeColor = color;
        }

        [ViewManagerProperty("fillColor")]
        public void FillColor(Polygon polygon, string colorString)
        {
            AddColorToStyleSheet(colorString);

            Color color = ColorUtils.ConvertStringToColor(colorString);
            polygon.Element.FillColor = color;
        }

        [ViewManagerProperty("lineDashPattern")]
        public void LineDashPattern(Polygon polygon, IReadOnlyList<JSValue>? pattern)
        {
            // Only the presence of a pattern matters: its values are never read, and a null
            // pattern does not turn dashing back off.
            if (pattern != null) { polygon.Element.StrokeDashed = true; }
        }

        [ViewManagerProperty("tappable")]
        public void SetTappable(Polygon polygon, bool tappable) =>
            polygon.IsTapEnabled = tappable;

        public void OnPolygonClick(Polygon polygon, PolygonInfo info)
        {
            // Replaces the id with the Tag text, or with an empty string when no Tag is set,
            // before the event is sent.
            info.id = polygon.Element.Tag?.ToString() ?? "";
            // Once the tappable prop sets IsTapEnabled to false, clicks stop here and onPress is
            // not raised.
            if (polygon.IsTapEnabled)
            {
                press?.Invoke(polygon, info);
            }
        }

        private void AddColorToStyleSheet(string color)
        {
            // Converts to hex before registering, so the style sheet's duplicate check compares
            // hex strings.
            string newColor = ColorUtils.ConvertColorToHex(color);
            StyleSheet.Instance.AddStyleSheetColor(newColor);
        }
    }
}
