/*
 * Polls one networked display device and writes what it reads into that device's tree node.
 * SendCommandToDevice chooses a path from the exact deviceType string. Each path first overwrites
 * fields that do not apply to that type, then reads identifiers, then reads power. Further status
 * reads happen only when power reads "On"; any other power state sends the node through
 * ClearTreeNode to a standby view. Every read awaits the shared MdaCommand.Instance one call at a
 * time, so node fields are written in the order shown.
 */
using log4net;
using System;
using System.Text;
using System.Threading.Tasks;

namespace mdaTool.factory
{
    /// <summary>
    /// The class has no fields, so each call works only on the node passed to it.
    /// </summary>
    class CommandFactory
    {
        /// <summary>
        /// Runs at the start of every poll, so fields that do not apply to the device type show
        /// "N/A" or blank even if a previous poll filled them. The projector and WPS branches set
        /// the same five fields.
        /// </summary>
        private void SetUnnecessaryValueByType(MDATreeNode node)
        {
            if (Util.IsMonitor(node.deviceType))
            {
                node.errorWarning = "N/A";
                node.lampMode = "";
                node.network = "";
                node.monitorOut = "";
                node.lightUsage = "N/A";
                node.light2Usage = "N/A";
                node.deviceStatus = "N/A";
            }
            else if (Util.IsProjector(node.deviceType))
            {
                node.subnetMask = "N/A";
                node.defaultGateway = "N/A";
                node.wolStatus = "N/A";
                node.DeviceRuntime = "N/A";
                node.light2Usage = "N/A";
            }
            else if (Util.IsWPS(node.deviceType))
            {
                node.subnetMask = "N/A";
                node.defaultGateway = "N/A";
                node.wolStatus = "N/A";
                node.DeviceRuntime = "N/A";
                node.light2Usage = "N/A";
            }
        }
        /// <summary>
        /// Used when power is anything other than "On". It overwrites powerStatus with "Standby"
        /// even if the read returned some other text, and blanks the per-type status fields so
        /// values from an earlier powered-on poll do not linger.
        /// </summary>
        private void ClearTreeNode(MDATreeNode node)
        {
            node.powerStatus = "Standby";
            node.inputSource = "N/A";

            if (Util.IsMonitor(node.deviceType))
            {
                // For a monitor, the standby view shows blank as "On".
                node.blank = "On";
                node.subnetMask = "N/A";
                node.defaultGateway = "N/A";
                node.wolStatus = "N/A";
                node.CM_colorTemp = "N/A";
            }
            else if (Util.IsProjector(node.deviceType))
            {
                node.lightUsage = "N/A";
                node.light2Usage = "N/A";
                node.blank = "";
                node.volume = "";
                node.brightness = "";
                node.muteMode = "";
                node.lampMode = "";
                node.pictureMode = "";
                node.aspectRatio = "";
                node.highAltitude = "";
                node.network = "";
                node.monitorOut = "";
                node.DeviceID = "";
            }
            else if (Util.IsWPS(node.deviceType))
            {
                node.lightUsage = "N/A";
                node.light2Usage = "N/A";
                node.blank = "";
                node.volume = "";
                node.brightness = "";
                node.muteMode = "";
                node.lampMode = "";
                node.pictureMode = "";
                node.aspectRatio = "";
                node.highAltitude = "";
                node.network = "";
                node.monitorOut = "";
                node.DeviceID = "";
            }
        }
        /// <summary>
        /// Only the power state is polled for this type. The tokenSource is passed through so the
        /// caller can cancel the read.
        /// </summary>
        async Task SendCommandToWPS(MDATreeNode node,
            System.Threading.CancellationTokenSource tokenSource)
        {
            this.SetUnnecessaryValueByType(node);

            // Unlike the projector reads, this call passes an extra 8000 argument.
            node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Power", node.powerStatus, tokenSource, 8000);
           
        }
        async Task SendCommandToProjector(MDATreeNode node,
            System.Threading.CancellationTokenSource tokenSource,
            bool isSelectedDevice,
            bool isForce)
        {
            // Blanking comes first, so the reads below can refill shared fields such as
            // lightUsage.
            this.SetUnnecessaryValueByType(node);

            // Assumes modelName is present in models and that its response lists at least one
            // device entry; only the first entry's sub_type is used.
            node.SubType = MdaCommand.Instance.models[node.modelName].response.devices[0].sub_type;

            //step 1 : Get MacAddress and convert to Device Id
            if ((node.MacAddress == "") || (node.MacAddress == "N/A"))
            {
                //If MacAddress does not exist, get it. [W11000P 5]                
                node.MacAddress = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Mac Address", node.MacAddress, tokenSource);

                // DeviceID is the Base64 of the MAC text's bytes. For example, "00:11" gives bytes
                // 30 30 3A 31 31, which encode to "MDA6MTE=". The MAC is only fetched while it is
                // empty or "N/A", so later polls reuse the stored value.
                node.DeviceID = ((node.MacAddress != "N/A") && (node.MacAddress != "")) ? Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(node.MacAddress)) : "N/A";
                 
            }

