/*
 * Event data carrying a sender, a Graphics surface and a bounding rectangle for drawing.
 */
using System;
using System.Drawing;

namespace Aras.Client.Controls
{
    class OnDrawEventArgs : EventArgs
    {
        internal Object Sender { get; set;} 
        internal Graphics Graphics { get; set; }
        internal Rectangle Bound { get; set; }
    }
}
