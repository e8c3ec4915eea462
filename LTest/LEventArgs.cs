/*
 * Event payloads of the controls: the sender's RefId as id, with its event kind or toggle state.
 */
using System;

namespace LTest
{
    public class MultiStateEventArgs : EventArgs
    {
        public MultiStateEvent evt;
        public int id;
    }

    public class SwitchEventArgs : EventArgs
    {
        public int id;
        public bool toggled;
    }

    public class GaugeEventArgs : EventArgs
    {
        public int id;
        public GaugeEvent evt;
    }
}
