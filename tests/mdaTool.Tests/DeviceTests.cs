/*
 * Polling and control tests for mdaTool's command layer, run against FakeDevice, a loopback TCP
 * server whose replies come from a request-to-reply function. The ZallaRo fake speaks
 * '#'-terminated text on port 8000 over a key-to-value table. The Monitor fake speaks
 * carriage-return-terminated 801 frames on port 4660 over a code-to-payload table, keyed by codes
 * that Code reads from MdaCommand's model definitions. Poll runs one CommandStore pass for a node,
 * and tests compare node fields after polling a live fake, with nothing listening, and with power
 * off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using mdaTool.factory;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// Plays a device on ip:port for any number of connections: each gets the greeting, then every
    /// request up to the terminator is answered by answer (null: no reply).
    /// </summary>
    sealed class FakeDevice : IDisposable
    {
        /// <summary>
        /// Latin-1 maps bytes 0-255 one to one onto chars, so raw code bytes survive decoding and
        /// re-encoding as text.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly TcpListener _listener;

        public FakeDevice(string ip, int port, char terminator, Func<string, string> answer, string greeting = null)
        {
            _listener = new TcpListener(IPAddress.Parse(ip), port);
            // Lets the listener bind even when the address and port were held by a fake that was
            // just disposed.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            // The accept loop runs until Dispose stops the listener, which makes the pending
            // accept throw and the loop return.
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client, terminator, answer, greeting));
                }
            });
        }

        /// <summary>
        /// Sends the greeting first, then collects text in pending and cuts it at each terminator,
        /// keeping any incomplete tail for the next read. For example, "*pow=?#*vol=" answers
        /// *pow=? and keeps *vol= waiting.
        /// </summary>
        private static async Task Serve(TcpClient client, char terminator, Func<string, string> answer, string greeting)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = "";
                var buffer = new byte[512];
                int count, end;
                try
                {
                    if (greeting != null) await Write(stream, greeting);
                    // A read of 0 means the client closed, which ends this handler.
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        for (pending += Latin1.GetString(buffer, 0, count); (end = pending.IndexOf(terminator)) >= 0; pending = pending.Substring(end + 1))
                        {
                            // CR and LF are trimmed so a request sent with line endings still
                            // matches. A null answer sends nothing.
                            var reply = answer(pending.Substring(0, end).Trim('\r', '\n'));
                            if (reply != null) await Write(stream, reply);
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        private static Task Write(NetworkStream stream, string text)
        {
            var bytes = Latin1.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Stopping the listener ends new accepts; connections already being served go on until
        /// their client closes.
        /// </summary>
        public void Dispose() => _listener.Stop();

        /// <summary>
        /// ZallaRo text protocol over a key -> value table.
        /// </summary>
        public static FakeDevice ZallaRo(string ip, IDictionary<string, string> state) => new FakeDevice(ip, 8000, '#', request =>
        {
            // "*vol=20" becomes key vol and value 20. A request without exactly one = or with an
            // unknown key is unsupported, and any key but pow is blocked while pow is OFF. A value
            // other than ? is stored in upper case, and the reply echoes the key and current
            // value, e.g. *VOL=20#.
            var parts = request.TrimStart('*').Split('=');
            var key = parts[0].ToLower();
            if (parts.Length != 2 || !state.ContainsKey(key)) return "*Unsupported item#";
            if (key != "pow" && state["pow"] == "OFF") return "*Block item#";
            if (parts[1] != "?") state[key] = parts[1].ToUpper();
            return "*" + key.ToUpper() + "=" + state[key] + "#";
        });

        /// <summary>
        /// Monitor "801" frames over a code -> payload table; the schedule code keeps its slots.
        /// </summary>
        public static FakeDevice Monitor(string ip, IDictionary<char, string> state) => new FakeDevice(ip, 4660, '\r', request =>
        {
            // Index 3 holds the operation: s stores the payload and anything else reads. Index 4
            // holds the code, and the payload starts at 5.
            var code = request[4];
            if (code == DeviceTests.Code("RTC Schedule"))
            {
                // Schedule slots are keyed by their three-digit number mod 16 plus 0x100, above
                // every one-byte code. So "003..." is kept under 0x103 and cannot clash with a
                // function code.
                var slot = (char)(0x100 + int.Parse(request.Substring(5, 3)) % 16);
                if (request[3] == 's') state[slot] = request.Substring(5);
                // An unknown slot or code gets an 801n reply with the code and no payload.
                return state.ContainsKey(slot) ? "801r" + code + state[slot] + "\r" : "801n" + code + "\r";
            }
            if (!state.ContainsKey(code)) return "801n" + code + "\r";
            if (request[3] == 's') state[code] = request.Substring(5);
            return "801r" + code + state[code] + "\r";
        });
    }

    public class DeviceTests
    {
        private const string Projector = "ZP-W100", Wps = "ZW-200", Monitor = "ZM-55A";

        /// <summary>
        /// Finds the function by exact name in the monitor model's first device and reads its first
        /// operation's command as a hex byte. The Monitor fake uses that byte as its code.
        /// </summary>
        internal static char Code(string functionName) => (char)Convert.ToByte(MdaCommand.Instance.models[Monitor].response.devices[0].functions
            .First(item => item.function_name == functionName).operations[0].command, 16);

        /// <summary>
        /// The dictionaries are concurrent because the fakes' handler tasks change the state while
        /// the tests read it.
        /// </summary>
        private static ConcurrentDictionary<string, string> ProjectorState() => new ConcurrentDictionary<string, string>(new Dictionary<string, string>
        {
            { "pow", "ON" }, { "macaddr", "00:AA:BB:CC:DD:EE" }, { "os", "ANDROID" }, { "sn", "PJ-1" }, { "fwver", "V2.0" },
            { "sour", "RGB" }, { "ltim", "1234" }, { "lampm", "ECO" }, { "blank", "OFF" }, { "vol", "12" }, { "mute", "OFF" },
            { "appmod", "STD" }, { "asp", "16:9" }, { "bri", "50" }, { "standbynet", "ON" }, { "standbymnt", "OFF" }, { "highaltitude", "OFF" },
        });

        /// <summary>
        /// Codes p to u back the MAC, RJ45 MAC, serial number, version, subnet mask and gateway
        /// that the poll assertions expect. The zero RJ45 MAC under q exercises the fallback to the
        /// plain MAC.
        /// </summary>
        private static ConcurrentDictionary<char, string> MonitorState() => new ConcurrentDictionary<char, string>(new Dictionary<char, string>
        {
            { 'p', "00:11:22:33:44:55" }, { 'q', "00:00:00:00:00:00" }, { 'r', "MN-1" }, { 's', "V1.0" }, { 't', "255.255.255.0" }, { 'u', "10.0.0.1" }, { 'v', "001" },
            { Code("Power"), "001" }, { Code("Video Source"), "004" }, { Code("Volume"), "030" }, { Code("Backlight"), "070" }, { Code("Mute"), "000" },
            { Code("Aspect Ratio"), "003" }, { Code("Picture Mode"), "002" }, { Code("Operation Time"), "123" }, { Code("Button Control"), "001" },
            { Code("IR Control"), "000" }, { Code("Air Ionizer"), "001" }, { Code("Brightness"), "040" }, { Code("contrast"), "045" },
            { Code("Sharpness"), "010" }, { Code("Color Temp"), "003" }, { Code("hue"), "050" }, { Code("Chroma"), "055" },
            { Code("RTC Year"), "024" }, { Code("RTC Month"), "001" }, { Code("RTC Day"), "001" }, { Code("RTC Hour"), "000" }, { Code("RTC Minute"), "000" },
        });

        private static MDATreeNode Node(string type, string model, string ip) => new MDATreeNode { deviceType = type, modelName = model, IPAddress = ip };

        /// <summary>
        /// Builds one factory for the node with the given selected and force flags and runs the
        /// command set chosen by its device type.
        /// </summary>
        private static Task Poll(MDATreeNode node, bool selected = true, bool force = true) =>
            new CommandStore(new SimpleCommandFactory(node, new CancellationTokenSource(), selected, force)).ExecuteCommand(node.deviceType);

        [Fact]
        public async Task PollProjector_FillsNode_KeepsValuesWithoutDevice_ClearsWhenOff()
        {
            var state = ProjectorState();
            var node = Node("projector", Projector, "127.0.0.21");
            using (FakeDevice.ZallaRo(node.IPAddress, state))
            {
                await Poll(node);
            }
            // Raw values come back converted (RGB as VGA, ECO as Eco, STD as Standard, ANDROID as
            // Android), while high altitude stays OFF.
            var polled = new[] { "On", "00:AA:BB:CC:DD:EE", "VGA", "1234", "Eco", "Off", "12", "Off", "Standard", "16:9", "On", "50", "OFF", "Off", "Android", "PJ-1" };
            Func<string[]> fields = () => new[] { node.powerStatus, node.MacAddress, node.inputSource, node.lightUsage, node.lampMode, node.blank, node.volume,
                node.muteMode, node.pictureMode, node.aspectRatio, node.network, node.brightness, node.highAltitude, node.monitorOut, node.SubType, node.serialNumber };
            Assert.Equal(polled, fields());

            // Nothing listening: every read gives back the value it was passed (sub type and serial
            // number are read with fixed fallbacks).
            await Poll(node);
            Assert.Equal(polled.Take(14), fields().Take(14));

            // With pow OFF the fake blocks every other key. The poll is expected to clear volume
            // and brightness and set light usage to N/A.
            state["pow"] = "OFF";
            using (FakeDevice.ZallaRo(node.IPAddress, state))
            {
                await Poll(node);
            }
            Assert.Equal(new[] { "Off", "", "N/A", "" }, new[] { node.powerStatus, node.volume, node.lightUsage, node.brightness });
        }

        [Fact]
        public async Task PollProjector_ReadsErrorState()
        {
            var state = ProjectorState();
            // The error key is read on each poll: LAMP shows as Lamp Error, and once it changes to
            // NONE the same fake gives N/A.
            state["error"] = "LAMP";
            var node = Node("projector", Projector, "127.0.0.31");
            using (FakeDevice.ZallaRo(node.IPAddress, state))
            {
                await Poll(node);
                Assert.Equal("Lamp Error", node.errorWarning);

                state["error"] = "NONE";
                await Poll(node);
                Assert.Equal("N/A", node.errorWarning);
            }
        }

        [Fact]
        public async Task PollWps_ReadsIdentityWhileOn_KeepsValuesWithoutDevice()
        {
            var node = Node("wps", Wps, "127.0.0.22");
            using (FakeDevice.ZallaRo(node.IPAddress, ProjectorState()))
            {
                // Even when neither selected nor forced, the WPS pass reads power and identity,
                // with the MAC copied into MacRJ45.
                await Poll(node, false, false);
            }
            Assert.Equal(new[] { "On", "00:AA:BB:CC:DD:EE", "00:AA:BB:CC:DD:EE", "PJ-1", "V2.0" }, new[] { node.powerStatus, node.MacAddress, node.MacRJ45, node.serialNumber, node.DeviceVersion });

            // With the fake gone, power and MAC keep their last values.
            await Poll(node, false, false);
            Assert.Equal(new[] { "On", "00:AA:BB:CC:DD:EE" }, new[] { node.powerStatus, node.MacAddress });
        }

        [Fact]
        public async Task PollMonitor_FillsNode_ZeroRj45FallsBackToMac_ClearsToStandbyWhenOff()
        {
            var state = MonitorState();
            var node = Node("monitor", Monitor, "127.0.0.23");
            using (FakeDevice.Monitor(node.IPAddress, state))
            {
                await Poll(node);
                // The zero RJ45 MAC under q falls back to the MAC under p, and operation time 123
                // shows as 1230. Coded payloads map to text, such as 001 to On.
                Assert.Equal(new[] { "00:11:22:33:44:55", "00:11:22:33:44:55", "MN-1", "On", "Off", "VGA", "30", "70", "Off", "Real", "Vivid", "1230", "V1.0", "255.255.255.0", "10.0.0.1",
                    "ON", "On", "Off", "On", "40", "45", "10", "Cool", "50", "55" },
                    new[] { node.MacAddress, node.MacRJ45, node.serialNumber, node.powerStatus, node.blank, node.inputSource, node.volume, node.brightness, node.muteMode,
                        node.aspectRatio, node.pictureMode, node.DeviceRuntime, node.DeviceVersion, node.subnetMask, node.defaultGateway, node.wolStatus, node.keyLock,
                        node.remoteLock, node.airIonizer, node.CM_brightness, node.CM_contrast, node.CM_sharpnesss, node.CM_colorTemp, node.CM_hue, node.CM_chroma });

                // Power 000 reads as Standby, and the dependent fields are expected to fall back
                // to N/A, with blank shown as On.
                state[Code("Power")] = "000";
                await Poll(node);
                Assert.Equal(new[] { "Standby", "N/A", "On", "N/A" }, new[] { node.powerStatus, node.inputSource, node.blank, node.subnetMask });
            }
        }

        [Fact]
        public async Task SendCommandToDevice_PollsMonitor()
        {
            var node = Node("monitor", Monitor, "127.0.0.24");
            using (FakeDevice.Monitor(node.IPAddress, MonitorState()))
            {
                await new CommandFactory().SendCommandToDevice(node, new CancellationTokenSource(), true, true);
            }
            // DeviceID is expected to be the Base64 of the MAC text's bytes in Encoding.Default.
            Assert.Equal(new[] { "On", "00:11:22:33:44:55", Convert.ToBase64String(Encoding.Default.GetBytes("00:11:22:33:44:55")), "VGA", "1230", "Cool" },
                new[] { node.powerStatus, node.MacRJ45, node.DeviceID, node.inputSource, node.DeviceRuntime, node.CM_colorTemp });
        }

        [Fact]
        public async Task SecondaryPass_NeitherSelectedNorForced_RunsOnlyInEvenMinutes()
        {
            var node = Node("monitor", Monitor, "127.0.0.25");
            using (FakeDevice.Monitor(node.IPAddress, MonitorState()))
            {
                // The minute is taken before the poll and compared only if it has not changed,
                // since the secondary pass is expected to read input source only in even minutes.
                // Power is read either way.
                var minute = DateTime.Now.Minute;
                await Poll(node, false, false);
                if (minute == DateTime.Now.Minute)
                {
                    Assert.Equal(minute % 2 == 0 ? "VGA" : "N/A", node.inputSource);
                }
                Assert.Equal("On", node.powerStatus);
            }
        }

        [Fact]
        public async Task Reads_WithoutUsableAnswer_GiveCurrentValueOrNA()
        {
            var state = ProjectorState();
            // With pow OFF every non-power read gets *Block item#, so the reads below fall back to
            // the value passed in.
            state["pow"] = "OFF";
            var ip = "127.0.0.26";
            using (FakeDevice.ZallaRo(ip, state))
            using (new FakeDevice("127.0.0.27", 8000, '#', request => null))
            {
                // Power can still be read while off. Blocked Volume and the unsupported key give
                // back the current values 7 and x.
                Assert.Equal("Off", await MdaCommand.Instance.AyncReadByFunc(Projector, ip, "Power", "x", null));
                Assert.Equal("7", await MdaCommand.Instance.AyncReadByFunc(Projector, ip, "Volume", "7", null));
                Assert.Equal("x", await MdaCommand.Instance.AyncReadByCommand("*nokey=?#", ip, "x"));
                var cancelled = new CancellationTokenSource();
                cancelled.Cancel();
                // An already cancelled token makes the read return the current value.
                Assert.Equal("old", await MdaCommand.Instance.AyncReadByFunc(Projector, ip, "Power", "old", cancelled));
                // The silent fake with a 300 ms limit also gives back the current value.
                Assert.Equal("old", await MdaCommand.Instance.AyncReadByFunc(Projector, "127.0.0.27", "Power", "old", null, 300));
            }
            // Nothing listens on .28, so a value read gives N/A and a schedule read gives an empty
            // result.
            Assert.Equal("N/A", await MdaCommand.Instance.GetValueByCommand(Monitor, "Volume", "127.0.0.28"));
            Assert.Empty(await MdaCommand.Instance.GetRTCSchedule(Monitor, 1, "127.0.0.28"));
        }

        [Fact]
        public async Task Control_ChangesDeviceState()
        {
            var monitor = MonitorState();
            var projector = ProjectorState();
            var pjlinkPower = "0";
            var node = Node("projector", Projector, "127.0.0.29");
            using (FakeDevice.Monitor("127.0.0.29", monitor))
            using (FakeDevice.ZallaRo("127.0.0.29", projector))
            using (new FakeDevice("127.0.0.29", 4352, '\r', request =>
            {
                if (request == "%1POWR ?") return "%1POWR=" + pjlinkPower + "\r";
                pjlinkPower = request.Substring(7);
                return "%1POWR=OK\r";
            }, "PJLINK 0\r"))
            {
                // SetCommand to the monitor port returns the new state as text, while the fake
                // stores 000.
                Assert.Equal("Off", await MdaCommand.Instance.SetCommand(Monitor, "power", "OFF", "127.0.0.29", "", "", 4660));
                Assert.Equal("000", monitor[Code("Power")]);
                // Volume 45 goes out as the three-digit payload 045.
                await new NonSmartMonitorDevice(Node("monitor", Monitor, "127.0.0.29")).ItemControl("volume", "45", null);
                Assert.Equal("045", monitor[Code("Volume")]);

                // Power is set OFF first so the power-on send has a visible effect.
                projector["pow"] = "OFF";
                await MdaCommand.Instance.AyncSend(Projector, "Power", "On", "127.0.0.29", 8000);
                Assert.Equal("ON", projector["pow"]);
                // Both controls need power on, which the previous send restored; unblocked, the
                // fake stores HDMI2 and ON.
                await new NonSmartProjectorDevice(node).ItemControl("input_source_projector", "HDMI2", null);
                await new NonSmartProjectorDevice(node).ItemControl("high_altitude", "on", null);
                Assert.Equal(new[] { "HDMI2", "ON" }, new[] { projector["sour"], projector["highaltitude"] });

                await MdaCommand.Instance.PJLinkSetPowerOn("127.0.0.29");
                Assert.Equal("1", pjlinkPower);
                await MdaCommand.Instance.PJLinkSetPowerOff("127.0.0.29");
                Assert.Equal("0", pjlinkPower);
            }
        }

        [Fact]
        public async Task RtcScheduleAndClock_RoundTrip()
        {
            var state = MonitorState();
            var ip = "127.0.0.30";
            using (FakeDevice.Monitor(ip, state))
            {
                // Two schedules, each with timer and day bytes, on and off times, and a source.
                // The fake files each by slot, and they are read back from slots 3 and 4.
                await MdaCommand.Instance.SetRTCSchedule(Monitor, 0x63, 0x3E, 7, 30, 22, 5, "HDMI2", ip);
                await MdaCommand.Instance.SetRTCSchedule(Monitor, 0x44, 0x41, 0, 0, 0, 0, "NoChange", ip);
                MdaCommand.Instance.ParseRTCSchedule(await MdaCommand.Instance.GetRTCSchedule(Monitor, 3, ip), Monitor,
                    out var timer, out var day, out var onHour, out var onMinute, out var offHour, out var offMinute, out var source);
                // Times come back as three-digit strings, such as 7 as 007.
                Assert.Equal(new object[] { (byte)0x63, (byte)0x3E, "007", "030", "022", "005", "HDMI2" }, new object[] { timer, day, onHour, onMinute, offHour, offMinute, source });
                MdaCommand.Instance.ParseRTCSchedule(await MdaCommand.Instance.GetRTCSchedule(Monitor, 4, ip), Monitor,
                    out timer, out day, out onHour, out onMinute, out offHour, out offMinute, out source);
                Assert.Equal(new object[] { (byte)0x44, (byte)0x41, "NoChange" }, new object[] { timer, day, source });

                // Clock values read back without padding: year 25 stays 25 and minute 007 becomes
                // 7.
                await MdaCommand.Instance.SetRTCCommand(Monitor, "RTC Year", "25", ip);
                await MdaCommand.Instance.SetRTCCommand(Monitor, "RTC Minute", "007", ip);
                Assert.Equal(new[] { "25", "7" }, new[] { await MdaCommand.Instance.GetValueByCommand(Monitor, "RTC Year", ip), await MdaCommand.Instance.GetValueByCommand(Monitor, "RTC Minute", ip) });
            }
        }
    }
}
