// Stand-in for Windows.UI.Core and Windows.ApplicationModel.Core: the app's one UI thread, its
// dispatcher and synchronization context, and the core window.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();

    public enum CoreDispatcherPriority
    {
        Idle = -2,
        Low = -1,
        Normal = 0,
        High = 1,
    }

    [Flags]
    public enum CoreInputDeviceTypes
    {
        None = 0,
        Touch = 1,
        Pen = 2,
        Mouse = 4,
    }

    public sealed class CoreDispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        /// <summary>
        /// Raised with every exception that escapes work on the UI thread; returns whether it was
        /// handled. An unhandled one ends the app, as on Windows.
        /// </summary>
        internal Func<Exception, bool> Unhandled;

        public bool HasThreadAccess => Thread.CurrentThread == thread;

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    agileCallback();
                }
                finally
                {
                    done.SetResult();
                }
            });
            return global::System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(_ => done.Task);
        }

        /// <summary>
        /// Work posted once the app has ended is dropped.
        /// </summary>
        internal void Post(Action action)
        {
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Runs the UI thread's loop on the calling thread until Stop.
        /// </summary>
        internal void Run()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e) when (Unhandled != null && Unhandled(e))
                {
                }
            }
        }

        /// <summary>
        /// Waits until the UI thread has nothing left to do, the work that its last work posted
        /// included.
        /// </summary>
        internal void WaitIdle()
        {
            var idle = false;
            while (!idle)
            {
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Post(() => done.SetResult(queue.Count == 0));
                idle = !done.Task.Wait(TimeSpan.FromSeconds(30)) || done.Task.Result;
            }
        }

        internal void Stop()
        {
            Post(() => queue.CompleteAdding());
        }

        private sealed class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly CoreDispatcher dispatcher;

            public DispatcherSynchronizationContext(CoreDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) => dispatcher.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (dispatcher.HasThreadAccess)
                {
                    d(state);
                }
                else
                {
                    dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => d(state)).AsTask().Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class WindowSizeChangedEventArgs
    {
        public WindowSizeChangedEventArgs(Size size) { Size = size; }
        public Size Size { get; }
        public bool Handled { get; set; }
    }

    public sealed class CoreWindow
    {
        internal CoreWindow(CoreDispatcher dispatcher) { Dispatcher = dispatcher; }

        public CoreDispatcher Dispatcher { get; }

        public event TypedEventHandler<CoreWindow, WindowSizeChangedEventArgs> SizeChanged;

        /// <summary>
        /// Ends a drag of the window's edge; here it tells the console.
        /// </summary>
        public void ReleasePointerCapture()
        {
            Stubs.HostConsole.Write(new Newtonsoft.Json.Linq.JObject { ["window"] = "pointerCaptureReleased" });
        }

        internal void RaiseSizeChanged(Size size) => SizeChanged?.Invoke(this, new WindowSizeChangedEventArgs(size));
    }
}

namespace Windows.ApplicationModel.Core
{
    using Windows.UI.Core;

    public sealed class CoreApplicationView
    {
        internal CoreApplicationView(CoreWindow window) { CoreWindow = window; }

        public CoreWindow CoreWindow { get; }

        /// <summary>
        /// Raised after the app has handled each activation, its launch included.
        /// </summary>
        public event TypedEventHandler<CoreApplicationView, IActivatedEventArgs> Activated;

        internal void RaiseActivated(IActivatedEventArgs args) => Activated?.Invoke(this, args);
    }

    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; internal set; }
    }
}
