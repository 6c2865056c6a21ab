/*
 * Polls a display monitor over the LAN on port 4660 and writes each answer into its tree node.
 * Subclasses differ only in how cloud control commands reach the device. ExexutePrimaryCommand
 * runs whatever the power state: it sets placeholders, then reads subtype, both MAC addresses,
 * serial number and power. ExexuteSecondaryCommand branches on the powerStatus stored on the node,
 * so the primary pass should run first for a current value. When the monitor is on it reads
 * picture, audio, network, lock and colour settings; otherwise it resets the node through
 * ClearTreeNode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace mdaTool.factory
{
    class MonitorDevice : DMSDevice
    {

        public MonitorDevice(MDATreeNode node) : base(node)
        {
        }
        /// <summary>
        /// Passes the schedule entry and its target node to the monitor-specific schedule setter of
        /// the LAN communicater.
        /// </summary>
        public override async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            this._lanCommunicater.ScheduleSetToMonitor(item, targetNode);
        }
        /// <summary>
        /// Fills fields a monitor does not report with placeholders. Error, light usage and device
        /// status get "N/A", while lamp mode, network and monitor-out get empty strings, so values
        /// from an earlier poll are overwritten.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {

            _node.errorWarning = "N/A";

            _node.lampMode = "";
            _node.network = "";
            _node.monitorOut = "";
            _node.lightUsage = "N/A";

            _node.light2Usage = "N/A";
            _node.deviceStatus = "N/A";
        }
        /// <summary>
        /// Shows the powered-off state: power reads Standby and blank reads On. Input, subnet,
        /// gateway, WOL and colour temperature become N/A. Other readings such as volume or
        /// brightness keep their last values.
        /// </summary>
        public override void ClearTreeNode()
        {

            _node.powerStatus = "Standby";
            _node.inputSource = "N/A";
            _node.blank = "On";

            _node.subnetMask = "N/A";
            _node.defaultGateway = "N/A";
            _node.wolStatus = "N/A";

            _node.CM_colorTemp = "N/A";
        }
        public override async Task ExexutePrimaryCommand(CancellationTokenSource tokenSource = null)
        {
            SetUnnecessaryValueByType();

            // The subtype comes from the model-name lookup, not from the device.
            // ExexuteSecondaryCommand uses it to decide whether the client agent handles this
            // monitor.
            _node.SubType = Util.GetSubTypeFromJson(_node.modelName);

            _node.MacAddress = await MdaCommand.Instance.AyncReadMACAddress(Util.ZALLARO_MONITOR_MACADDRESS, _node.IPAddress, 4660);

            // The RJ45 MAC is read separately from the main MAC, and it is replaced below if the
            // answer is unusable.
            _node.MacRJ45 = await MdaCommand.Instance.AyncReadMACAddress(Util.ZALLARO_MONITOR_RJ45_MAC, _node.IPAddress, 4660);

            _node.serialNumber = await MdaCommand.Instance.AyncRead(Util.ZALLARO_MONITOR_SERIALNUMBER, _node.IPAddress, 4660);

            // An RJ45 MAC of "N/A", empty or all zeros counts as unread. For example,
            // 00:00:00:00:00:00 is replaced by the MacAddress read above, so both fields then show
            // the same address.
            if (_node.MacRJ45 == "N/A" || _node.MacRJ45 == "" || _node.MacRJ45 == "00:00:00:00:00:00")
            {
                _node.MacRJ45 = _node.MacAddress;
            }

            // Only a case-insensitive "On" stored here lets ExexuteSecondaryCommand run its
            // detailed reads.
            _node.powerStatus = await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Power", _node.IPAddress, 4660);
        }

        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource = null)
        {
            // Any other power text, such as Standby or N/A, goes to the else branch and clears the
            // node.
            if (string.Compare(_node.powerStatus, "On", ignoreCase: true) == 0)
            {
                // Smart monitors served by the client agent are skipped entirely, and their fields
                // stay as they were. Non-smart subtypes are polled whatever ClientAgentState says.
                if (!Util.IsNonSmartDevice(_node.SubType) && _node.ClientAgentState == "Agent")
                {
                    return;
                }

                var time = DateTime.Now;
                var minite = time.Minute;

                // Unforced polling runs only on even minutes: at minute 14 the reads run, and at
                // minute 15 they are skipped unless the device is selected or the poll is forced.
                // Both operands of | are plain bools, so it gives the same result as ||.
                if (_isForce | _isSelectedDevice || minite % 2 == 0)
                {
                    // Blank is set Off directly rather than read from the device on each refresh
                    // of a powered-on monitor.
                    _node.blank = "Off";
                    _node.inputSource = await MdaCommand.Instance.GetdiscreteNameByCommand(_node.modelName, "Video Source", _node.IPAddress, 4660);
                    _node.volume = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Volume", _node.IPAddress, 4660);
                    _node.brightness = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Backlight", _node.IPAddress, 4660);
                    _node.muteMode = await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Mute", _node.IPAddress, 4660);
                    // Aspect ratio and picture mode take the input source as an argument, so
                    // inputSource must be read before these two calls.
                    _node.aspectRatio = await MdaCommand.Instance.GetAspectRatioByCommand(_node.modelName, "Aspect Ratio", _node.IPAddress, _node.inputSource, 4660);
                    _node.pictureMode = await MdaCommand.Instance.GetPictureModeByCommand(_node.modelName, "Picture Mode", _node.IPAddress, _node.inputSource, 4660);
                    _node.DeviceRuntime = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Operation Time", _node.IPAddress, 10, 4660);
                    _node.DeviceVersion = await MdaCommand.Instance.AyncRead(Util.ZALLARO_MONITOR_FIRMWARE, _node.IPAddress, 4660);
                    _node.subnetMask = await MdaCommand.Instance.AyncReadNetworkSettings(Util.ZALLARO_MONITOR_SUBNETMASK, _node.IPAddress, 4660);
                    _node.defaultGateway = await MdaCommand.Instance.AyncReadNetworkSettings(Util.ZALLARO_MONITOR_DEFAULTGATE, _node.IPAddress, 4660);
                    _node.wolStatus = await MdaCommand.Instance.AyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, _node.IPAddress, 4660);

                    // Button lock, IR lock and air ionizer are queried only when the model's
                    // function list supports them. Otherwise the field shows N/A and no request is
                    // sent.
                    _node.keyLock = MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "Button Control") == true ?
                                    await MdaCommand.Instance.GetEnableDisableByCommand(_node.modelName, "Button Control", _node.IPAddress, 4660) : "N/A";

                    _node.remoteLock = MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "IR Control") == true ?
                                       await MdaCommand.Instance.GetEnableDisableByCommand(_node.modelName, "IR Control", _node.IPAddress, 4660) : "N/A";

                    _node.airIonizer = MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "Air Ionizer") == true ?
                       await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Air Ionizer", _node.IPAddress, 4660) : "N/A";

                    // The colour-menu readings are awaited one after another, like every read
                    // above, so each waits for the previous request to finish.
                    _node.CM_brightness = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Brightness", _node.IPAddress, 4660);
                    _node.CM_contrast = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "contrast", _node.IPAddress, 4660);
                    _node.CM_sharpnesss = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Sharpness", _node.IPAddress, 4660);
                    _node.CM_colorTemp = await MdaCommand.Instance.GetdiscreteNameByCommand(_node.modelName, "Color Temp", _node.IPAddress, 4660);
                    _node.CM_hue = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "hue", _node.IPAddress, 4660);
                    _node.CM_chroma = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Chroma", _node.IPAddress, 4660);
                }
            }
            else
            {
                ClearTreeNode();
            }
        }
    }

    /// <summary>
    /// Monitor variant that sends cloud item commands through the embedded-monitor path, identified
    /// by model name and IP address.
    /// </summary>
    class NonSmartMonitorDevice : MonitorDevice
    {

        public NonSmartMonitorDevice(MDATreeNode node) : base(node)
        {
        }
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            // Logs each cloud control request with model, command and value before sending it.
            Util.Log("[Cloud]ItemControlToEmbeddedMonitor model : " + _node.modelName + " - cmd : " + command + " value : "+value);

            return await this._lanCommunicater.ItemControlToEmbeddedMonitor(modelName: _node.modelName, command: command,
                                                                            value: value, ip: _node.IPAddress);
        }
    }

    /// <summary>
    /// Monitor variant that forwards the whole JSON control object to the smart-device path. The
    /// command and value strings are not used.
    /// </summary>
    class SmartMonitorDevice : MonitorDevice
    {

        public SmartMonitorDevice(MDATreeNode node) : base(node)
        {
        }
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return await this._lanCommunicater.ItemControlToSmartDevices(_node.IPAddress, jObj);
        }
    }
}
