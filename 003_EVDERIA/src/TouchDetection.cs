using Microsoft.ReactNative.Managed;
using System.Linq;
using Windows.Devices.Input;

namespace EVDERIA
{

    /// <summary>
    /// Determines if the device should allow touch functionality
    /// </summary>
    [ReactModule()]
    class TouchDetection
    {
        [ReactMethod]
        public void IsTouchDevice(IReactPromise<JSValue> promise)
        {
            // A true result only means a touch pointer device is present; it says nothing about
            // how the user is interacting right now.
            bool isTouchDevice = PointerDevice.GetPointerDevices().Any(p => p.PointerDeviceType == PointerDeviceType.Touch);
            promise.Resolve(isTouchDevice);
        }
    }
}
