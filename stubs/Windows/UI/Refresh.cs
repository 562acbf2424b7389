// Stand-in for the refresh container and scroll viewer (Windows.UI.Xaml.Controls): a pull typed on
// the console raises RefreshRequested.
using Newtonsoft.Json.Linq;
using Windows.Foundation;

namespace Windows.UI.Xaml.Controls
{
    public sealed class RefreshRequestedEventArgs
    {
        /// <summary>
        /// Windows gives these args GetDeferral to hold the refresh open; here they have no
        /// members.
        /// </summary>
        internal RefreshRequestedEventArgs() { }
    }

    public sealed class RefreshContainer : ContentControl
    {
        public event TypedEventHandler<RefreshContainer, RefreshRequestedEventArgs> RefreshRequested;

        internal override bool OnInput(string input, JObject message)
        {
            if (input != "pull" || RefreshRequested == null)
            {
                return base.OnInput(input, message);
            }
            RefreshRequested(this, new RefreshRequestedEventArgs());
            return true;
        }
    }

    public sealed class ScrollViewer : ContentControl
    {
    }
}

namespace Windows.UI.Xaml.Data
{
    public enum BindingMode
    {
        OneWay = 1,
    }
}
