using System.Collections.Generic;
using Microsoft.ReactNative;
using Microsoft.ReactNative.Managed;
using Windows.Devices.Geolocation;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;
using Windows.UI.Xaml.Input;

namespace EVDERIA.Maps
{
    internal sealed class CalloutManager : AttributedViewManager<Callout>, IViewManagerWithChildren
    {
        public override string Name => "CytatroMapCallout";

        public void AddView(FrameworkElement parent, UIElement child, long index)
        {
            var parentView = parent as Callout;
            if (parentView != null)
            {
                parentView.Children.Insert((int)index, child);
            }
        }

        public void RemoveAllChildren(FrameworkElement parent)
        {
            var parentView = parent as Callout;
            if (parentView != null)
            {
                parentView.Children.Clear();
            }
        }

        public void RemoveChildAt(FrameworkElement parent, long index)
        {
            var parentView = parent as Callout;
            if (parentView != null)
            {
                parentView.Children.RemoveAt((int)index);
            }
        }

        public void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild)
        {
            var parentView = parent as Callout;
            if (parentView != null)
            {
                var index = parentView.Children.IndexOf(oldChild);
                parentView.Children.RemoveAt(index);
                parentView.Children.Insert(index, newChild);
            }
        }
    }

    public sealed class ContainerClass : Canvas
    {
        public ContainerClass()
        {
            Width = double.NaN;
        }
    }

    internal abstract class MapElementControl<T> : UserControl where T : MapElement
    {
        public abstract T Element { get; }
    }

    internal sealed partial class MapMarker : MapElementControl<MapIcon>
    {
        public Callout MarkerCallout { get; set; }
        public bool Draggable { get; set; }
        public bool hasCustomMarker;

        private readonly MapIcon icon = new MapIcon();

        private readonly ContainerClass calloutContainer = new ContainerClass();

        public override MapIcon Element => icon;
        public ContainerClass Container => calloutContainer;

        public void Click(MarkerInfo info)
        {
            MarkerClick?.Invoke(this, info);
            MarkerCallout?.ToggleCallout();
        }

        public event MapMarkerEvent MarkerClick;
        public event DragEndEvent DragEnd;

        private string selectedColor;

        public void SetColor(string color)
        {
            var hexColor = ColorUtils.ConvertColorToHex(color);
            selectedColor = hexColor;
            StyleSheet.Instance.AddStyleSheetColor(hexColor);
            Element.MapStyleSheetEntry = "cytatro." + hexColor;
        }

        public void Update()
        {
            Element.Visible = !hasCustomMarker;
        }

        public void HideCallout()
        {
            MarkerCallout?.Hide();
        }

        public bool InBounds(MarkerInfo info)
        {
            return Element.Location.Position.Latitude == info.coordinate.latitude && Element.Location.Position.Longitude == info.coordinate.longitude;
        }

        public void MarkSelected()
        {
            if (Draggable)
            {
                Element.MapStyleSheetEntry = "cytatro.selectedMarker";
            }
        }

        public void UnmarkSelected()
        {
            if (Draggable)
            {
                Element.MapStyleSheetEntry = "cytatro." + selectedColor;
            }
        }

        public void SetNewPosition(Geopoint location, Point position)
        {
            if (!Draggable) return;

            Element.Location = new Geopoint(new BasicGeoposition
            {
                Latitude = location.Position.Latitude,
                Longitude = location.Position.Longitude,
                Altitude = location.Position.Altitude
            });

            MapControl.SetLocation(Container, Element.Location);
            MapControl.SetNormalizedAnchorPoint(Container, new Point { X = 0.5, Y = 0.5 });

            var dragEvent = new MarkerDragStartEndEvent
            {
                coordinate = new LatLng
                {
                    latitude = location.Position.Latitude,
                    longitude = location.Position.Longitude,
                },
                position = new Position
                {
                    x = position.X,
                    y = position.Y
                },
                id = Element.Tag as string ?? "0",
            };
            DragEnd?.Invoke(this, dragEvent);
        }
    }

    internal sealed class MapMarkerManager : AttributedViewManager<MapMarker>, IViewManagerWithChildren
    {
        public override string Name => "CytatroMapMarker";

        public override FrameworkElement CreateView()
        {
            var marker = new MapMarker();
            marker.MarkerClick += OnMarkerClick;
            marker.DragEnd += OnDragEnd;
            return marker;
        }

        [ViewManagerExportedDirectEventTypeConstant("onPress", "onPress")]
        public ViewManagerEvent<MapMarker, MarkerInfo> press;

        [ViewManagerExportedDirectEventTypeConstant("onCalloutPress", "onCalloutPress")]
        public ViewManagerEvent<MapMarker, CalloutEvent> calloutPress;

        [ViewManagerExportedDirectEventTypeConstant("onDragEnd", "onDragEnd")]
        public ViewManagerEvent<MapMarker, MarkerDragStartEndEvent> dragEnd;

        [ViewManagerProperty("title")]
        public void Title(MapMarker marker, string title)
        {
            marker.Element.Title = title;
        }

        [ViewManagerProperty("coordinate")]
        public void Coordinate(MapMarker marker, IReadOnlyDictionary<string, JSValue> coordinate)
        {
            double latitude = coordinate["latitude"].AsDouble();
            double longitude = coordinate["longitude"].AsDouble();

            marker.Element.Location = new Geopoint(new BasicGeoposition { Latitude = latitude, Longitude = longitude, Altitude = 0 }, AltitudeReferenceSystem.Terrain);
        }

        [ViewManagerProperty("identifier")]
        public void Identifier(MapMarker marker, string identifier)
        {
            marker.Element.Tag = identifier;
        }

        [ViewManagerProperty("pinColor")]
        public void PinColor(MapMarker marker, string color)
        {
            marker.SetColor(color);
        }

        [ViewManagerProperty("draggable")]
        public void Draggable(MapMarker marker, bool draggable)
        {
            marker.Draggable = draggable;
        }

        private void OnMarkerClick(MapMarker marker, MarkerInfo info)
        {
            info.id = marker.Element.Tag?.ToString() ?? "";
            press?.Invoke(marker, info);
        }

        private void OnDragEnd(MapMarker marker, MarkerDragStartEndEvent info)
        {
            dragEnd?.Invoke(marker, info);
        }

        private void HandleCalloutPress(MapMarker marker)
        {
            if (calloutPress != null)
            {
                var geopoint = marker.Element.Location;
                var calloutEvent = new CalloutEvent
                {
                    coordinate = new LatLng { latitude = geopoint.Position.Latitude, longitude = geopoint.Position.Longitude },
                };
                calloutPress.Invoke(marker, calloutEvent);
            }
        }

        public void AddView(FrameworkElement parent, UIElement child, long index)
        {
            var marker = parent as MapMarker;
            if (marker != null)
            {
                var callout = child as Callout;
                if (callout != null)
                {
                    callout.ParentHeight = marker.Container.ActualHeight;
                    callout.ParentWidth = marker.Container.ActualWidth;
                    callout.ParentPosition = marker.Container.ActualOffset;
                    marker.MarkerCallout = callout;
                    callout.CalloutPress += () =>
                    {
                        HandleCalloutPress(marker);
                    };
                }
                else
                {
                    marker.hasCustomMarker = true;
                    var element = child as FrameworkElement;
                    if (element != null)
                    {
                        element.Tapped += (sender, e) =>
                        {
                            var info = new MarkerInfo
                            {
                                coordinate = new LatLng
                                {
                                    latitude = marker.Element.Location.Position.Latitude,
                                    longitude = marker.Element.Location.Position.Longitude,
                                },
                            };
                            OnMarkerClick(marker, info);
                        };
                    }
                }
                marker.Container.Children.Insert((int)index, child);
                marker.Update();
            }
        }

        public void RemoveAllChildren(FrameworkElement parent)
        {
            var marker = parent as MapMarker;
            if (marker != null)
            {
                marker.Container.Children.Clear();
                marker.hasCustomMarker = false;
                marker.Update();
            }
        }

        public void RemoveChildAt(FrameworkElement parent, long index)
        {
            var marker = parent as MapMarker;
            if (marker != null)
            {
                marker.Container.Children.RemoveAt((int)index);
                if (marker.Container.Children.Count == 0)
                {
                    marker.hasCustomMarker = false;
                }
                marker.Update();
            }
        }

        public void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild)
        {
            var marker = parent as MapMarker;
            if (marker != null)
            {
                var index = marker.Container.Children.IndexOf(oldChild);
                marker.Container.Children.RemoveAt(index);
                marker.Container.Children.Insert(index, newChild);
            }
        }
    }
}
