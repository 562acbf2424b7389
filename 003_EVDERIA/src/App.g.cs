// The XAML compiler's part of App.xaml, written by hand: App.xaml declares no resources.
namespace EVDERIA
{
    public sealed partial class App
    {
        private void InitializeComponent()
        {
        }
    }

    public static class Program
    {
        static void Main(string[] args)
        {
            global::Windows.UI.Xaml.Application.Start((p) => new App());
        }
    }
}
