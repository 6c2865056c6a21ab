/*
 * Polls a WPS unit over the LAN. The primary pass marks the display and network fields it lacks
 * and reads power. The secondary pass, only when power is On, reads subtype, MAC, serial number
 * and firmware. When the unit is not on, ClearTreeNode blanks the display fields and leaves
 * identity values from earlier polls in place.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool.factory
{
    class WPSDevice : DMSDevice
    {

        public WPSDevice(MDATreeNode node) : base(node){ }
   
        /// <summary>
        /// Most display and network fields become N/A because this unit does not report them, while
        /// the lock fields become empty strings.
        /// </summary>
        public override void SetUnnecessaryValueByType()
		{
			this._node.inputSource = "N/A";
			this._node.lightUsage = "N/A";
			this._node.lampMode = "N/A";
            this._node.blank = "N/A";
			this._node.pictureMode = "N/A";
			this._node.aspectRatio = "N/A";
			this._node.muteMode = "N/A";
			this._node.subnetMask = "N/A";
			this._node.defaultGateway = "N/A";
            this._node.wolStatus = "N/A";
            this._node.DeviceRuntime = "N/A";
			this._node.light2Usage = "N/A";
			this._node.keyLock = "";
			this._node.remoteLock = "";
			this._node.airIonizer = "N/A";

		}
		public override void ClearTreeNode()
		{
			this._node.lightUsage = "N/A";
			this._node.light2Usage = "N/A";
			this._node.blank = "";
			this._node.volume = "";
			this._node.brightness = "";
			this._node.muteMode = "";
			this._node.lampMode = "";
			this._node.pictureMode = "";
			this._node.aspectRatio = "";
			this._node.highAltitude = "";
			this._node.network = "";
			this._node.monitorOut = "";
			this._node.keyLock = "";
			this._node.remoteLock = "";
			this._node.airIonizer = "";
		}
        /// <summary>
        /// Only power is read here, and ExexuteSecondaryCommand relies on it to choose between
        /// reading identity and clearing.
        /// </summary>
        public override async Task ExexutePrimaryCommand(CancellationTokenSource _tokenSource)
		{
			this.SetUnnecessaryValueByType();
			this._node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,"Power", this._node.powerStatus, _tokenSource, 8000);
		}

        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource)
		{
			if (string.Compare(this._node.powerStatus, "On", true) == 0)
			{
				// Unlike monitors and projectors, identity is refreshed on every powered-on poll,
				// with no even-minute throttle or selection check.
				this._node.SubType = Util.GetSubTypeFromJson(this._node.modelName);

                this._node.MacAddress = await MdaCommand.Instance.AyncReadByFunc(_node.modelName,_node.IPAddress,
												                                    "Mac Address",this._node.MacAddress, _tokenSource, 8000);
				// The RJ45 MAC is a copy of the main MAC rather than a separate read.
				this._node.MacRJ45 = this._node.MacAddress;
				this._node.serialNumber = await MdaCommand.Instance.AyncReadByCommand(
                    Util.ZALLARO_WPS_SERIALNUMBER_CMD, _node.IPAddress, "", null, 8000);
				this._node.DeviceVersion = await MdaCommand.Instance.AyncReadByCommand(
                    Util.ZALLARO_WPS_FIRMWARE_CMD, _node.IPAddress, "", null, 8000);

			}
			else
			{
                ClearTreeNode();
			}

        }
    }
}
