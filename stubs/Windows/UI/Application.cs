// Stand-in for the UWP app model: Application and its start, Window, ApplicationView, activation
// and suspending. Start runs the app's UI thread on the calling thread, as Windows does.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);
    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public sealed class ApplicationInitializationCallbackParams
    {
    }

    public sealed class UnhandledExceptionEventArgs
    {
        internal UnhandledExceptionEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public string Message => Exception.Message;
        public bool Handled { get; set; }
    }

    public sealed class WindowCreatedEventArgs
    {
        internal WindowCreatedEventArgs(Window window) { Window = window; }
        public Window Window { get; }
    }

    public sealed class Window
    {
        internal Window(CoreWindow coreWindow, Rect bounds)
        {
            CoreWindow = coreWindow;
            Bounds = bounds;
        }

        public static Window Current { get; private set; }

        public UIElement Content { get; set; }
        public Rect Bounds { get; internal set; }
        public CoreWindow CoreWindow { get; }

        /// <summary>
        /// Does nothing here, while the real Activate shows the window and brings it to the
        /// foreground.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// The window's first size comes from the setting EVDERIA_WINDOW ("width x height"),
        /// 1024 by 768 when unset.
        /// </summary>
        internal static Window Create(CoreDispatcher dispatcher)
        {
            var size = (Environment.GetEnvironmentVariable("EVDERIA_WINDOW") ?? "1024x768").Split('x');
            Current = new Window(new CoreWindow(dispatcher), new Rect(0, 0, double.Parse(size[0]), double.Parse(size[1])));
            return Current;
        }

        /// <summary>
        /// A person drags the window to a new size.
        /// </summary>
        internal void Resize(Size size)
        {
            Bounds = new Rect(0, 0, size.Width, size.Height);
            CoreWindow.RaiseSizeChanged(size);
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event SuspendingEventHandler Suspending;
        public event UnhandledExceptionEventHandler UnhandledException;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        protected virtual void OnActivated(IActivatedEventArgs args)
        {
        }

        protected virtual void OnWindowCreated(WindowCreatedEventArgs args)
        {
        }

        /// <summary>
        /// Starts the app: its UI thread runs here until the host's console has ended and the app
        /// has suspended. The setting EVDERIA_LAUNCH_TOAST (a toast's arguments) launches it by
        /// that toast instead of normally.
        /// </summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            HostConsole.Reset();
            var dispatcher = new CoreDispatcher();
            var window = Window.Create(dispatcher);
            CoreApplication.MainView = new CoreApplicationView(window.CoreWindow);
            dispatcher.Unhandled = exception =>
            {
                var args = new UnhandledExceptionEventArgs(exception);
                Current?.UnhandledException?.Invoke(Current, args);
                return args.Handled;
            };
            HostConsole.On("resize", message => window.Resize(new Size((double)message["width"], (double)message["height"])));
            HostConsole.On("toast", message => Current.Activate(new ToastNotificationActivatedEventArgs((string)message["arguments"], ApplicationExecutionState.Running)));
            dispatcher.Post(() =>
            {
                callback(new ApplicationInitializationCallbackParams());
                Current.OnWindowCreated(new WindowCreatedEventArgs(window));
                var toast = Environment.GetEnvironmentVariable("EVDERIA_LAUNCH_TOAST");
                Current.Activate(toast != null ? new ToastNotificationActivatedEventArgs(toast, ApplicationExecutionState.NotRunning) : new LaunchActivatedEventArgs());
            });
            dispatcher.Run();
        }

        private void Activate(IActivatedEventArgs args)
        {
            if (args is LaunchActivatedEventArgs launch)
            {
                OnLaunched(launch);
            }
            else
            {
                OnActivated(args);
            }
            CoreApplication.MainView.RaiseActivated(args);
        }

        /// <summary>
        /// Raises Suspending on the UI thread; done when every deferral taken is complete.
        /// </summary>
        internal Task Suspend()
        {
            var operation = new SuspendingOperation();
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                var deferral = operation.GetDeferral();
                Suspending?.Invoke(this, new SuspendingEventArgs(operation));
                deferral.Complete();
            });
            return operation.Done;
        }
    }
}

