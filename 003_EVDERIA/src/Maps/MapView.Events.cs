/*
 * Callback signatures a map view raises: element clicks, loading status (whose handler returns a
 * Task), taps, and region changes carrying the new viewport.
 */
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed partial class MapView
    {
        public delegate void MapElementEventHandler(MapView sender, MapElementClickEventArgs args);
        public delegate Task MapLoadingStatusHandler(MapView sender, object args);
        public delegate void MapTappedHandler(MapView sender, MapInputEventArgs args);
        public delegate void MapRegionChangedHandler(MapView sender, MapViewPort args);
    }
}
