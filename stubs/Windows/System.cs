// Stand-in for Windows.System's launcher (it shows the console the file it would open) and
// Windows.Devices.Input's pointer devices (the ones the setting EVDERIA_POINTER_DEVICES names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.System
{
    public sealed class LauncherOptions
    {
        public bool DisplayApplicationPicker { get; set; }
    }

    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchFileAsync(StorageFile file, LauncherOptions options) => AsyncInfo.Run(async _ =>
        {
            HostConsole.Write(new JObject { ["launch"] = new JObject { ["file"] = file.Path, ["displayApplicationPicker"] = options.DisplayApplicationPicker } });
            return true;
        });
    }
}

namespace Windows.Devices.Input
{
    public enum PointerDeviceType
    {
        Touch = 0,
        Pen = 1,
        Mouse = 2,
    }

    public sealed class PointerDevice
    {
        private PointerDevice(PointerDeviceType type) { PointerDeviceType = type; }

        public PointerDeviceType PointerDeviceType { get; }

        /// <summary>
        /// The devices EVDERIA_POINTER_DEVICES names (comma-separated: touch, pen, mouse); a mouse
        /// when it names none.
        /// </summary>
        public static IReadOnlyList<PointerDevice> GetPointerDevices()
        {
            var names = (Environment.GetEnvironmentVariable("EVDERIA_POINTER_DEVICES") ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var devices = names.Select(name => new PointerDevice(Enum.Parse<PointerDeviceType>(name, true))).ToList();
            return devices.Count > 0 ? devices : new List<PointerDevice> { new PointerDevice(PointerDeviceType.Mouse) };
        }
    }
}
