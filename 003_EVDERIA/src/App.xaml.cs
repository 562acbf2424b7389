/*
 * Hosts a React Native app in a UWP window and reports crashes to Sentry. The constructor
 * initializes Sentry, registers the native package providers with the React host and hooks the
 * suspension and exception events. Launch and activation then navigate the root frame to MainPage.
 * Each created window gets a size-changed handler that pushes the view back up to an 800 by 600
 * floor. Both exception handlers tag the exception as unhandled, send it and block up to two
 * seconds for delivery, then mark it handled so the app keeps running.
 */
using ValvoTor;
using Microsoft.ReactNative;
using Microsoft.ReactNative.Managed;
using Sentry;
using Sentry.Protocol;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace EVDERIA
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : ReactApplication
    {
        /// <summary>
        /// Minimum window width and height, in the same units as the window bounds; they are set
        /// once in the constructor and read only by SetWindowMinSize.
        /// </summary>
        readonly private double minW;
        readonly private double minH;
        readonly private bool ENABLE_CODEPUSH_IN_DEV_BUILD;

        /// <summary>
        /// Sets the minimum window size, registers the packages the React host builds and attaches
        /// the suspending and exception handlers. Crash reports go to the DSN in the setting
        /// SENTRY_DSN; with none, reporting is off.
        /// </summary>
        public App()
        {
            minW = 800;
            minH = 600;

            SentrySdk.Init(Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "");

            Microsoft.ReactNative.Managed.AutolinkedNativeModules.RegisterAutolinkedNativeModulePackages(PackageProviders);
            PackageProviders.Add(new ReactPackageProvider());

            InitializeComponent();

            Suspending += OnSuspending;
            UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedException;
        }

        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral holds off suspension until the Sentry queue is flushed or two seconds
            // pass. Completing it afterwards lets suspension go ahead.
            var deferral = e.SuspendingOperation.GetDeferral();
            await SentrySdk.FlushAsync(TimeSpan.FromSeconds(2.0));
            deferral.Complete();
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            base.OnLaunched(e);

            // A relaunch while the app is already running only brings the existing window forward.
            // Otherwise the cast expects the window content to already be a Frame, which is
            // navigated to MainPage with the launch arguments, and the background
            // push-notification task is registered.
            if (e.PreviousExecutionState == ApplicationExecutionState.Running)
            {
                Window.Current.Activate();
            }
            else
            {
                Frame rootFrame = (Frame)Window.Current.Content;
                rootFrame.Navigate(typeof(MainPage), e.Arguments);

                RNPushNotificationModule.RegisterBackgroundNotificationTask();
            }
            {
                // This block runs on every launch, whichever branch was taken, and paints the
                // title bar and its button area white.
                var titleBar = Windows.UI.ViewManagement.ApplicationView.GetForCurrentView().TitleBar;
                titleBar.BackgroundColor = Windows.UI.Colors.White;
                titleBar.ButtonBackgroundColor = Windows.UI.Colors.White;
            }
        }

        protected override void OnActivated(IActivatedEventArgs e)
        {
            // Content is read before the base call, so MainPage is navigated to only when the
            // window had no content before base.OnActivated ran.
            UIElement rootFrame = Window.Current.Content;
            base.OnActivated(e);
            if (rootFrame == null)
            {
                if (Window.Current != null)
                {
                    Frame frame = (Frame)Window.Current.Content;
                    frame.Navigate(typeof(MainPage), null);
                }

            }
        }

        protected override void OnWindowCreated(WindowCreatedEventArgs args)
        {
            // The initial bounds are checked right away, because the SizeChanged handler only
            // reacts to later changes.
            SetWindowMinSize(new Size(args.Window.Bounds.Width, args.Window.Bounds.Height));
            args.Window.CoreWindow.SizeChanged += CoreWindow_SizeChanged;
            base.OnWindowCreated(args);
        }

        private void CoreWindow_SizeChanged(CoreWindow sender, Windows.UI.Core.WindowSizeChangedEventArgs args)
        {
            // Pointer capture is released only when SetWindowMinSize asked for a resize and the
            // view accepted it, for example after the user drags the window below the minimum.
            if (SetWindowMinSize(args.Size))
                sender.ReleasePointerCapture();
        }

        private bool SetWindowMinSize(Size size)
        {
            // Only the dimensions below the minimum are raised. For example, 700 by 900 becomes
            // 800 by 900 and is requested, while 1024 by 768 needs no change and returns false
            // without calling TryResizeView. A true result means the view accepted the resize.
            if (size.Width < minW || size.Height < minH)
            {
                if (size.Width < minW)
                    size.Width = minW;
                if (size.Height < minH)
                    size.Height = minH;

                return Windows.UI.ViewManagement.ApplicationView.GetForCurrentView().TryResizeView(size);
            }
            return false;
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
#pragma warning disable AsyncFixer02 // Long running or blocking operations under an async method
        private void OnUnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            if (e.Exception is Exception ex)
            {
                // Marking the exception unhandled and naming its mechanism tells Sentry how it was
                // caught. The blocking two-second flush gives the report a chance to be sent.
                // Setting Handled keeps the XAML framework from terminating the app.
                ex.Data[Mechanism.HandledKey] = false;
                ex.Data[Mechanism.MechanismKey] = "Application.UnhandledException";
                SentrySdk.CaptureException(ex);
                SentrySdk.FlushAsync(TimeSpan.FromSeconds(2.0)).GetAwaiter().GetResult();
                e.Handled = true;
            }
        }

        private void OnUnobservedException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (e.Exception is AggregateException ex)
            {
                ex.Data[Mechanism.HandledKey] = false;
                ex.Data[Mechanism.MechanismKey] = "Application.UnobservedTaskException";
                SentrySdk.CaptureException(ex);
                SentrySdk.FlushAsync(TimeSpan.FromSeconds(2.0)).GetAwaiter().GetResult();
                // SetObserved marks the task exception as dealt with, so the runtime's
                // unobserved-exception policy does not escalate it. The reporting steps match
                // OnUnhandledException.
                e.SetObserved();
            }
        }
#pragma warning restore AsyncFixer02 // Long running or blocking operations under an async method
    }
}
