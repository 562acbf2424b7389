/*
 * Exposes a Launcher module to JavaScript. Its launchFile resolves a path or application URI to a
 * StorageFile and opens it through the system launcher, with the app picker shown, on the main
 * view's UI thread.
 */
using Microsoft.ReactNative.Managed;
using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;

namespace EVDERIA
{
    [ReactModule("Launcher")]
    class Launcher
    {
        /// <summary>
        /// Returns nothing to JavaScript: the async void call finishes in the background and
        /// swallows lookup failures, so callers cannot tell whether a file opened.
        /// </summary>
        [ReactMethod]
        public async void launchFile(string filename)
        {
            StorageFile file = null;
            // Application URIs such as ms-appdata must go through the URI lookup; anything else is
            // treated as a file system path. A missing or inaccessible file opens nothing.
            try
            {
                if (filename.StartsWith("ms-appdata"))
                {
                    file = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filename));
                }
                else
                {
                    file = await StorageFile.GetFileFromPathAsync(filename);
                }
            }
            catch (Exception)
            {
                return;
            }


            // LaunchFileAsync must run on the UI thread, and this method may run elsewhere, so the
            // launch is dispatched to the main view's dispatcher.
            if (file != null)
                RunOnDispatcher(async () =>
                {
                    var options = new LauncherOptions();
                    // The picker lets the user choose the app even when a default handler is
                    // registered.
                    options.DisplayApplicationPicker = true;
                    await Windows.System.Launcher.LaunchFileAsync(file, options);
                });
        }

        private async void RunOnDispatcher(DispatchedHandler action)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, action);
        }
    }
}
