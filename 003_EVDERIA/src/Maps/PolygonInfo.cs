/*
 * Event payload carrying the id of a clicked map polygon.
 */
using Microsoft.ReactNative.Managed;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed class PolygonInfo
    {
        public string id;
    }
}
