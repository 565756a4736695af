/*
 * Builds event handler delegates for the color picker by handing each request to
 * TrackSurface.CreateHandler.
 */
namespace Geometry
{
    using System;
    using System.Windows.Controls;

    public partial class ColorPickerControl : ContentControl, System.Windows.Markup.IComponentConnector
    {
        internal Delegate GetEventDelegate(Type eventType, string handlerName)
        {
            // Passes this control instance and two fixed integers alongside the caller's event
            // type and handler name.
            return TrackSurface.CreateHandler(eventType, this, handlerName, 0x1e3, 0x192);
        }
    }
}
