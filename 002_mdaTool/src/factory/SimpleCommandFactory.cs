namespace mdaTool.factory
{
    /// <summary>
    /// Holds one node and its poll flags, and builds the device object that runs the commands for
    /// that node.
    /// </summary>
    class SimpleCommandFactory
    {
        MDATreeNode _node;
        internal System.Threading.CancellationTokenSource _tokenSource;
        internal bool _isSelectedDevice;
        internal bool _isForce;

        public SimpleCommandFactory(MDATreeNode node,
            System.Threading.CancellationTokenSource tokenSource,
            bool isSelectedDevice,
            bool isForce
            )
        {
            _node = node;
            _tokenSource = tokenSource;

            _isSelectedDevice = isSelectedDevice;
            _isForce = isForce;
        }

        /// <summary>
        /// Returns null for any type other than "monitor", "projector" or "wps", and callers must
        /// handle that. CommandStore hands the token and flags to both passes.
        /// </summary>
        public DMSDevice CreateDevice(string type)
        {
            DMSDevice device = null;

            if (type == "monitor")
            {
                device = new MonitorDevice(_node);
            }
            else if (type == "projector")
            {
                device = new ProjectorDevice(_node);
            }
            else if (type == "wps")
            {
                device = new WPSDevice(_node);
            }

            return device;
        }

    }
}
