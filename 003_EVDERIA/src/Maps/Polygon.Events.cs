/*
 * Callback signature for a polygon's events, carrying its info.
 */
namespace EVDERIA.Maps
{
    internal sealed partial class Polygon
    {
        public delegate void MapPolygonEvent(Polygon sender, PolygonInfo info);
    }
}
