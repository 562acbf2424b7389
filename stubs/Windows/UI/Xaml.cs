// Stand-in for the XAML element tree (Windows.UI.Xaml): elements keep their state; a person's tap
// or press typed on the console reaches the element the host finds by its React tag.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json.Linq;
using Windows.UI.Core;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs
    {
    }

    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1,
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyObject
    {
        /// <summary>
        /// The dispatcher of the UI thread the object was created on.
        /// </summary>
        public CoreDispatcher Dispatcher { get; } = Windows.ApplicationModel.Core.CoreApplication.MainView?.CoreWindow.Dispatcher;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public bool IsTapEnabled { get; set; } = true;
        public Vector3 ActualOffset { get; internal set; }

        public event TappedEventHandler Tapped;
        public event PointerEventHandler PointerPressed;

        /// <summary>
        /// The elements below this one that a person's input can reach.
        /// </summary>
        internal virtual IEnumerable<UIElement> InputChildren => Enumerable.Empty<UIElement>();

        /// <summary>
        /// Raises the event a person's input of that kind would raise here; false when this
        /// element has nothing that listens for it.
        /// </summary>
        internal virtual bool OnInput(string input, JObject message)
        {
            switch (input)
            {
                case "tap" when Tapped != null:
                    Tapped(this, new TappedRoutedEventArgs());
                    return true;
                case "press" when PointerPressed != null:
                    PointerPressed(this, new PointerRoutedEventArgs());
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Depth first: this element, then the ones below it. A collapsed element, and all below
        /// it, takes no input.
        /// </summary>
        internal bool RaiseInput(string input, JObject message)
        {
            return Visibility == Visibility.Visible && (OnInput(input, message) || InputChildren.ToList().Any(child => child != null && child.RaiseInput(input, message)));
        }

        /// <summary>
        /// Called once the element is shown in the window.
        /// </summary>
        internal virtual void OnLoaded()
        {
            foreach (var child in InputChildren.ToList())
            {
                child?.OnLoaded();
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }

        public event RoutedEventHandler Loaded;

        internal override void OnLoaded()
        {
            base.OnLoaded();
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
    }
}

namespace Windows.UI.Xaml.Input
{
    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);
    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> InputChildren => new[] { Content };
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }

        internal override IEnumerable<UIElement> InputChildren => new[] { Content as UIElement };
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();

        internal override IEnumerable<UIElement> InputChildren => Children;
    }

    public class Canvas : Panel
    {
    }

    public sealed class Image : FrameworkElement
    {
    }

    public class Page : UserControl
    {
    }

    public sealed class Frame : ContentControl
    {
        public bool Navigate(Type sourcePageType, object parameter)
        {
            Content = Activator.CreateInstance(sourcePageType);
            return true;
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    /// <summary>
    /// MainPage.xaml.cs imports this namespace and uses nothing from it.
    /// </summary>
    public enum NavigationMode
    {
        New,
    }
}
