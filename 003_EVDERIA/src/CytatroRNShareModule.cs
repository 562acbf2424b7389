/*
 * Opens the Windows share sheet from JavaScript. The url is parsed first. Then, on the UI thread,
 * a one-shot DataRequested handler is attached and the sheet is shown; Windows calls the handler
 * to fill the request with the title, the optional text and the optional link.
 */
using System;
using Microsoft.ReactNative.Managed;
using Windows.ApplicationModel.Core;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.UI.Core;

namespace EVDERIA
{
    [ReactModule("CytatroRNShare")]
    class CytatroRNShareModule
    {
        /// <summary>
        /// Shares the title, message and url that options hold; success once the share sheet
        /// shows, error with the failure's message.
        /// </summary>
        [ReactMethod]
        public async void open(JSValue options, Action<JSValue> success, Action<JSValue> error)
        {
            try
            {
                JSValue url;
                // Parsing before dispatch means a malformed url throws here and reaches error,
                // rather than failing inside the handler.
                Uri uri = options.TryGetObjectProperty("url", out url) ? new Uri(url.AsString()) : null;
                // DataTransferManager must be used on the view's UI thread, hence the dispatcher.
                await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    var manager = DataTransferManager.GetForCurrentView();
                    TypedEventHandler<DataTransferManager, DataRequestedEventArgs> handler = null;
                    handler = (DataTransferManager sender, DataRequestedEventArgs args) =>
                    {
                        // Unsubscribing first keeps this handler from filling a later share
                        // request again.
                        sender.DataRequested -= handler;
                        var data = args.Request.Data;
                        data.Properties.Title = options["title"].AsString();
                        if (options.TryGetObjectProperty("message", out var message))
                        {
                            data.SetText(message.AsString());
                        }
                        if (uri != null)
                        {
                            data.SetWebLink(uri);
                        }
                    };
                    manager.DataRequested += handler;
                    DataTransferManager.ShowShareUI();
                });
                // Whether the person then shares or cancels is not reported.
                success(true);
            }
            catch (Exception e)
            {
                error(e.Message);
            }
        }
    }
}
