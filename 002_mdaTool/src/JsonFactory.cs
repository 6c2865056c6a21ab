/*
 * Builds JSON payloads from agent identity, incoming JObject messages and device tree nodes, and
 * declares plain data classes for a nested device-capability tree. Each JsonFactory method adds
 * properties to the one JObject held by the instance. All methods except MsgToClient return that
 * same object, and MsgToClient returns it serialized as text. JObject.Add throws on a property
 * name already present, and many builders add the same keys such as local_agent_unique_id, so one
 * instance serves one payload. The classes after JsonFactory only hold fields, nested from MDA
 * through Info, Devices, Functions, Operations and Values.
 */
using mdaTool.actionbar;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace mdaTool
{
    public class JsonFactory
    {
        /// <summary>
        /// Read once per instance, when the instance is created, and reused as the agent id by
        /// every builder that includes it.
        /// </summary>
        private readonly string _localAgentId = Util.LocalAgentID(true);
        /// <summary>
        /// Shared by every method and never cleared, so a second builder call on the same instance
        /// adds to the first payload and throws if any key repeats.
        /// </summary>
        private JObject _jsonData = new JObject();

        /// <summary>
        /// Wraps a message in an envelope of agent id, topic and message, and returns it as
        /// indented JSON text rather than a JObject; jobj is often the output of another instance's
        /// builder.
        /// </summary>
        public string MsgToClient(string topic, JObject jobj)
        {
            _jsonData.Add(new JProperty("local_id", _localAgentId));
            _jsonData.Add(new JProperty("topic", topic));
            _jsonData.Add(new JProperty("message", jobj));
            return JsonConvert.SerializeObject(_jsonData, Formatting.Indented);
        }

        /// <summary>
        /// Describes this machine to a client: it combines the caller's bind state, company, user
        /// and device name with the local IP, the machine name and the configured build type.
        /// </summary>
        public JObject NotifyClient(string bindState, string company, string by, string deviceName)
        {
            _jsonData.Add(new JProperty("mode", bindState));
            _jsonData.Add(new JProperty("ip", Util.LocalIP));
            _jsonData.Add(new JProperty("company_name", company));
            _jsonData.Add(new JProperty("added_by", by));
            _jsonData.Add(new JProperty("agent_name", Environment.MachineName));
            _jsonData.Add(new JProperty("device_name", deviceName));
            _jsonData.Add(new JProperty("build_type", ConfigSetting.Default.DmsAgentSetting));
            return _jsonData;
        }

        /// <summary>
        /// Minimal registration body holding the agent id, the OTA version from Util and the
        /// machine name.
        /// </summary>
        public JObject RegisterDataToCloud()
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("version", Util.OTAVersion));
            _jsonData.Add(new JProperty("name", Environment.MachineName));
            return _jsonData;
        }

        /// <summary>
        /// Registers one device from the tree; on any exception it still returns a body, with the
        /// three keys set to empty strings, instead of throwing.
        /// </summary>
        public JObject AppendRegisterDataToCloud(MDATreeNode node, bool noSerialNumber)
        {
            try
            {
                _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
                // Projectors use their serial number unless noSerialNumber is set; every other
                // device, and a projector without a serial, uses the RJ45 MAC with colons removed,
                // e.g. "AA:BB:CC:11:22:33" becomes "AABBCC112233". A null MacRJ45 throws here and
                // leads to the catch.
                _jsonData.Add(new JProperty("device_unique_id", (Util.IsProjector(node.deviceType) && !noSerialNumber) ? node.serialNumber : node.MacRJ45.Replace(":", "")));
                _jsonData.Add(new JProperty("version_code", node.ClientAppVersion));                
                return _jsonData;
            }
            catch (Exception ex)
            {
                // The indexer sets or overwrites a key rather than adding it, so keys added before
                // the failure are blanked without a duplicate-key error.
                _jsonData["local_agent_unique_id"] = "";
                _jsonData["device_unique_id"] = "";
                _jsonData["version_code"] = "";
                Util.Log("AppendRegisterDataToCloud exception: " + ex.Message);
                return _jsonData;
            }
        }

        /// <summary>
        /// version_code is copied as a token from message["version"]; if that key is missing the
        /// value serializes as JSON null.
        /// </summary>
        public JObject APPVersionToCloud(string mac, JObject message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", mac));
            _jsonData.Add(new JProperty("version_code", message["version"]));
            return _jsonData;
        }

        /// <summary>
        /// Reports device info; version, fw_version and panel are copied from the message as
        /// tokens.
        /// </summary>
        public JObject InfoUpdateToCloud(string uniqueId, string sn, string time, JObject message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", uniqueId));
            _jsonData.Add(new JProperty("version_code", message["version"]));
            // Only an empty string becomes "n/a"; a null serial is kept and serializes as null.
            _jsonData.Add(new JProperty("serial", sn == "" ? "n/a" : sn));
            _jsonData.Add(new JProperty("current_datetime", time));
            _jsonData.Add(new JProperty("fw_version", message["sys_fw_ver"]));
            _jsonData.Add(new JProperty("panel", message["panel"]));
            return _jsonData;
        }

        /// <summary>
        /// Unlike the device builders, this one sends the version as a JSON number.
        /// </summary>
        public JObject AgentInfoUpdateToCloud(int AgentVersion)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("version_code", AgentVersion));
            return _jsonData;
        }

        /// <summary>
        /// Request body for a log upload URL. The content type is fixed to zip, and size and md5
        /// are passed in as strings by the caller. A missing unique_id throws
        /// NullReferenceException, which is not caught here.
        /// </summary>
        public JObject GetUploadUrl(JObject message, string logFileName, string size, string md5)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", message["unique_id"].ToString()));
            _jsonData.Add(new JProperty("content_type", "application/zip"));
            _jsonData.Add(new JProperty("log_file", logFileName));
            _jsonData.Add(new JProperty("size", size));
            _jsonData.Add(new JProperty("md5", md5));
            return _jsonData;
        }

        /// <summary>
        /// Reports a wallpaper result; a missing message key throws in ToString and falls to the
        /// catch.
        /// </summary>
        public JObject WallpaperToCloud(JObject message)
        {
            try
            {
                _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
                _jsonData.Add(new JProperty("device_unique_id", message["unique_id"].ToString()));
                _jsonData.Add(new JProperty("wallpaper_pool_id", message["wallpaper_pool_id"].ToString()));
                _jsonData.Add(new JProperty("status", message["status"].ToString()));
                return _jsonData;
            }
            catch (Exception error)
            {
                // Unlike AppendRegisterDataToCloud, the fallback keeps the real agent id and
                // blanks only the device fields.
                _jsonData["local_agent_unique_id"] = _localAgentId;
                _jsonData["device_unique_id"] = "";
                _jsonData["wallpaper_pool_id"] = "";
                _jsonData["status"] = "";
                Util.Log($"WallpaperToCloud exception: {error.Message}");
                return _jsonData;
            }
        }

        /// <summary>
        /// Reports a device's app list, keyed by the message's mac_address.
        /// </summary>
        public JObject AppListToCloud(JObject message)
        {
            try
            {
                _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
                _jsonData.Add(new JProperty("device_unique_id", message["mac_address"].ToString()));  
                // ToString on a JToken gives its JSON text, so apps is sent as a string containing
                // JSON rather than as a nested array or object.
                _jsonData.Add(new JProperty("apps", message["device_app"].ToString()));
                return _jsonData;
            }
            catch (Exception error)
            {
                _jsonData["local_agent_unique_id"] = _localAgentId;
                _jsonData["device_unique_id"] = "";
                _jsonData["apps"] = "";
                Util.Log($"AppListToCloud exception: {error.Message}");
                return _jsonData;
            }
        }

        /// <summary>
        /// The only cloud-bound builder with no agent id; schedules is passed through as a token.
        /// </summary>
        public JObject ScheduleToCloud(JObject message)
        {
            _jsonData.Add(new JProperty("device_unique_id", message["unique_id"].ToString()));
            _jsonData.Add(new JProperty("schedules", message["schedules"]));
            return _jsonData;
        }

        /// <summary>
        /// Returns the skeleton with an empty monitors array. The returned object is the instance's
        /// own, so a caller can add entries to that array afterwards.
        /// </summary>
        public JObject MonitorScheduleToCloud()
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("monitors", new JArray()));
            return _jsonData;
        }

        /// <summary>
        /// The message selects the branch: an install key sends install, and any other message
        /// sends uninstall, which is null when the message has neither key.
        /// </summary>
        public JObject AppUpdateToCloud(JObject message)
        {
            if (message.ContainsKey("install"))
            {
                _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
                _jsonData.Add(new JProperty("device_unique_id", message["mac_address"].ToString()));
                _jsonData.Add(new JProperty("install", message["install"]));
            }                
            else
            {
                _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
                _jsonData.Add(new JProperty("device_unique_id", message["mac_address"].ToString()));
                _jsonData.Add(new JProperty("uninstall", message["uninstall"]));
            }
                
            return _jsonData;
        }

        /// <summary>
        /// Every field is sent as a string, including percentage and status, which are copied from
        /// the message as text.
        /// </summary>
        public JObject FmUpdateToCloud(JObject message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", message["mac_address"].ToString()));
            _jsonData.Add(new JProperty("fw_progress_id", message["fw_progress_id"].ToString()));
            _jsonData.Add(new JProperty("status", message["status"].ToString()));
            _jsonData.Add(new JProperty("version", message["version"].ToString()));
            _jsonData.Add(new JProperty("percentage", message["percentage"].ToString()));
            _jsonData.Add(new JProperty("created_at", message["created_at"].ToString()));
            return _jsonData;
        }

        /// <summary>
        /// Wraps the single progress object in a one-element devices array.
        /// </summary>
        public JObject AppProgressUpdateToCloud(JObject message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("devices", new JArray() { message}));
            return _jsonData;
        }

        /// <summary>
        /// Combines the agent id, the numeric device type and the caller's progress array into one
        /// body.
        /// </summary>
        public JObject SchedulingProgressToCloud(int deviceType, JArray message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_type", deviceType));
            _jsonData.Add(new JProperty("progress_update", message));
            return _jsonData;
        }

        /// <summary>
        /// control_result carries the caller's array of control outcomes for a single device.
        /// </summary>
        public JObject ControlProgressToCloud(string unique_id, JArray message)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", unique_id)); 
            _jsonData.Add(new JProperty("control_result", message));
            return _jsonData;
        }

        /// <summary>
        /// wallpaper_progress_id keeps its token type while md5 is converted to a string.
        /// </summary>
        public JObject set_wallpaper(JObject jObj)
        {
            _jsonData.Add(new JProperty("wallpaper_progress_id", jObj["wallpaper_progress_id"]));
            _jsonData.Add(new JProperty("md5", jObj["md5"].ToString()));
            return _jsonData;
        }

        /// <summary>
        /// Empty monitors and projectors arrays form a skeleton for the caller to fill.
        /// </summary>
        public JObject Schedule()
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("monitors", new JArray()));
            _jsonData.Add(new JProperty("projectors", new JArray()));
            return _jsonData;
        }

        /// <summary>
        /// Serializes one projector schedule; day and deviceIDs are arrays already built by the
        /// caller.
        /// </summary>
        public JObject ProjectorSchedule(mdaTool.actionbar.ActionBarSchedule.Schedule schedule, JArray day, JArray deviceIDs)
        {
            _jsonData.Add(new JProperty("schedule_hash_id", schedule.ScheduleHashId));
            // Sends the checkbox state as the string "1" or "0", not a boolean.
            _jsonData.Add(new JProperty("enabled", schedule.IsChecked ? "1" : "0"));
            // 24-hour time, e.g. 18:30, with ':' whatever the current culture's time separator.
            _jsonData.Add(new JProperty("power_on", schedule.Info.PowerOnTime.ToString("HH:mm", CultureInfo.InvariantCulture)));
            _jsonData.Add(new JProperty("power_off", schedule.Info.PowerOffTime.ToString("HH:mm", CultureInfo.InvariantCulture)));
            // Frequency is lowercased, e.g. "Weekly" becomes "weekly".
            _jsonData.Add(new JProperty("freq", schedule.Info.Frequency.ToLower()));
            _jsonData.Add(new JProperty("repeat_interval", schedule.Info.WeekNum));
            _jsonData.Add(new JProperty("start_date", schedule.Info.StartDate.ToString("yyyy-MM-dd")));
            _jsonData.Add(new JProperty("day", day));
            _jsonData.Add(new JProperty("devices", deviceIDs));            
            return _jsonData;
        }

        /// <summary>
        /// For smart projectors the serial number is sent under mac_address and the mac_Address
        /// argument is ignored.
        /// </summary>
        public JObject checkFirmware( string mac_Address, MDATreeNode node)
        {            
            if(Util.IsSmartProjector(node))
            {
                _jsonData.Add(new JProperty("mac_address", node.serialNumber));
                _jsonData.Add(new JProperty("version", string.IsNullOrEmpty(node.DeviceVersion) || node.DeviceVersion == ("N/A") ? "V0.0.0.1" : node.DeviceVersion));
                
            }
            else
            {
                _jsonData.Add(new JProperty("mac_address", mac_Address));
                // Other devices send DeviceVersion unchanged, even when it is null or empty.
                _jsonData.Add(new JProperty("version", node.DeviceVersion));
                
            }
            // Both branches end by adding model and panel.
            _jsonData.Add(new JProperty("model", node.modelName));
            _jsonData.Add(new JProperty("panel", node.Panel));
            return _jsonData;
        }

        /// <summary>
        /// Builds a progress report from the original update message; status and percentage arrive
        /// as ints and are sent as strings, e.g. 2 and 45 become "2" and "45".
        /// </summary>
        public JObject fw_progress(JObject message, int status, int percentage)
        {
            _jsonData.Add(new JProperty("local_agent_unique_id", _localAgentId));
            _jsonData.Add(new JProperty("device_unique_id", message["unique_id"].ToString()));
            _jsonData.Add(new JProperty("fw_progress_id", message["fw_progress_id"].ToString()));
            _jsonData.Add(new JProperty("status", status.ToString()));
            _jsonData.Add(new JProperty("version", message["version"].ToString()));
            _jsonData.Add(new JProperty("percentage", percentage.ToString()));
            _jsonData.Add(new JProperty("created_at", message["created_at"].ToString()));

            return _jsonData;
        }

        /// <summary>
        /// Merges the update request with the checkFirmware response: identity and progress fields
        /// come from message, the OTA paths come from checkFirmware, and the byte size is sent as a
        /// string.
        /// </summary>
        public JObject fm_update(JObject message, JObject checkFirmware, long fwSize)
        {
            _jsonData.Add(new JProperty("type", message["type"].ToString()));
            _jsonData.Add(new JProperty("unique_id", message["unique_id"].ToString()));
            _jsonData.Add(new JProperty("version", message["version"].ToString()));

            _jsonData.Add(new JProperty("fw_progress_id", message["fw_progress_id"].ToString()));
            //OTA file path
            _jsonData.Add(new JProperty("ota_file_path", checkFirmware["ota_file_path"].ToString()));
            //OTA download path
            _jsonData.Add(new JProperty("download_path", checkFirmware["download_path"].ToString()));
            _jsonData.Add(new JProperty("created_at", message["created_at"].ToString()));
            _jsonData.Add(new JProperty("size", fwSize.ToString()));

            return _jsonData;
        }

        /// <summary>
        /// Starts an app progress entry. operation_type is fixed at 1, and status and percentage
        /// start at 0.
        /// </summary>
        public JObject appProgress(JObject info)
        {
            _jsonData.Add(new JProperty("app_name", info["app_name"].ToString()));
            _jsonData.Add(new JProperty("version_name", info["version_name"].ToString()));
            // version_code keeps its token type while the other info fields become strings.
            _jsonData.Add(new JProperty("version_code", info["version_code"]));
            _jsonData.Add(new JProperty("package_name", info["package_name"].ToString()));
            _jsonData.Add(new JProperty("operation_type", 1));
            _jsonData.Add(new JProperty("status", 0));// default value
            _jsonData.Add(new JProperty("percentage", 0));//default
            _jsonData.Add(new JProperty("created_user", info["created_user"].ToString()));

            return _jsonData;
        }

        /// <summary>
        /// Unlike fw_progress, all three numbers stay JSON numbers.
        /// </summary>
        public JObject JProgress(string app_progress_id, int percentage, int operation_type, int status)
        {
            _jsonData.Add(new JProperty("app_progress_id", app_progress_id));
            _jsonData.Add(new JProperty("percentage", percentage));
            _jsonData.Add(new JProperty("operation_type", operation_type));
            _jsonData.Add(new JProperty("status", status));

            return _jsonData;
        }
    }

    /// <summary>
    /// One command with its parameter, identified by operation_id.
    /// </summary>
    public class Operations
    {
        public int operation_id;
        public string operation_name;
        public string command;
        public string param;
    }

    /// <summary>
    /// One named choice for a value, identified by value_discrete_id, with its value string and
    /// language key.
    /// </summary>
    public class Discrete
    {
        public int value_discrete_id;
        public string value_discrete_name;
        public string value;
        public string language_key;
    }

    /// <summary>
    /// Inclusive bounds are not enforced here; the class only holds the min and max as ints.
    /// </summary>
    public class Continue
    {
        public int value_min;
        public int value_max;
    }

    /// <summary>
    /// Holds a value type plus both a discrete list and a continuous range; nothing here requires
    /// either one to be set.
    /// </summary>
    public class Values
    {
        public string condition_id;
        public int value_type_id;
        public string value_type;
        public List<Discrete> value_discrete;
        public Continue value_continue;
    }

    /// <summary>
    /// A device function with a language key and lists of its operations and values.
    /// </summary>
    public class Functions
    {
        public int function_id;
        public string function_name;
        public string language_key;
        public List<Operations> operations;
        public List<Values> values;
    }

    /// <summary>
    /// One device model with its OTA download path, protocol and list of functions.
    /// </summary>
    public class Devices
    {
        public string model_name;
        public int device_version;
        public int device_type_id;
        public string device_type;
        public string sub_type;
        public string OTAdownloadPath;
        public int protocol_id;
        public string protocol_name;
        public List<Functions> functions;
    }

    /// <summary>
    /// Holds a state string, a data type number and the device list.
    /// </summary>
    public class Info
    {
        public string state;
        public int data_type;
        public List<Devices> devices;
    }

    /// <summary>
    /// Root of the tree; its only field, response, leads to Info and from there down to devices.
    /// </summary>
    public class MDA
    {
        public Info response;
    }
}
