/*
 * Lets React Native JavaScript pick one JPEG or PNG image from the user's files.
 * launchImageLibrary reads the includeBase64 option into a shared field, builds a picker, and
 * hands it to the UI thread through RunOnDispatcher. There, if the app is in the foreground
 * (tracked by OnSuspend and OnResume), PickSingleFileAsync shows the picker; otherwise the picker
 * is stored in _pendingPicker. A chosen file outside the local folder is copied into the local
 * cache. PrepareFile then decodes it and gathers its path, pixel size, content type, byte size,
 * name and optional base64. The callback gets an "assets" array, "didCancel" true, or errorCode
 * "others".
 */
using Microsoft.ReactNative.Managed;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace EVDERIA
{
    /// <summary>
    /// ReactModule registers the class as a native module, and each ReactMethod becomes callable
    /// from JavaScript.
    /// </summary>
    [ReactModule]
    internal sealed class ImagePickerManager
    {
        /// <summary>
        /// These strings become the property names of the objects passed to the JavaScript
        /// callback.
        /// </summary>
        private static readonly string FIELD_URI = "uri";
        private static readonly string FIELD_WIDTH = "width";
        private static readonly string FIELD_HEIGHT = "height";
        private static readonly string FIELD_TYPE = "type";
        private static readonly string FIELD_BASE64 = "base64";
        private static readonly string FIELD_FILESIZE = "fileSize";
        private static readonly string FIELD_NAME = "fileName";
        private static readonly string FIELD_ERROR_CODE = "errorCode";
        private static readonly string FIELD_ERROR_MESSAGE = "errorMessage";
        private static readonly string FIELD_ASSETS = "assets";
        private static readonly string FIELD_DID_CANCEL = "didCancel";

        /// <summary>
        /// These are values for the "errorCode" field; launchImageLibrary reports only OTHERS.
        /// </summary>
        public sealed class ErrorCode
        {
            public static readonly string CAMERA_UNAVAILABLE = "camera_unavailable";
            public static readonly string PERMISSION = "permission";
            public static readonly string OTHERS = "others";
        }

        /// <summary>
        /// Holds the picker when a request arrives while the app is suspended; a later request in
        /// the same state replaces it.
        /// </summary>
        private FileOpenPicker _pendingPicker;
        /// <summary>
        /// Starts true, so a call made before any lifecycle event shows the picker at once.
        /// </summary>
        private bool _isInForeground = true;
        /// <summary>
        /// Set by each call from its "includeBase64", false when the call omits it.
        /// </summary>
        private bool _includeBase64;

        public void Initialize(IReactContext context)
        {
        }

        public void OnSuspend()
        {
            _isInForeground = false;
        }

        public void OnResume()
        {
            _isInForeground = true;
        }

        public void OnDestroy()
        {
        }

        [ReactMethod]
        public void launchImageLibrary(JSValue options, Action<JSValueObject> callback)
        {
            try
            {
                // A missing "includeBase64" means no base64.
                _includeBase64 = false;
                if (options.AsObject().ContainsKey("includeBase64"))
                {
                    if(options.AsObject().TryGetValue("includeBase64", out JSValue value)==true)
                    {
                        _includeBase64 = value.AsBoolean();
                    }
                }
                // The picker is configured on the calling thread but shown only inside the
                // dispatched action.
                var picker = new FileOpenPicker();
                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;

                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");

                // RunOnDispatcher is async void, so failures inside this action cannot reach the
                // outer catch; the inner catch reports them instead.
                RunOnDispatcher(async () =>
                {
                    try
                    {
                        if (_isInForeground)
                        {
                            await PickSingleFileAsync(picker, callback);
                        }
                        else
                        {
                            _pendingPicker = picker;
                        }
                    }
                    catch
                    {
                        callback(new JSValueObject {
                            {FIELD_ERROR_CODE, ErrorCode.OTHERS}});
                    }
                });
            }
            catch
            {
                callback(new JSValueObject {
                            {FIELD_ERROR_CODE, ErrorCode.OTHERS}});
            }
        }

        private async Task<JSValueObject> PrepareFile(StorageFile file)
        {
            var basicProperties = await file.GetBasicPropertiesAsync();
            SoftwareBitmap bitmap;
            // The decoding stream is disposed before the base64 branch opens a second stream on
            // the same file.
            using (IRandomAccessStream fileStream = await file.OpenAsync(FileAccessMode.Read))
            {
                var decoder = await BitmapDecoder.CreateAsync(fileStream);
                bitmap = await decoder.GetSoftwareBitmapAsync();
            }
            String base64Encodetext = null;

            // This reads the shared field, so it reflects the most recent launchImageLibrary call.
            if(_includeBase64 == true)
            {
                var stream = await file.OpenReadAsync();
                using (var reader = new StreamReader(stream.AsStream()))
                using (var memoryStream = new MemoryStream())
                {
                    // StreamReader is used only for its BaseStream, so the raw bytes are copied
                    // with no text decoding.
                    reader.BaseStream.CopyTo(memoryStream);
                    var buffer = memoryStream.ToArray();
                    base64Encodetext= Convert.ToBase64String(buffer);
                }
            }


            var path = file.Path;
            path = path.StartsWith("file:") ? path : "file:///" + path;

            // The reported fileSize is the byte size from these basic properties.
            basicProperties = await file.GetBasicPropertiesAsync();

            var response = new JSValueObject
            {
                {FIELD_URI, path},
                {FIELD_WIDTH, bitmap.PixelWidth},
                {FIELD_HEIGHT, bitmap.PixelHeight},
                {FIELD_TYPE, file.ContentType},
                {FIELD_FILESIZE, basicProperties.Size},
                {FIELD_NAME, file.Name}
            };
            if(_includeBase64 == true)
            {
                response[FIELD_BASE64] = base64Encodetext;
            }
            return response;
        }

        /// <summary>
        /// Shows the picker and reports the outcome through callback, returning true when it
        /// completes; a null file means the user dismissed the picker, which is reported as
        /// didCancel.
        /// </summary>
        private async Task<bool> PickSingleFileAsync(FileOpenPicker picker, Action<JSValueObject> callback)
        {
            // ConfigureAwait(false) lets the rest of the method continue off the UI thread.
            var file = await picker.PickSingleFileAsync().AsTask().ConfigureAwait(false);
            if (file is not null)
            {
                var folderName = Path.GetDirectoryName(file.Path);
                // This is a substring test on the directory path, so any directory whose path
                // contains the local folder path counts as inside it.
                if (!folderName.Contains(ApplicationData.Current.LocalFolder.Path))
                {
                    // If the file isn't located in the app storage
                    // then copy the file to the app internal storage.
                    var folder = ApplicationData.Current.LocalCacheFolder;
                    // GenerateUniqueName gives the copy a new name instead of replacing an earlier
                    // copy with the same name.
                    file = await file.CopyAsync(folder, file.Name, NameCollisionOption.GenerateUniqueName);
                }

                // The single asset is wrapped in a one-element array under "assets".
                var response = PrepareFile(file).Result;
                callback(
                    new JSValueObject() {
                        {FIELD_ASSETS, new JSValueArray() {
                            response
                        }}});
            }
            else
            {
                callback(new JSValueObject {
                                {FIELD_DID_CANCEL, true}});
            }
            return true;
        }

        /// <summary>
        /// Queues the action on the main view's dispatcher at Normal priority; because this is
        /// async void, callers cannot await the action's completion.
        /// </summary>
        private static async void RunOnDispatcher(Windows.UI.Core.DispatchedHandler action)
        {
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher
                    .RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, action)
                    .AsTask()
                    .ConfigureAwait(false);
        }
    }
}
