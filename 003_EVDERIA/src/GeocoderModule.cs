/*
 * Exposes two geocoding calls to React Native JavaScript through the Windows MapLocationFinder:
 * one turns an address string into locations, the other turns a latitude/longitude object into
 * locations. Both await the map service and, on a Success status, pass the result to
 * encodeResults, which flattens each found location into a plain dictionary. Any other status
 * becomes an exception, so a single catch rejects the promise.
 */
using System;
using System.Collections.Generic;
using Microsoft.ReactNative.Managed;
using Windows.Devices.Geolocation;
using Windows.Services.Maps;

namespace EVDERIA
{
    [ReactModule("RNGeocoder")]
    sealed class GeocoderModule
    {
        public GeocoderModule()
        {
            // MapService.ServiceToken is a static setting, so this assignment applies to every map
            // service request in the app, not only this module's.
            MapService.ServiceToken = "YOUR_MAP_SERVICE_TOKEN";
        }


        [ReactMethod]
        public async void geocodeAddress(string addressName, IReactPromise<JSValue> p)
        {
            try
            {
                // FindLocationsAsync takes a reference point along with the query, and the default
                // BasicGeoposition passed here has latitude and longitude 0.
                var geopoint = new Geopoint(new BasicGeoposition());

                var result = await MapLocationFinder.FindLocationsAsync(addressName, geopoint);
                if (result.Status == MapLocationFinderStatus.Success)
                {
                    p.Resolve(new JSValue(encodeResults(result)));
                } else
                {
                    // A non-success status is not an exception by itself. Throwing here sends it
                    // to the same Reject as a failure from the await.
                    throw new Exception("Map Location Finder Failed");
                }
            }
            catch (Exception exception)
            {
                p.Reject(new ReactError { Exception = exception });
            }
        }

        [ReactMethod]
        public async void geocodePosition(JSValue position, IReactPromise<JSValue> p)
        {
            try
            {
                var basicGeoposition = new BasicGeoposition();
                // These are the same lat and lng keys that encodeResults writes, so a position
                // from an earlier result can be passed straight back.
                basicGeoposition.Latitude = position.AsObject()["lat"].To<double>();
                basicGeoposition.Longitude = position.AsObject()["lng"].To<double>();

                var geopoint = new Geopoint(basicGeoposition);

                var result = await MapLocationFinder.FindLocationsAtAsync(geopoint);
                if (result.Status == MapLocationFinderStatus.Success)
                {
                    p.Resolve(new JSValue(encodeResults(result)));
                }
                else
                {
                    throw new Exception("Map Location Finder Failed");
                }
            }
            catch (Exception exception)
            {
                p.Reject(new ReactError { Exception = exception });
            }
        }

        /// <summary>
        /// Builds one dictionary per found location, in the finder's order, and an empty Locations
        /// list gives an empty array. The keys follow the JavaScript side's names, not the Windows
        /// ones: District goes out as locality and Neighborhood as subLocality.
        /// </summary>
        IReadOnlyList<JSValue> encodeResults(MapLocationFinderResult locations)
        {
            List<JSValue> results = new List<JSValue>();
            for (int i = 0; i < locations.Locations.Count; i++)
            {
                var currentLocation = new Dictionary<string, JSValue>();
                var currentPosition = new Dictionary<string, JSValue>();
                var l = locations.Locations[i];

                currentPosition["lat"] = l.Point.Position.Latitude;
                currentPosition["lng"] = l.Point.Position.Longitude;
                currentLocation["position"] = currentPosition;
                currentLocation["feature"] = l.DisplayName;
                currentLocation["country"] = l.Address.Country;
                currentLocation["countryCode"] = l.Address.CountryCode;
                currentLocation["locality"] = l.Address.District;
                currentLocation["subLocality"] = l.Address.Neighborhood;
                currentLocation["streetNumber"] = l.Address.StreetNumber;
                currentLocation["streetName"] = l.Address.Street;
                currentLocation["postalCode"] = l.Address.PostCode;

                results.Add(currentLocation);
            }
            return results;
        }



    }
}
