/*
 * Plain data carriers pairing a map coordinate with an optional marker id.
 */
namespace EVDERIA.Maps
{
    struct CalloutEvent
    {
        public LatLng coordinate;
    }

    struct MarkerInfo
    {
        public string id;
        public LatLng coordinate;
    }
}
