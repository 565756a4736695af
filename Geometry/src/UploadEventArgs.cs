/*
 * Event data holding an arbitrary payload object and a busy flag, default false.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class UploadEventArgs : EventArgs
    {
        public object Payload;

        public bool IsBusy = false;
    }

}
