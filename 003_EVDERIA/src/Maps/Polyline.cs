/*
 * Exposes a map polyline to React Native. The manager creates a wrapper control that owns a
 * visible MapPolyline, and each prop setter writes directly onto that element. Unlike the polygon
 * manager, it raises no events and registers no colors with the shared StyleSheet.
 */
using Microsoft.ReactNative.Managed;
using System.Collections.Generic;
using Windows.Devices.Geolocation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed class Polyline : MapElementControl<MapPolyline>
    {
        private MapPolyline polyline;

        public sealed override MapPolyline Element => polyline;

        public Polyline() =>
            polyline = new MapPolyline
            {
                Visible = true
            };
    }

    internal sealed class PolylineManager : AttributedViewManager<Polyline>
    {
        public sealed override string Name => "CytatroMapPolyline";

        public sealed override FrameworkElement CreateView() => new Polyline();

        [ViewManagerProperty("coordinates")]
        public void Coordinates(Polyline polyline, IReadOnlyList<JSValue> coordinates)
        {
            // An empty list returns early and leaves the previous path unchanged.
            if (coordinates.Count == 0) { return; }

            List<BasicGeoposition> positions = new List<BasicGeoposition>();
            foreach (JSValue coordinate in coordinates)
            {
                // Points are added in the order received, and that order is the order the line is
                // drawn through.
                positions.Add(new BasicGeoposition { Latitude = coordinate["latitude"].AsDouble(),
                                                     Longitude = coordinate["longitude"].AsDouble() });
            }

            polyline.Element.Path = new Geopath(positions);
        }

        [ViewManagerProperty("strokeColor")]
        public void StrokeColor(Polyline polyline, string colorString)
        {
            Color color = ColorUtils.ConvertStringToColor(colorString);
            polyline.Element.StrokeColor = color;
        }

        [ViewManagerProperty("strokeWidth")]
        public void StrokeWidth(Polyline polyline, double thickness) =>
            polyline.Element.StrokeThickness = thickness;

        [ViewManagerProperty("lineDashPattern")]
        public void LineDashPattern(Polyline polyline, IReadOnlyList<JSValue>? pattern)
        {
            // A non-null pattern only turns dashing on; its values are ignored, and null leaves
            // StrokeDashed as it was.
            if (pattern != null) { polyline.Element.StrokeDashed = true; }
        }
    }
}
