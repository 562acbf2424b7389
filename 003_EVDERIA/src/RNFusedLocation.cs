/*
 * Answers a React Native geolocation request with a one-shot position from the Windows Geolocator,
 * reporting through success and error callbacks rather than a promise. getCurrentPosition first
 * asks for location access and reads its options with defaults. Only on Allowed does it build a
 * Geolocator and wait for a fix, which it packs into a coords object plus a timestamp. Denial, an
 * unspecified status and any thrown failure each become an error object with a numeric code.
 */
using System;
using System.Collections.Generic;
using Microsoft.ReactNative.Managed;
using Windows.Devices.Geolocation;

namespace EVDERIA
{
    [ReactModule]
    sealed class RNFusedLocation
    {
        [ReactMethod]
        public async void getCurrentPosition(JSValue options,
            Action<JSValue> success, Action<JSValue> error)
        {
            try
            {
                var consent = await Geolocator.RequestAccessAsync();

                var enableHighAccuracy = options.AsObject().ContainsKey("enableHighAccuracy") ?
                    options.AsObject()["enableHighAccuracy"].AsBoolean() : false;

                // maximumAge and timeout are in milliseconds. A missing maximumAge means a cached
                // position of any age may be returned.
                var maximumAge = options.AsObject().ContainsKey("maximumAge") ?
                    options.AsObject()["maximumAge"].AsDouble() : double.PositiveInfinity;

                // A missing timeout becomes uint.MaxValue milliseconds, 4294967295 ms, about 49.7
                // days.
                var timeout = options.AsObject().ContainsKey("timeout") ?
                    options.AsObject()["timeout"].AsUInt32() : uint.MaxValue;

                switch (consent)
                {
                    case GeolocationAccessStatus.Allowed:
                        var locator = new Geolocator()
                        {
                            DesiredAccuracy = enableHighAccuracy ? PositionAccuracy.High : PositionAccuracy.Default
                        };

                        // TimeSpan.FromMilliseconds throws for infinity, so the infinite default
                        // maps straight to TimeSpan.MaxValue. A finite value such as 5000 becomes
                        // five seconds.
                        var maxAge = double.IsPositiveInfinity(maximumAge) ? TimeSpan.MaxValue : TimeSpan.FromMilliseconds(maximumAge);
                        var timeoutSpan = TimeSpan.FromMilliseconds(timeout);

                        // Carry out the operation.
                        Geoposition pos = await locator.GetGeopositionAsync(maxAge, timeoutSpan);

                        var coords = new Dictionary<string, JSValue>()
                        {
                            ["latitude"] = pos.Coordinate.Point.Position.Latitude,
                            ["longitude"] = pos.Coordinate.Point.Position.Longitude,
                            ["altitude"] = pos.Coordinate.Point.Position.Altitude,
                            ["accuracy"] = pos.Coordinate.Accuracy,
                        };

                        // Heading and speed are added only when present and finite, so JavaScript
                        // sees these keys only when they hold a usable number.
                        if (pos.Coordinate.Heading.HasValue
                            && !double.IsNaN(pos.Coordinate.Heading.Value)
                            && !double.IsInfinity(pos.Coordinate.Heading.Value))
                        {
                            coords["heading"] = pos.Coordinate.Heading.Value;
                        }

                        if (pos.Coordinate.Speed.HasValue
                            && !double.IsNaN(pos.Coordinate.Speed.Value)
                            && !double.IsInfinity(pos.Coordinate.Speed.Value))
                        {
                            coords["speed"] = pos.Coordinate.Speed.Value;
                        }

                        // The timestamp is in Unix milliseconds, as JavaScript's Date takes it.
                        var posObject = new JSValueObject()
                        {
                            ["coords"] = new JSValue(coords),
                            ["timestamp"] = pos.Coordinate.Timestamp.ToUnixTimeMilliseconds(),
                        };


                        success(posObject);

                        break;
                    case GeolocationAccessStatus.Denied:
                        // Codes 1 and 2 follow the W3C Geolocation error codes for
                        // PERMISSION_DENIED and POSITION_UNAVAILABLE, and each object also carries
                        // the constant's name as a key.
                        error(new JSValueObject()
                        {
                            ["PERMISSION_DENIED"] = 1,
                            ["code"] = 1,
                            ["message"] = "Location permission denied.",
                        });
                        break;
                    case GeolocationAccessStatus.Unspecified:
                        error(new JSValueObject()
                        {
                            ["POSITION_UNAVAILABLE"] = 2,
                            ["code"] = 2,
                            ["message"] = "Location service unavailable.",
                        });
                        break;
                        
                }

            }
            catch (Exception exception)
            {
                // The method is async void, so this catch is the only place its exceptions
                // surface. Any failure is reported as code 2 with the exception's message.
                error(new JSValueObject()
                {
                    ["POSITION_UNAVAILABLE"] = 2,
                    ["code"] = 2,
                    ["message"] = exception.Message
                });
            }
        }


        [ReactMethod]
        public void startObserving(JSValue options) { }

        [ReactMethod]
        public void stopObserving() { }



    }
}
