/*
 * Exposes a XAML RefreshContainer to React Native as the PullToRefresh component. The container
 * shows a ScrollViewer child as its content, and a pull gesture is sent to JavaScript as a Refresh
 * event. That event is suppressed for any container whose refreshing prop is true, which is
 * tracked in one set shared by all containers of this manager.
 */
using System.Collections.Generic;
using Microsoft.ReactNative.Managed;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;

using Microsoft.ReactNative;

namespace EVDERIA
{
    /// The view manager for our PullToRefresh component.
    internal sealed class PullToRefreshManager : AttributedViewManager<RefreshContainer>, IViewManager, IViewManagerWithChildren
    {
        /// Defines the name of the NativeComponent which
        /// JavaScript requires to create the component.
        public override string Name => "PullToRefresh";

        /// <summary>
        /// The RefreshContainers this manager created whose refreshing prop is true, each view
        /// on its own.
        /// </summary>
        readonly HashSet<RefreshContainer> refreshing = new HashSet<RefreshContainer>();

        public override FrameworkElement CreateView()
        {
            var control = new RefreshContainer();
            control.RefreshRequested += OnRefreshInvoked;

            return control;
        }

        /// <summary>
        /// The index is ignored and any child that is not a ScrollViewer is dropped, so it never
        /// appears. A later ScrollViewer replaces the current content.
        /// </summary>
        public void AddView(FrameworkElement parent, UIElement child, long index)
        {
            var parentContainer = parent as RefreshContainer;
            if (parentContainer != null)
            {
                if (child is ScrollViewer)
                {
                    parentContainer.Content = child;
                }
            }
        }

        /// <summary>
        /// The container holds at most one child, so removing everything means clearing Content.
        /// </summary>
        public void RemoveAllChildren(FrameworkElement parent)
        {
            var parentContainer = parent as RefreshContainer;
            if (parentContainer != null)
            {
                parentContainer.Content = null;
            }
        }

        /// <summary>
        /// The index is ignored; any removal clears the single content child.
        /// </summary>
        public void RemoveChildAt(FrameworkElement parent, long index)
        {
            var parentContainer = parent as RefreshContainer;
            if (parentContainer != null)
            {
                parentContainer.Content = null;
            }
        }

        /// <summary>
        /// oldChild is not consulted, and newChild becomes the content without the ScrollViewer
        /// check that AddView applies.
        /// </summary>
        public void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild)
        {
            var parentContainer = parent as RefreshContainer;
            if (parentContainer != null)
            {
                parentContainer.Content = newChild;
            }
        }

        /// <summary>
        /// A pull on a container already marked refreshing sends nothing, so JavaScript is not
        /// asked to start a second refresh while one is showing.
        /// </summary>
        protected void OnRefreshInvoked(RefreshContainer refresh, object e) {
            if (!refreshing.Contains(refresh)) Refresh?.Invoke(refresh, "refresh");
        }

        /// Defines an event which uses Primitive Constant Event Handlers
        [ViewManagerExportedDirectEventTypeConstant]
        public ViewManagerEvent<RefreshContainer, string> Refresh;

        [ViewManagerProperty("refreshing")]
        public void Refreshing(RefreshContainer refresh, bool refreshing)
        {
            // Because it is a set, repeated true values store the view once, and false for a view
            // not in the set does nothing; an entry stays until refreshing is set back to false.
            if (refreshing) this.refreshing.Add(refresh); else this.refreshing.Remove(refresh);
        }
    }
}
