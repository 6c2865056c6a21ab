/*
 * Polls a projector over the LAN and stores each answer on its tree node. Subclasses choose how
 * cloud control reaches the device. ExexutePrimaryCommand sets placeholders, reads the MAC only
 * while it is unknown, then reads power, error state and subtype. Each read passes the node's
 * current value and the caller's token source. ExexuteSecondaryCommand uses the stored power
 * status. When it is On, the method refreshes source, lamp, audio, picture and network settings,
 * plus brightness, altitude and monitor-out for a selected device. Otherwise it clears the node.
 * NonSmart builds a model-specific command string from the payload, while Smart forwards the raw
 * JSON.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool.factory
{
    class ProjectorDevice : DMSDevice
    {

        public ProjectorDevice(MDATreeNode node) : base(node)
        {
        }
        /// <summary>
        /// Passes the schedule entry and target node to the projector-specific schedule setter of
        /// the LAN communicater.
        /// </summary>
        public override async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            this._lanCommunicater.ScheduleSetToProjector(item, targetNode);
        }
        /// <summary>
        /// Projectors report no subnet, gateway, WOL, runtime, second light or ionizer, so these
        /// fields get N/A. The lock fields and version get empty strings.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {
            _node.subnetMask = "N/A";
            _node.defaultGateway = "N/A";
            _node.wolStatus = "N/A";

            _node.DeviceRuntime = "N/A";
            _node.light2Usage = "N/A";
            _node.keyLock = "";
            _node.remoteLock = "";
            _node.DeviceVersion = "";
            _node.airIonizer = "N/A";
        }
        /// <summary>
        /// Resets the readings of a projector that is not on. Unlike the monitor version, power
        /// status and input source are left untouched, and subnet, gateway and WOL keep the
        /// placeholders set above.
        /// </summary>
        public override void ClearTreeNode()
        {
            _node.lightUsage = "N/A";
            _node.light2Usage = "N/A";
            _node.DeviceVersion = "";

            _node.blank = "";
            _node.volume = "";
            _node.brightness = "";
            _node.muteMode = "";
            _node.lampMode = "";
            _node.pictureMode = "";
            _node.aspectRatio = "";

            _node.highAltitude = "";
            _node.network = "";
            _node.monitorOut = "";

            _node.keyLock = "";
            _node.remoteLock = "";
        }
        public override async Task ExexutePrimaryCommand(CancellationTokenSource _tokenSource)
        {
            SetUnnecessaryValueByType();

            // The MAC is requested only while it is empty or N/A, so once a read succeeds later
            // polls skip this request.
            if (_node.MacAddress == "" || _node.MacAddress == "N/A")
            {
                _node.MacAddress = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                        "Mac Address",_node.MacAddress, _tokenSource, 8000);
            }

            // The RJ45 MAC is always a copy of the main MAC for projectors; it has no separate
            // read.
            _node.MacRJ45 = _node.MacAddress;
            _node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                        "Power",_node.powerStatus, _tokenSource, 8000);
            // The error state, one of the ledErrorMapping texts or "N/A" without an error.
            _node.errorWarning = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Error", _node.errorWarning, _tokenSource);
            // The subtype starts from the model-name lookup. For combo subtypes the device itself
            // is asked, and only a reply of exactly ANDROID changes it to Android. Any other reply
            // keeps the lookup result.
            _node.SubType = Util.GetSubTypeFromJson(_node.modelName);

            if (Util.IsComboSubType(_node.SubType))
            {
                if (await MdaCommand.Instance.AyncReadByCommand(
                    Util.ZALLARO_PROJECTOR_SUBTYPE_CMD, _node.IPAddress, "", null,
                                                                8000) == "ANDROID")
                {
                    _node.SubType = "Android";
                }
            }
        }

        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource)
        {
            // Unlike the monitor, projectors are polled whatever ClientAgentState says; only the
            // power text decides.
            if (string.Compare(_node.powerStatus, "On", ignoreCase: true) == 0)
            {
                var time = DateTime.Now;
                var minite = time.Minute;

                // Same even-minute throttle as the monitor: at minute 14 every powered-on
                // projector is read, and at minute 15 only forced or selected ones are.
                if (_isForce | _isSelectedDevice || minite % 2 == 0)
                {
                    _node.inputSource = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Video Source", _node.inputSource, _tokenSource, 8000);
                    _node.lightUsage = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Lamp Hour", _node.lightUsage, _tokenSource, 8000);
                    _node.lampMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Lamp Mode", _node.lampMode, _tokenSource, 8000);
                    _node.volume = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Volume", _node.volume, _tokenSource, 8000);
                    _node.muteMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Mute", _node.muteMode, _tokenSource, 8000);
                    _node.pictureMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Picture Mode", _node.pictureMode, _tokenSource, 8000);
                    _node.blank = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Blank", _node.blank, _tokenSource, 8000);
                    _node.aspectRatio = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Aspect Ratio", _node.aspectRatio, _tokenSource, 8000);
                    _node.network = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Network standby", _node.network, _tokenSource, 8000);

                    // Embedded subtypes get an empty serial number and no request. Other subtypes
                    // are asked with a raw command, passing an empty current value and no token
                    // source.
                    if (Util.IsEmbededSubType(_node.SubType))
                    {
                        _node.serialNumber = "";
                    }
                    else
                    {
                        _node.serialNumber = await MdaCommand.Instance.AyncReadByCommand(
                            Util.ZALLARO_PROJECTOR_SERIALNUMBER_CMD, _node.IPAddress, "", null, 8000);
                    }
                }

                // Brightness, high altitude and monitor-out are read only for the selected device
                // and outside the even-minute check, so a selected projector refreshes them on
                // every call.
                if (_isSelectedDevice)
                {
                    _node.brightness = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Brightness",_node.brightness, _tokenSource, 8000);
                    // High altitude is read with a literal command string rather than a function
                    // name from the model table.
                    _node.highAltitude = await MdaCommand.Instance.AyncReadByCommand(
                        "*highaltitude=?#", _node.IPAddress, _node.highAltitude, _tokenSource, 8000);
                    _node.monitorOut = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
                                                "Monitor Out",_node.monitorOut, _tokenSource, 8000);
                }
            }
            else
            {
                ClearTreeNode();
            }
        }
    }

    class NonSmartProjectorDevice:ProjectorDevice
    {
        public NonSmartProjectorDevice(MDATreeNode node) : base(node){ }
        /// <summary>
        /// Maps the cloud payload name to a table command for this device type, which also reports
        /// whether it is a subcommand. Then it builds the model-specific command string from that
        /// command and the value, and sends the string to the projector.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            var bSubCommand = false;
            var cmd = MdaCommand.Instance.getCommandOfTableByPayload(command, _node.deviceType, out bSubCommand);
            var sendCommand = MdaCommand.Instance.getCommandByModelName(_node.modelName,cmd,value,bSubCommand);

            return await this._lanCommunicater.ItemControlToEmbeddedProjector(_node.IPAddress, sendCommand);
        }
    }

    class SmartProjectorDevice : ProjectorDevice
    {
        public SmartProjectorDevice(MDATreeNode node) : base(node){}
        /// <summary>
        /// Smart projectors receive the cloud JSON unchanged; the command and value strings are not
        /// used.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return await this._lanCommunicater.ItemControlToSmartDevices(_node.IPAddress, jObj);
        }
    }
}