            // Step 2 : Get power status
            node.MacRJ45 = node.MacAddress;
            // Each read receives the field's current value along with the function name, and the
            // awaited result replaces that field.
            node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Power", node.powerStatus, tokenSource);

            if (node.powerStatus == "On")
            {
                //Step 3 : Get status.
                int min = DateTime.Now.Minute;

                // This is a non-short-circuit OR over plain values. A device that is neither
                // selected nor forced gets the full status read only in even minutes: at minute 14
                // it reads, at minute 15 it skips and keeps its old values.
                if (isForce | isSelectedDevice | (min % 2 == 0))
                {
                    node.inputSource = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Video Source", node.inputSource, tokenSource);
                    node.lightUsage = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Lamp Hour", node.lightUsage, tokenSource);
                    node.lampMode = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Lamp Mode", node.lampMode, tokenSource);
                    node.blank = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Blank", node.blank, tokenSource);
                    node.volume = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Volume", node.volume, tokenSource);
                    node.muteMode = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Mute", node.muteMode, tokenSource);                    
                    node.pictureMode = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Picture Mode", node.pictureMode, tokenSource);
                    node.aspectRatio = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Aspect Ratio", node.aspectRatio, tokenSource);

                    // ReadSerialNumber
                    if (Util.IsEmbededSubType(node.SubType))
                    {
                        // The serial number depends on sub type. Embedded sub types get the
                        // literal "embeded", and any sub type that is neither embedded nor combo
                        // gets "android".
                        node.serialNumber = "embeded";
                    }else if (Util.IsComboSubType(node.SubType))
                    {                        
                        // Only an empty string triggers the read, so the device is queried once
                        // and the result is kept. A null serialNumber is not read.
                        if (node.serialNumber == string.Empty)
                        {
                            // This call passes no tokenSource, unlike the other reads in this
                            // method.
                            node.serialNumber = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SERIALNUMBER_CMD, node.IPAddress, "");
                        }
                    }
                    else
                    {
                        node.serialNumber = "android";
                    }
                    
                }
                // These reads depend only on selection, not on the minute or isForce, so a forced
                // but unselected device never refreshes brightness, altitude or the standby
                // settings.
                if (isSelectedDevice)
                {
                    node.brightness = await MdaCommand.Instance.AyncReadByFunc(node.modelName, node.IPAddress, "Brightness", node.brightness, tokenSource);
                    // [PJ 224]
                    node.highAltitude = await MdaCommand.Instance.AyncReadByCommand("*highaltitude=?#", node.IPAddress, node.highAltitude, tokenSource);
                    // Standby network
                    node.network = await MdaCommand.Instance.AyncReadByCommand("*standbynet=?#", node.IPAddress, node.network, tokenSource);
                    // Standby monitor out
                    node.monitorOut = await MdaCommand.Instance.AyncReadByCommand("*standbymnt=?#", node.IPAddress, node.monitorOut, tokenSource);
                }
            }
            else
            {
                // Power is not "On", so the node is reset to the standby view and powerStatus
                // becomes "Standby".
                ClearTreeNode(node);
            }
        }
        /// <summary>
        /// No CancellationTokenSource is taken, so none of the monitor reads below can be cancelled
        /// through the caller's token.
        /// </summary>
        async Task SendCommandToMonitor(MDATreeNode node,
            bool isSelectedDevice,
            bool isForce)
        {
            this.SetUnnecessaryValueByType(node);

            // Same lookup as in the projector path; the model must be known and must have at least
            // one device entry.
            node.SubType = MdaCommand.Instance.models[node.modelName].response.devices[0].sub_type;


            // [M137][LP2] : Step 1 : Read Mac Address
            node.MacAddress = await MdaCommand.Instance.AyncReadMACAddress(Util.ZALLARO_MONITOR_MACADDRESS, node.IPAddress);

            // Step 2 : Read RJ45 Address
            node.MacRJ45 = await MdaCommand.Instance.AyncReadMACAddress(Util.ZALLARO_MONITOR_RJ45_MAC, node.IPAddress);

            // Step 3 : Read Serial Number
            node.serialNumber = await MdaCommand.Instance.AyncRead(Util.ZALLARO_MONITOR_SERIALNUMBER, node.IPAddress);

            // The RJ45 MAC is preferred for the ID when it holds a real value. "N/A", empty, or
            // all zeros counts as missing.
            if (((node.MacRJ45 != "N/A") && (node.MacRJ45 != "") && (node.MacRJ45 != "00:00:00:00:00:00")))
            {
                node.DeviceID = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(node.MacRJ45));
            }
            else
            {
                // Fallback: the primary MAC is copied into MacRJ45 and encoded without any check,
                // so an "N/A" value still yields an ID, and an empty one yields an empty ID.
                node.MacRJ45 = node.MacAddress;
                node.DeviceID = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(node.MacRJ45));
            }

            // Unlike the projector path, the MAC, serial number and DeviceID above are re-read on
            // every poll, before power is checked.
            node.powerStatus = await MdaCommand.Instance.GetOnOffByCommand(node.modelName, "Power", node.IPAddress);

            if (node.powerStatus == "On")
            {
                // A powered-on smart device whose ClientAgentState is "Agent" gets no further
                // reads here, and its status fields keep whatever values they already had.
                if (Util.IsNonSmartDevice(node.SubType) || node.ClientAgentState != "Agent")
                {
                    int min = DateTime.Now.Minute;

                    // Same every-other-minute throttle as the projector path: a selected device, a
                    // forced poll, or an even minute.
                    if (isForce | isSelectedDevice | (min % 2 == 0))
                    {                                                    
                        // blank is set to "Off" directly, not read from the device.
                        node.blank = "Off";
                        node.inputSource = await MdaCommand.Instance.GetdiscreteNameByCommand(node.modelName, "Video Source", node.IPAddress);
                        node.volume = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Volume", node.IPAddress);
                        node.brightness = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Backlight", node.IPAddress);
                        node.muteMode = await MdaCommand.Instance.GetOnOffByCommand(node.modelName, "Mute", node.IPAddress);
                        // Aspect ratio and picture mode receive the input source just read, so the
                        // video source read must stay before them.
                        node.aspectRatio = await MdaCommand.Instance.GetAspectRatioByCommand(node.modelName, "Aspect Ratio", node.IPAddress, node.inputSource);
                        node.pictureMode = await MdaCommand.Instance.GetPictureModeByCommand(node.modelName, "Picture Mode", node.IPAddress, node.inputSource);                        

                        //[M137] Device Run Time
                        node.DeviceRuntime = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Operation Time", node.IPAddress, 10, 4660);
                        // device version - [M137, LP2]
                        node.DeviceVersion = await MdaCommand.Instance.AyncRead(Util.ZALLARO_MONITOR_FIRMWARE, node.IPAddress);

                        // network info - Subnet mask, Default gateway
                        node.subnetMask = await MdaCommand.Instance.AyncReadNetworkSettings(Util.ZALLARO_MONITOR_SUBNETMASK, node.IPAddress);
                        // Subnet mask and gateway are read here only when powered on. In standby,
                        // ClearTreeNode replaces them with "N/A".
                        node.defaultGateway = await MdaCommand.Instance.AyncReadNetworkSettings(Util.ZALLARO_MONITOR_DEFAULTGATE, node.IPAddress);

                        //WOL Status - ON / OFF
                        node.wolStatus = await MdaCommand.Instance.AyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, node.IPAddress);

                        //Key Lock - Enable / Disable
                        node.keyLock = MdaCommand.Instance.IsSupportFunctionName(node.modelName, "Button Control") ? await MdaCommand.Instance.GetEnableDisableByCommand(node.modelName, "Button Control", node.IPAddress) : "N/A";

                        //IR Lock = Enable / Disable
                        node.remoteLock = MdaCommand.Instance.IsSupportFunctionName(node.modelName, "IR Control") ? await MdaCommand.Instance.GetEnableDisableByCommand(node.modelName, "IR Control", node.IPAddress) : "N/A";

                        // These CM_ fields use different function names from the fields above:
                        // Brightness here, while node.brightness uses Backlight.
                        node.CM_brightness = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Brightness", node.IPAddress);
                        node.CM_contrast = await MdaCommand.Instance.GetValueByCommand(node.modelName, "contrast", node.IPAddress);
                        node.CM_sharpnesss = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Sharpness", node.IPAddress);
                        node.CM_colorTemp = await MdaCommand.Instance.GetdiscreteNameByCommand(node.modelName, "Color Temp", node.IPAddress);
                        node.CM_hue = await MdaCommand.Instance.GetValueByCommand(node.modelName, "hue", node.IPAddress);
                        node.CM_chroma = await MdaCommand.Instance.GetValueByCommand(node.modelName, "Chroma", node.IPAddress);
                    }
                }
            }
            else
            {
                // The monitor standby view keeps the MAC, serial number and DeviceID read above,
                // and resets power, input, blank and network fields.
                ClearTreeNode(node);
            }
        }
        /// <summary>
        /// The match is on exact lowercase strings. Any other deviceType does nothing and leaves
        /// the node as it was. Only the projector and WPS paths receive tokenSource and, for WPS,
        /// ignore the selection and force flags.
        /// </summary>
        public async Task SendCommandToDevice(MDATreeNode node,
            System.Threading.CancellationTokenSource tokenSource,
            bool isSelectedDevice,
            bool isForce)
        {
            switch (node.deviceType)
            {
                case "monitor":
                    await SendCommandToMonitor(node, isSelectedDevice, isForce);
                    break;
                case "projector":
                    await SendCommandToProjector(node, tokenSource,isSelectedDevice, isForce);
                    break;
                case "wps":
                    await SendCommandToWPS(node, tokenSource);
                    break;
            }
        }
    }
}
