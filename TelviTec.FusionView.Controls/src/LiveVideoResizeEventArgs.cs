/*
 * Event data carrying one integer span, fixed at construction and exposed read-only.
 */
using System;

namespace TelviTec.FusionView.Controls
{
    public class LiveVideoResizeEventArgs : EventArgs
    {
        int _span = 0;

        public LiveVideoResizeEventArgs(int span)
        {
            _span = span;
        }

        public int Span { get { return _span; } }
    }
}
