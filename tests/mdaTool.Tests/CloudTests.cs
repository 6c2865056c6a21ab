/*
 * Covers the cloud-facing pieces: ClientCommunicater's message to a local agent, APIAdapter's
 * topic parsing and status JSON, JsonFactory's payload builders and their fallbacks, and
 * ConfigSetting's config.json. Monitor and Projector build sample nodes whose values hit the
 * on/off, unknown and id mappings, while Serve and Write come from TestEnv. The config test edits
 * the file on disk and clears the cached singleton by reflection so ConfigSetting.Default reloads
 * it.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static mdaTool.Tests.TestEnv;

namespace mdaTool.Tests
{
    public class CloudTests
    {
        /// <summary>
        /// The MAC without colons, 001122334455, is the device id the other tests expect for this
        /// monitor.
        /// </summary>
        static MDATreeNode Monitor() => new MDATreeNode
        {
            deviceType = "monitor", modelName = "M1", IPAddress = "10.0.0.7", MacRJ45 = "00:11:22:33:44:55",
            serialNumber = "SNM", powerStatus = "On", volume = "12", muteMode = "Off", wolStatus = "N/A"
        };

        /// <summary>
        /// Power and blank in different letter cases, a volume of -1 and an empty lamp mode are
        /// expected to come out as 1 or n/a.
        /// </summary>
        static MDATreeNode Projector() => new MDATreeNode
        {
            deviceType = "projector", modelName = "P1", IPAddress = "10.0.0.8", MacRJ45 = "66:77:88:99:AA:BB",
            serialNumber = "SNP", powerStatus = "ON", blank = "on", volume = "-1", lampMode = ""
        };

        [Fact]
        public async Task TranslateMsgToClient_FramesTheMessageAndReturnsTheReply()
        {
            JObject sent = null;
            // The fake agent appends each read until the text parses as JSON, since the message
            // may arrive in pieces. Parse errors on partial text are ignored.
            var server = Serve("127.0.0.2", ClientCommunicater.PORT_CLIENT_AGENT, async s =>
            {
                var buffer = new byte[4096];
                var text = "";
                while (sent == null)
                {
                    text += Encoding.UTF8.GetString(buffer, 0, await s.ReadAsync(buffer, 0, buffer.Length));
                    try { sent = JObject.Parse(text); } catch (Newtonsoft.Json.JsonReaderException) { }
                }
                await Write(s, "OK");
            }, out _);
            var message = new JObject { ["command"] = "volume", ["value"] = "20" };
            Assert.Equal("OK", await ClientCommunicater.TranslateMsgToClient("127.0.0.2", "item_control", message));
            // Awaiting the server makes sure sent has been filled before it is inspected.
            await server;
            // The envelope carries the agent id, the topic and the message as passed.
            Assert.Equal(Util.LocalAgentID(true), (string)sent["local_id"]);
            Assert.StartsWith("agent_", (string)sent["local_id"]);
            Assert.Equal("item_control", (string)sent["topic"]);
            Assert.Equal(message, sent["message"]);

            // No agent: "" as LANCommunicater expects of a failed control.
            Assert.Equal("", await ClientCommunicater.TranslateMsgToClient("127.0.0.2", "item_control", message));
        }

        [Fact]
        public void APIAdapter_ParsesBothTopicFormsAndFindsTheNode()
        {
            var nodes = new[] { Monitor(), Projector() };

            // The AWS shadow topic carries the MAC hex after the environment name. It matches the
            // monitor's MacRJ45 without colons, which supplies the address, type and model.
            var aws = new APIAdapter("$aws/things/zallaro-" + ConfigSetting.Default.DmsAgentEnvSetting + "-001122334455/shadow/update/delta", "{}", nodes).getTopicInformation();
            Assert.Equal(("001122334455", "update", "delta", "10.0.0.7", "monitor", "M1"),
                (aws.DeviceUId, aws.Operation, aws.Action, aws.IPAddress, aws.DeviceType, aws.ModelName));

            // In the local form the serial number is the device id. The middle parts are joined
            // with an underscore into the operation, and the last part is the action.
            var local = new APIAdapter(Util.LocalAgentID(true) + "/SNP/schedule/fm/set", "{}", nodes).getTopicInformation();
            Assert.Equal(("SNP", "schedule_fm", "set", "10.0.0.8", "projector"),
                (local.DeviceUId, local.Operation, local.Action, local.IPAddress, local.DeviceType));

            // An id that matches no node still yields the operation, but the address stays N/A.
            var unknown = new APIAdapter(Util.LocalAgentID(true) + "/FFFFFFFFFFFF/status/get", "{}", nodes).getTopicInformation();
            Assert.Equal(("status", "N/A"), (unknown.Operation, unknown.IPAddress));

            // One "/" after the device id: too short to parse, so the fields keep "N/A".
            var short1 = new APIAdapter(Util.LocalAgentID(true) + "/SNP/status", "{}", nodes).getTopicInformation();
            Assert.Equal(("N/A", "N/A", "N/A"), (short1.DeviceUId, short1.Operation, short1.Action));
        }

        [Fact]
        public void APIAdapter_StatusJson()
        {
            var adapter = new APIAdapter();
            var display = (JObject)adapter.ReportDeviceStatus(Monitor())["state"]["reported"]["status"];
            // APICompare: on/off fields "1"/"0", unknown values "n/a", others as they are.
            Assert.Equal(("1", "12", "0", "n/a", "SNM"),
                ((string)display["power"], (string)display["volume"], (string)display["audio_mute"], (string)display["wol"], (string)display["serial"]));
            // Each device type reports its own field set: no light_mode for a monitor, no
            // backlight for a projector.
            Assert.Null(display["light_mode"]);

            var projector = (JObject)adapter.ReportDeviceStatus(Projector())["state"]["reported"]["status"];
            Assert.Equal(("1", "1", "n/a", "n/a"),
                ((string)projector["power"], (string)projector["blank"], (string)projector["volume"], (string)projector["light_mode"]));
            Assert.Null(projector["backlight"]);

            // A request asks for the field under desired with a null value. A response given the
            // string null becomes JSON null.
            Assert.Equal(JObject.Parse("{state:{desired:{status:{volume:null}}}}"), adapter.SetStatusRequest("volume"));
            Assert.Equal(JObject.Parse("{state:{reported:{status:{volume:'20'}}}}"), adapter.SetResponse("volume", "20"));
            Assert.Equal(JObject.Parse("{state:{reported:{status:{volume:null}}}}"), adapter.SetResponse("volume", "null"));
        }

        [Fact]
        public void JsonFactory_BuildersAndFallbacks()
        {
            var agent = Util.LocalAgentID(true);
            // A projector is registered by its serial number, while the monitor below is
            // registered by its MAC without colons.
            Assert.Equal(JObject.FromObject(new { local_agent_unique_id = agent, device_unique_id = "SNP", version_code = "" }),
                new JsonFactory().AppendRegisterDataToCloud(Projector(), false));
            Assert.Equal("001122334455", (string)new JsonFactory().AppendRegisterDataToCloud(Monitor(), false)["device_unique_id"]);
            Assert.Equal(JObject.FromObject(new { local_agent_unique_id = agent, version = Util.OTAVersion, name = System.Environment.MachineName }),
                new JsonFactory().RegisterDataToCloud());
            // For this Android projector the serial number goes in mac_address in place of the MAC
            // that was passed.
            Assert.Equal(JObject.FromObject(new { mac_address = "SNP", version = "V0.0.0.1", model = "P1", panel = "" }),
                new JsonFactory().checkFirmware("66:77", new MDATreeNode { deviceType = "projector", modelName = "P1", SubType = "Android", serialNumber = "SNP" }));

            // Fallbacks: the try has already added keys when a value fails; the catch gives its own.
            Assert.Equal(JObject.FromObject(new { local_agent_unique_id = "", device_unique_id = "", version_code = "" }),
                new JsonFactory().AppendRegisterDataToCloud(new MDATreeNode { deviceType = "monitor", MacRJ45 = null }, false));
            // The input has unique_id and status, yet only the agent id survives; the rest fall
            // back to empty strings.
            Assert.Equal(JObject.FromObject(new { local_agent_unique_id = agent, device_unique_id = "", wallpaper_pool_id = "", status = "" }),
                new JsonFactory().WallpaperToCloud(JObject.FromObject(new { unique_id = "U1", status = "1" })));
            Assert.Equal(JObject.FromObject(new { local_agent_unique_id = agent, device_unique_id = "", apps = "" }),
                new JsonFactory().AppListToCloud(JObject.FromObject(new { mac_address = "M" })));
        }

        [Fact]
        public void ConfigSetting_CreatesConfigAndReadsEachLetter()
        {
            // Clearing this private cached instance makes the next ConfigSetting.Default read
            // config.json again.
            var instance = typeof(ConfigSetting).GetField("_defaultInstance", BindingFlags.Static | BindingFlags.NonPublic);
            var path = Util.MdaFolderPath + "config.json";
            var config = ConfigSetting.Default;
            // Reading Default is expected to leave config.json on disk, holding these defaults and
            // 21 languages.
            Assert.True(File.Exists(path));
            Assert.Equal(("https://dsdownload.example/", "http://vod.example/tvservice_api/api/response.php", "dms", false),
                (config.DownLoadSite, config.JsonUpdate, config.DmsAgentEnvSetting, config.BackDoor));
            Assert.Equal(21, config.SupportLanages.Count);
            Assert.Equal(("English", "en"), (config.SupportLanages[0].DisplayName, config.SupportLanages[0].LangCultureName));

            // Changing the single-letter values under One, Three and Seven and reloading is
            // expected to switch the download site, update URL and agent environment to their
            // alternates.
            var json = JObject.Parse(File.ReadAllText(path));
            json["One"] = "T";
            json["Three"] = "S";
            json["Seven"] = "S";
            File.WriteAllText(path, json.ToString());
            instance.SetValue(null, null);
            config = ConfigSetting.Default;
            Assert.Equal(("http://vodtest.example/minisite/public/", "http://staging.example/tvservice_api/api/response.php", "dms-stage"),
                (config.DownLoadSite, config.JsonUpdate, config.DmsAgentEnvSetting));

            config.CurrentLangue = "de";
            // After Save and another reload, both the new language and the edited environment come
            // back, so Save keeps the letter keys.
            config.Save();
            instance.SetValue(null, null);
            Assert.Equal(("de", "dms-stage"), (ConfigSetting.Default.CurrentLangue, ConfigSetting.Default.DmsAgentEnvSetting));
        }
    }
}
