// Stand-in for Windows.UI.Xaml.Media, Windows.UI.Xaml.Media.Imaging and Windows.UI.Xaml.Hosting: the
// map files import them but use nothing from them, so each holds one type.
namespace Windows.UI.Xaml.Media
{
    public class Brush : DependencyObject
    {
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public enum DecodePixelType
    {
        Physical = 0,
        Logical = 1,
    }
}

namespace Windows.UI.Xaml.Hosting
{
    public static class ElementCompositionPreview
    {
    }
}
