// Stand-in for Windows' share sheet (Windows.ApplicationModel.DataTransfer): showing it asks the
// app for its data and writes the shared package to the console.
using System;
using Newtonsoft.Json.Linq;
using Windows.ApplicationModel.Core;
using Windows.Foundation;

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackagePropertySet
    {
        public string Title { get; set; }
    }

    public sealed class DataPackage
    {
        internal string Text;
        internal Uri WebLink;

        public DataPackagePropertySet Properties { get; } = new DataPackagePropertySet();

        public void SetText(string value) => Text = value;

        public void SetWebLink(Uri value) => WebLink = value;
    }

    public sealed class DataRequest
    {
        /// <summary>
        /// Only Data is imitated, while the real DataRequest also offers GetDeferral and
        /// FailWithDisplayText, so a handler here cannot postpone or fail the request.
        /// </summary>
        public DataPackage Data { get; set; } = new DataPackage();
    }

    public sealed class DataRequestedEventArgs
    {
        public DataRequest Request { get; } = new DataRequest();
    }

    public sealed class DataTransferManager
    {
        private static readonly DataTransferManager current = new DataTransferManager();

        public event TypedEventHandler<DataTransferManager, DataRequestedEventArgs> DataRequested;

        public static DataTransferManager GetForCurrentView() => current;

        public static void ShowShareUI()
        {
            if (!CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
            {
                throw new InvalidOperationException("ShowShareUI must be called on the UI thread.");
            }
            var args = new DataRequestedEventArgs();
            current.DataRequested?.Invoke(current, args);
            var data = args.Request.Data;
            Stubs.HostConsole.Write(new JObject { ["share"] = new JObject { ["title"] = data.Properties.Title, ["text"] = data.Text, ["uri"] = data.WebLink?.ToString() } });
        }
    }
}
