using mdaTool.device;

namespace mdaTool.factory
{
    /// <summary>
    /// Holds one node and its poll flags, and builds the device object that runs the commands for
    /// that node.
    /// </summary>
    class SimpleCommandFactory
    {
        MDATreeNode _node;
        System.Threading.CancellationTokenSource _tokenSource;
        bool _isSelectedDevice;
        bool _isForce;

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
        /// handle that. The monitor device is given no cancellation token.
        /// </summary>
        public DMSDevice CreateDevice(string type)
        {
            DMSDevice device = null;

            if (type == "monitor")
            {
                device = new MonitorDevice(_node, _isSelectedDevice, _isForce);
            }
            else if (type == "projector")
            {
                device = new ProjectorDevice(_node, _tokenSource, _isSelectedDevice, _isForce);
            }
            else if (type == "wps")
            {
                device = new WPSDevice(_node, _tokenSource, _isSelectedDevice, _isForce);
            }

            return device;
        }

    }
}
