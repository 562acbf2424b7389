// The XAML compiler's part of MainPage.xaml, written by hand: the page holds one ReactRootView.
namespace EVDERIA
{
    public sealed partial class MainPage
    {
        private global::Microsoft.ReactNative.ReactRootView reactRootView;

        private void InitializeComponent()
        {
            reactRootView = new global::Microsoft.ReactNative.ReactRootView();
            Content = reactRootView;
        }
    }
}