namespace Windows.ApplicationModel
{
    public sealed class SuspendingEventArgs
    {
        internal SuspendingEventArgs(SuspendingOperation operation) { SuspendingOperation = operation; }
        public SuspendingOperation SuspendingOperation { get; }
    }

    public sealed class SuspendingOperation
    {
        private readonly TaskCompletionSource done = new TaskCompletionSource();
        private int deferrals;

        internal Task Done => done.Task;

        public SuspendingDeferral GetDeferral()
        {
            deferrals++;
            return new SuspendingDeferral(this);
        }

        internal void Complete()
        {
            if (--deferrals == 0)
            {
                done.TrySetResult();
            }
        }
    }

    public sealed class SuspendingDeferral
    {
        private readonly SuspendingOperation operation;
        private bool completed;

        internal SuspendingDeferral(SuspendingOperation operation) { this.operation = operation; }

        public void Complete()
        {
            if (!completed)
            {
                completed = true;
                operation.Complete();
            }
        }
    }
}

namespace Windows.ApplicationModel.Activation
{
    public enum ApplicationExecutionState
    {
        NotRunning,
        Running,
        Suspended,
        Terminated,
        ClosedByUser,
    }

    public enum ActivationKind
    {
        Launch = 0,
        ToastNotification = 1010,
    }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
        ApplicationExecutionState PreviousExecutionState { get; }
    }

    public sealed class LaunchActivatedEventArgs : IActivatedEventArgs
    {
        public ActivationKind Kind => ActivationKind.Launch;
        /// <summary>
        /// Always NotRunning, and Arguments is always empty, while the real launch arguments report
        /// the app's previous state and the arguments it was launched with.
        /// </summary>
        public ApplicationExecutionState PreviousExecutionState => ApplicationExecutionState.NotRunning;
        public string Arguments => "";
    }

    public sealed class ToastNotificationActivatedEventArgs : IActivatedEventArgs
    {
        internal ToastNotificationActivatedEventArgs(string argument, ApplicationExecutionState previousExecutionState)
        {
            Argument = argument;
            PreviousExecutionState = previousExecutionState;
        }

        public ActivationKind Kind => ActivationKind.ToastNotification;
        public ApplicationExecutionState PreviousExecutionState { get; }
        public string Argument { get; }
    }
}

namespace Windows.UI.ViewManagement
{
    public sealed class ApplicationViewTitleBar
    {
        private Color? backgroundColor;
        private Color? buttonBackgroundColor;

        public Color? BackgroundColor
        {
            get => backgroundColor;
            set => Show(nameof(BackgroundColor), backgroundColor = value);
        }

        public Color? ButtonBackgroundColor
        {
            get => buttonBackgroundColor;
            set => Show(nameof(ButtonBackgroundColor), buttonBackgroundColor = value);
        }

        private static void Show(string name, Color? color) => HostConsole.Write(new JObject { ["titleBar"] = new JObject { [name] = color?.ToString() } });
    }

    public sealed class ApplicationView
    {
        private static readonly ApplicationView view = new ApplicationView();

        public ApplicationViewTitleBar TitleBar { get; } = new ApplicationViewTitleBar();

        public static ApplicationView GetForCurrentView() => view;

        /// <summary>
        /// The window takes the size asked for; the person sees it on the console.
        /// </summary>
        public bool TryResizeView(Size value)
        {
            // Sets the bounds without raising SizeChanged and never refuses, unlike the real
            // method, which may return false and raises SizeChanged when the window does change;
            // here only Window.Resize raises it.
            Xaml.Window.Current.Bounds = new Rect(0, 0, value.Width, value.Height);
            HostConsole.Write(new JObject { ["window"] = new JObject { ["width"] = value.Width, ["height"] = value.Height } });
            return true;
        }
    }
}
