/*
 * Turns an incoming message topic into a TopicInfomation record and builds the JSON state
 * documents exchanged with a device shadow. The constructor stores the topic. TopicParser splits
 * it into device id, operation and action. getDeviceInfomationByMacAddress then fills in IP
 * address, device type and model from the first MDATreeNode whose colon-free MAC or serial number
 * equals that id, and getTopicInformation hands back the shared record. Separately, the Set
 * methods each wrap one key in a state.desired or state.reported skeleton through
 * CombileJSONString, and ReportDeviceStatus rebuilds a per-type value dictionary with
 * AssignCommandValue before copying it into state.reported.status.
 */
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace mdaTool.Services
{
    internal class APIAdapter
    {
        public readonly List<String> nonShadowList = new List<string>()
        {
            "wallpaper",
            "scheduling",
            "schedule",
            "status",
            "direct-command",
            "fm",
            "schedule_fm",
        };
        private String _topic;
        private String _payload;
        /// <summary>
        /// Filled by AssignCommandValue for projector nodes and read back by ReportDeviceStatus; it
        /// is replaced with a new dictionary on each such call.
        /// </summary>
        private Dictionary<string, string> _projectorCommandValue { get; set; }
        /// <summary>
        /// Filled by AssignCommandValue for every node whose type is not "projector" and read back
        /// by ReportDeviceStatus; it is replaced on each such call.
        /// </summary>
        private Dictionary<string, string> _displayCommandValue { get; set;}

        /// <summary>
        /// Every field starts as "N/A" and keeps it when parsing or the node lookup does not reach
        /// it, so callers test for that text rather than for null.
        /// </summary>
        public class TopicInfomation
        {
            public String LocalAgentId = "N/A";
            public String DeviceUId = "N/A";
            public String Operation = "N/A";
            public String Action = "N/A";
            public String IPAddress = "N/A";
            public String DeviceType = "N/A";
            public String ModelName = "N/A";
            public String SubType = "N/A";
        }
        /// <summary>
        /// Created in the three-argument constructor and returned as the same instance by
        /// getTopicInformation, so changes a caller makes to it are seen here too.
        /// </summary>
        private TopicInfomation _topicInfo;

        public APIAdapter()
        {

        }
        public APIAdapter(String topic, String payload, IEnumerable<MDATreeNode> mdaNodes)
        {
            _topic = topic;
            _payload = payload;
            _topicInfo = new TopicInfomation();
            // Parsing is skipped when topic or payload is the empty string or no node list is
            // given; the record then keeps all its "N/A" fields.
            if (topic != String.Empty && payload != String.Empty && mdaNodes != null)
            {
                TopicParser(mdaNodes);
            }
            else
            {
                Util.Log("[Cloud]topic || payload || mdaNodes is null or empty");
            }
        }
        /// <summary>
        /// Reduces a status string to a flag. "", "N/A" or "-1" in any case give "n/a", a
        /// case-insensitive match with target gives "1", and anything else gives "0": "ON" against
        /// "on" gives "1", while "standby" gives "0". A null source is not caught by the first
        /// test, because String.Compare ranks null below "", so null yields "0".
        /// </summary>
        private String APICompare(String source, String target)
        {
            String result = "n/a";
            bool x = false;
            if (String.Compare(source, "", true) == 0
                || String.Compare(source, "N/A", true) == 0
                || String.Compare(source, "-1", true) == 0)
            {
                return result;
            }
            else
            {
                if (String.Compare(source, target, true) == 0)
                {
                    x = true;
                }
                if (!x)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
        }
        /// <summary>
        /// Passes source through unchanged unless it is null, "", "N/A" or "-1" in any case, all of
        /// which become "n/a"; for example "25" stays "25".
        /// </summary>
        private String APICompare(String source)
        {
            bool x = false;
            if (source == null)
            {
                x = true;
            }
            else if (String.Compare(source, "", true) == 0
                || String.Compare(source, "N/A", true) == 0
                || String.Compare(source, "-1", true) == 0)
            {
                x = true;
            }
            if (!x)
            {
                return source;
            }
            else
            {
                return "n/a";
            }
        }
        /// <summary>
        /// Returns true and copies IP address, device type and model into _topicInfo from a node
        /// whose MAC with colons removed, or whose serial number, equals deviceID with case
        /// counted. For example, MAC "00:11:22:AA:BB:CC" matches id "001122AABBCC". With no match,
        /// the fields keep "N/A" and false is returned.
        /// </summary>
        private bool getDeviceInfomationByMacAddress(String deviceID, IEnumerable<MDATreeNode> nodes)
        {
            bool status = false;
            //Self check local Agent.
            if (String.Compare(deviceID, 0, "agent_", 0, 6) == 0)
            {
                Util.Log("[Cloud]Get topic from Local Agent self");
                return status;
            }

            foreach (var node in nodes)
            {
                if (String.Compare(deviceID, node.MacRJ45.Replace(":", "")) == 0 || String.Compare(deviceID, node.serialNumber) == 0)
                {
                    _topicInfo.IPAddress = node.IPAddress;
                    _topicInfo.DeviceType = node.deviceType;
                    _topicInfo.ModelName = node.modelName;
                    status = true;
                    // Stops at the first match, so when several nodes share an id the earliest one
                    // in the sequence wins.
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// Splits _topic into DeviceUId, Operation and Action using one of two layouts, then looks
        /// the device up in mdaNodes unless the id is "all". LocalAgentId is set first, even when
        /// the topic cannot be split.
        /// </summary>
        private void TopicParser(IEnumerable<MDATreeNode> mdaNodes)
        {
            var localAgentId = Util.LocalAgentID(true);
            _topicInfo.LocalAgentId = localAgentId;
            //From AWS topic will have $aws/thing ....
            if (_topic.IndexOf("$aws") >= 0)
            {
                // In this layout the device id follows a fixed prefix that includes the configured
                // environment setting. Example with tmp = "D1/shadow/get/accepted": end = 2 gives
                // "D1", start = 3 + 6 = 9 points at the "/" after "shadow", and end2 = 13 gives
                // Operation "get" and Action "accepted".
                string format1 = $"zallaro-{ConfigSetting.Default.DmsAgentEnvSetting}-";
                string tmp = _topic.Substring(_topic.IndexOf(format1) + format1.Length);
                int end = tmp.IndexOf("/");
                int start = tmp.IndexOf("shadow/") + "shadow".Length;
                int end2 = tmp.LastIndexOf("/");
                _topicInfo.DeviceUId = tmp.Substring(0, end);
                _topicInfo.Operation = tmp.Substring(start + 1, end2 - start - 1);
                _topicInfo.Action = tmp.Substring(end2 + 1);
            }
            else
            {
                // Skips the local agent id and the "/" after it. Example: topic
                // "agent_A/001122AABBCC/power/set" leaves "001122AABBCC/power/set", so _end = 12
                // and _start2 = 18 give DeviceUId "001122AABBCC", Operation "power" and Action
                // "set".
                var top = _topic.Substring(_topic.IndexOf(localAgentId) + localAgentId.Length + 1);
                int _end = top.IndexOf("/");
                int _start2 = top.LastIndexOf("/");
                // When the remainder has fewer than two "/" after its first character, the fields
                // keep "N/A".
                if (_end > 0 && _start2 > _end)
                {
                    _topicInfo.DeviceUId = top.Substring(0, _end);
                    _topicInfo.Operation = top.Substring(_end + 1, _start2 - _end - 1);
                    // Everything between the first and last "/" counts as the operation, so a
                    // nested path such as "schedule/fm" becomes "schedule_fm".
                    if (_topicInfo.Operation.Contains('/'))
                    {
                        _topicInfo.Operation = _topicInfo.Operation.Replace('/', '_');
                    }
                    _topicInfo.Action = top.Substring(_start2 + 1);
                }
            }

            bool status = false;
            //if is sub topic "All" MDA or agent need to do something.
            if (_topicInfo.DeviceUId != "all")
            {
                status = getDeviceInfomationByMacAddress(_topicInfo.DeviceUId, mdaNodes);
            }
            mdaTool.Util.Log("[Cloud] To get device information by mac address[" + _topicInfo.DeviceUId + "] status = " + status.ToString());
        }

        /// <summary>
        /// Returns the shared record built by the constructor; the two log lines are written only
        /// when LocalAgentId does not start with "agent_".
        /// </summary>
        public TopicInfomation getTopicInformation()
        {
            if (String.Compare(_topicInfo.LocalAgentId, 0, "agent_", 0, 6) != 0)
            {
                Util.Log("[Cloud]topic is " + _topicInfo.LocalAgentId + "/" + _topicInfo.DeviceUId + "/" + _topicInfo.Operation + "/" + _topicInfo.Action);
                Util.Log("[Cloud]ip address is " + _topicInfo.IPAddress + " device type is " + _topicInfo.DeviceType);
            }
            return _topicInfo;
        }

        /// <summary>
        /// Adds one property to j in place and returns that same object. With Installation true the
        /// property goes directly under state.link; otherwise it goes under state.link.status,
        /// which must already exist as an object. The text "null", which is the default, is written
        /// as a JSON null, so the literal string "null" cannot be sent; any other value is written
        /// as a string. JObject.Add throws if the key is already present.
        /// </summary>
        private JObject CombileJSONString(JObject j, string key, string link, bool Installation, string value = "null")
        {
            JObject status;
            if (Installation)
            {
                status = (JObject)j["state"][link];
            }
            else
            {
                status = (JObject)j["state"][link]["status"];
            }

            if (value == "null")
            {
                status.Add(key, null);
            }
            else
            {
                status.Add(key, value);
            }
            return j;
        }

        /// <summary>
        /// Produces {"state":{"desired":{"status":{key:null}}}}; key "volume", for example,
        /// requests a desired status of volume: null.
        /// </summary>
        public JObject SetStatusRequest(string key)
        {
            JObject json = JObject.FromObject(new
            {
                state = new
                {
                    desired = new
                    {
                        status = new { }
                    }
                }
            });
            return CombileJSONString(json, key, "desired", false, "null");
        }

        /// <summary>
        /// Produces {"state":{"desired":{key:"0"}}}: the key sits directly under desired with the
        /// string "0", not inside a status object.
        /// </summary>
        public JObject SetInstallationRequest(string key)
        {
            JObject json = JObject.FromObject(new
            {
                state = new
                {
                    desired = new
                    {

                    }
                }
            });
            return CombileJSONString(json, key, "desired", true, "0");
        }

        /// <summary>
        /// Produces {"state":{"reported":{"status":{command:value}}}}; passing value "null" reports
        /// a JSON null instead of that text.
        /// </summary>
        public JObject SetResponse(string command, string value)
        {
            JObject json = JObject.FromObject(new
            {
                state = new
                {
                    reported = new
                    {
                        status = new { }
                    }
                }
            });
            return CombileJSONString(json, command, "reported", false, value);
        }

        /// <summary>
        /// Rebuilds the dictionary for the node's type: "projector" fills _projectorCommandValue,
        /// any other type fills _displayCommandValue, and the other dictionary is left as it was.
        /// Fields passed with a target go through the two-argument APICompare and become "1", "0"
        /// or "n/a". The other fields keep their text unless it is empty, "N/A" or "-1", and fields
        /// with no source are fixed at "n/a". An exception is caught and ignored, which leaves the
        /// keys added before it in place.
        /// </summary>
        private void AssignCommandValue(MDATreeNode node)
        {
            try
            {
                if (node.deviceType == "projector")
                {
                    _projectorCommandValue = new Dictionary<string, string>();
                    _projectorCommandValue.Add("power", APICompare(node.powerStatus, "on"));
                    _projectorCommandValue.Add("volume", APICompare(node.volume));
                    _projectorCommandValue.Add("audio_mute", APICompare(node.muteMode, "on"));
                    _projectorCommandValue.Add("aspect_ratio_projector", APICompare(node.aspectRatio));
                    _projectorCommandValue.Add("picture_mode", APICompare(node.pictureMode));
                    _projectorCommandValue.Add("input_source_projector", APICompare(node.inputSource));
                    _projectorCommandValue.Add("light_mode", APICompare(node.lampMode));
                    _projectorCommandValue.Add("blank", APICompare(node.blank, "on"));
                    _projectorCommandValue.Add("standby_setting_network", APICompare(node.network, "on"));
                    _projectorCommandValue.Add("standby_setting_monitor_out", APICompare(node.monitorOut, "on"));
                    _projectorCommandValue.Add("brightness", APICompare(node.brightness));
                    _projectorCommandValue.Add("serial", APICompare(node.serialNumber));
                    _projectorCommandValue.Add("ip_addr", APICompare(node.IPAddress));
                    _projectorCommandValue.Add("sys_fw_ver", APICompare(node.DeviceVersion));
                    _projectorCommandValue.Add("net_cfg_type", "n/a");
                    _projectorCommandValue.Add("cpu_util", "n/a");
                    _projectorCommandValue.Add("mem_util", "n/a");
                    _projectorCommandValue.Add("stor_util", "n/a");
                    _projectorCommandValue.Add("netw_util", "n/a");
                    _projectorCommandValue.Add("subnet_mask", APICompare(node.subnetMask));
                    _projectorCommandValue.Add("default_gateway", APICompare(node.defaultGateway));
                    _projectorCommandValue.Add("total_memory_size", "n/a");
                    _projectorCommandValue.Add("usage_memory_size", "n/a");
                    _projectorCommandValue.Add("total_storage", "n/a");
                    _projectorCommandValue.Add("remaining_storage", "n/a");
                    _projectorCommandValue.Add("light_usage", APICompare(node.lightUsage));
                    _projectorCommandValue.Add("light2_usage", APICompare(node.light2Usage));
                    _projectorCommandValue.Add("filter_usage", APICompare(node.filterUsage));
                    _projectorCommandValue.Add("high_altitude", APICompare(node.highAltitude));
                }
                else
                {
                    _displayCommandValue = new Dictionary<string, string>();
                    _displayCommandValue.Add("power", APICompare(node.powerStatus, "on"));
                    _displayCommandValue.Add("volume", APICompare(node.volume));
                    _displayCommandValue.Add("audio_mute", APICompare(node.muteMode, "on"));
                    _displayCommandValue.Add("aspect_ratio", APICompare(node.aspectRatio));
                    _displayCommandValue.Add("picture_mode", APICompare(node.pictureMode));
                    _displayCommandValue.Add("input_source", APICompare(node.inputSource));
                    _displayCommandValue.Add("backlight", APICompare(node.brightness, "on"));
                    // Reads the same powerStatus as "power", but passes it through as text instead
                    // of reducing it to "1" or "0".
                    _displayCommandValue.Add("power_shutdown", APICompare(node.powerStatus));
                    _displayCommandValue.Add("key_control", APICompare(node.keyLock, "on"));
                    _displayCommandValue.Add("ir_remote_control", APICompare(node.remoteLock, "on"));
                    _displayCommandValue.Add("contrast", APICompare(node.CM_contrast));
                    _displayCommandValue.Add("brightness", APICompare(node.CM_brightness));
                    _displayCommandValue.Add("sharpness", APICompare(node.CM_sharpnesss));
                    _displayCommandValue.Add("chroma", APICompare(node.CM_chroma));
                    _displayCommandValue.Add("color_temperature", APICompare(node.CM_colorTemp));
                    _displayCommandValue.Add("hue", APICompare(node.CM_hue));
                    _displayCommandValue.Add("wol", APICompare(node.wolStatus, "on"));
                    _displayCommandValue.Add("air_ionizer", APICompare(node.airIonizer, "on"));
                    _displayCommandValue.Add("serial", APICompare(node.serialNumber));
                    _displayCommandValue.Add("ip_addr", APICompare(node.IPAddress));
                    _displayCommandValue.Add("sys_fw_ver", APICompare(node.DeviceVersion));
                    _displayCommandValue.Add("device_runtime", APICompare(node.DeviceRuntime));
                    _displayCommandValue.Add("net_cfg_type", "n/a");
                    _displayCommandValue.Add("cpu_util", "n/a");
                    _displayCommandValue.Add("mem_util", "n/a");
                    _displayCommandValue.Add("stor_util", "n/a");
                    _displayCommandValue.Add("netw_util", "n/a");
                    _displayCommandValue.Add("subnet_mask", APICompare(node.subnetMask));
                    _displayCommandValue.Add("default_gateway", APICompare(node.defaultGateway));
                    _displayCommandValue.Add("total_memory_size", "n/a");
                    _displayCommandValue.Add("usage_memory_size", "n/a");
                    _displayCommandValue.Add("total_storage", "n/a");
                    _displayCommandValue.Add("remaining_storage", "n/a");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Refreshes the value dictionary for mdaNode and copies each entry, as a string, into
        /// state.reported.status. The deviceType test matches the one in AssignCommandValue, so the
        /// dictionary read here is the one just rebuilt for this node.
        /// </summary>
        public JObject ReportDeviceStatus(MDATreeNode mdaNode)
        {
            AssignCommandValue(mdaNode);
            JObject json = JObject.FromObject(new
            {
                state = new
                {
                    reported = new
                    {
                        status = new { }
                    }
                }
            });

            JObject status = (JObject)json["state"]["reported"]["status"];
            if (mdaNode.deviceType == "projector")
            {
                foreach (var cconf in _projectorCommandValue)
                {
                    status.Add(cconf.Key, cconf.Value);
                }
            }
            else
            {
                foreach (var cconf in _displayCommandValue)
                {
                    status.Add(cconf.Key, cconf.Value);
                }
            }
            return json;
        }



    }
}
