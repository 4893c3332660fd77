// Stand-in for DirectX.Capture (DirectShow video capture), which exists only on Windows. There
// are no DirectShow devices here, so both device lists are empty and the player shows its
// no-signal picture.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DirectX.Capture
{
    public class Filter
    {
    }

    public class FilterCollection : List<Filter>
    {
    }

    public class Filters
    {
        public FilterCollection VideoInputDevices { get; } = new FilterCollection();
        public FilterCollection AudioInputDevices { get; } = new FilterCollection();
    }

    public class Capture : IDisposable
    {
        public Control PreviewWindow { get; set; }

        public Capture(Filter videoDevice, Filter audioDevice)
        {
            if (videoDevice == null)
                throw new ArgumentException("The videoDevice parameter must be set to a valid Filter.");
        }

        public void Dispose()
        {
            PreviewWindow = null;
        }
    }
}
