/*
 * Callback signatures for a map marker's events and its drag end.
 */
namespace EVDERIA.Maps
{
    internal sealed partial class MapMarker
    {
        public delegate void MapMarkerEvent(MapMarker sender, MarkerInfo info);
        public delegate void DragEndEvent(MapMarker sender, MarkerDragStartEndEvent info);
    }
}
