/*
 * Construction routes pointer presses to HandleCalloutPress, then sets the initial visibility.
 */
namespace EVDERIA.Maps
{
    internal sealed partial class Callout
    {
        public delegate void CalloutPressEvent();

        public Callout()
        {
            PointerPressed += HandleCalloutPress;
            UpdateVisibility();
        }
    }
}
