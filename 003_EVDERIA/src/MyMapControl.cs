/*
 * Wraps a MapControl in a UserControl, giving the map a service token and creating a MapState. It
 * re-raises the map's element clicks as its own MapElementClick event, with the wrapper as sender.
 */
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace EVDERIA
{
    internal sealed class MyMapControl : UserControl
    {
        public MapControl mapControl;
        public MapState mapState;
        public delegate void MapEventHandler(MyMapControl sender, MapElementClickEventArgs args);
        public event MapEventHandler MapElementClick;

        public MyMapControl() {

            mapControl = new MapControl() { 
                MapServiceToken = "YOUR_MAP_SERVICE_TOKEN"
            };

            mapState = new MapState();
            mapControl.MapElementClick += Map_MapElementClick;
            this.Content = mapControl;
        }

        /// <summary>
        /// Forwards each click; the null-conditional call skips raising the event when no handler
        /// is attached.
        /// </summary>
        private void Map_MapElementClick(MapControl map, MapElementClickEventArgs args)
        {
            this.MapElementClick?.Invoke(this, args);
        }

    }
}
