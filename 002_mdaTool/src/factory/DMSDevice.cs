using System.Threading;
using System.Threading.Tasks;
using mdaTool.Services;
using Newtonsoft.Json.Linq;

namespace mdaTool.factory
{
    /// <summary>
    /// Base of the device pollers: the primary pass reads identity and power, the secondary pass
    /// the status while power is "On". A cloud schedule item or control command goes to the device
    /// through the LAN communicator.
    /// </summary>
    abstract class DMSDevice
    {
        protected MDATreeNode _node;
        protected LANCommunicater _lanCommunicater;

        protected DMSDevice(MDATreeNode node)
        {
            _node = node;
            _lanCommunicater = new LANCommunicater();
        }

        /// <summary>
        /// Fills the fields this device type never reports with a placeholder.
        /// </summary>
        public abstract void SetUnnecessaryValueByType();

        /// <summary>
        /// Resets the values shown while the device is not on.
        /// </summary>
        public abstract void ClearTreeNode();

        public abstract Task ExexutePrimaryCommand(CancellationTokenSource tokenSource = null);

        public abstract Task ExexuteSecondaryCommand(bool isSelectedDevice, bool isForce, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Device types without an on-device schedule keep nothing of the item.
        /// </summary>
        public virtual Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            Util.Log("[Cloud]SetSchedule: no schedule for device type " + targetNode.deviceType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Device types without cloud control answer "FAILED", as a client agent does for a
        /// command it cannot carry out.
        /// </summary>
        public virtual Task<string> ItemControl(string command, string value, JObject jObj)
        {
            Util.Log("[Cloud]ItemControl: no control for device type " + _node.deviceType + " - cmd : " + command);
            return Task.FromResult("FAILED");
        }
    }
}
