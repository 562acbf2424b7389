/*
 * A canvas that shows or hides itself from one boolean flag: ToggleCallout flips the flag, Hide
 * clears it, and both then copy it to Visibility as Visible or Collapsed. A pointer press routed
 * to HandleCalloutPress is passed on to the CalloutPress delegate. The parent position and size
 * are plain settable values.
 */
using System.Numerics;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Input;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Xaml.Hosting;
using Windows.Foundation;
using CommunityToolkit.WinUI.Helpers;

namespace EVDERIA.Maps
{
    internal sealed partial class Callout : Canvas
    {
        private bool shouldShow = false;

        public Vector3 ParentPosition { get; set; }
        public double ParentWidth { get; set; }
        public double ParentHeight { get; set; }

        public CalloutPressEvent CalloutPress;

        public void ToggleCallout()
        {
            shouldShow = !shouldShow;
            UpdateVisibility();
        }

        public void Hide()
        {
            shouldShow = false;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            this.Visibility = shouldShow ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void HandleCalloutPress(object sender, PointerRoutedEventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            var handler = CalloutPress;
            handler?.Invoke();
        }
    }
}
