using Sentry;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Microsoft.ReactNative;

// The Blank Page item template is documented at https://go.microsoft.com/fwlink/?LinkId=234238

namespace EVDERIA
{
    /// <summary>
    /// An empty page that can be used on its own or navigated to within a Frame.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            this.InitializeComponent();

            // The React host belongs to App, so this page only works inside that application.
            var app = Windows.UI.Xaml.Application.Current as App;
            reactRootView.ReactNativeHost = app.Host;
            // With perspective turned off, the root view does not add a 3D projection to the React
            // content.
            reactRootView.IsPerspectiveEnabled = false;
        }
    }
}
