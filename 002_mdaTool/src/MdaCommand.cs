using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool
{
    /// <summary>
    /// Device command engine, driven by the model definitions of models.json beside the program.
    /// ZallaRo projectors and WPS get "*key=value#" text on TCP 8000 (the key is the function's
    /// operation command), monitors the "801" frames on TCP 4660 (the operation command is the
    /// code byte in hex), other projectors PJLink on 4352. Reads give the display name of the
    /// model's value table, or the value itself when the function has no table.
    /// </summary>
    class MdaCommand
    {
        // Wait in ms for a ZallaRo exchange when the caller gives none; callers pass 8000 for a
        // longer one. The transport itself gives up after 1 s connect + 3 s write + 3 s read.
        private const int DEFAULT_WAIT = 3000;

        // Monitor on-device schedule: "801" + op + code + seven 3-digit fields + CR, the fields
        // being timer byte, day byte, on hour, on minute, off hour, off minute and the input
        // source value ("000" = no change). A read sends "801g" + code + slot as 3 digits + CR.
        private const string SCHEDULE_FUNCTION = "RTC Schedule";

        public static MdaCommand Instance { get; } = new MdaCommand();

        /// <summary>
        /// Model name -> definition.
        /// </summary>
        public Dictionary<string, MDA> models { get; } = new Dictionary<string, MDA>();

        /// <summary>
        /// Device error text -> "systemerror", "lamperror", "fanerror" or "temperror".
        /// </summary>
        public Dictionary<string, string> ledErrorMapping { get; }

        // Device type -> cloud payload command -> function name; a leading '*' marks a raw
        // ZallaRo key that is not in the function table.
        private Dictionary<string, Dictionary<string, string>> _payloadCommands;

        private MdaCommand()
        {
            var root = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models.json")));

            foreach (var mda in root["models"].ToObject<List<MDA>>())
            {
                models[mda.response.devices[0].model_name] = mda;
            }
            ledErrorMapping = root["ledErrorMapping"].ToObject<Dictionary<string, string>>();
            _payloadCommands = root["payloadCommands"].ToObject<Dictionary<string, Dictionary<string, string>>>();
        }

        /// <summary>
        /// Reads a function of a ZallaRo projector/WPS; currentValue when no usable answer comes
        /// within wait ms or the token is cancelled.
        /// </summary>
        public async Task<string> AyncReadByFunc(string modelName, string ip, string functionName, string currentValue, CancellationTokenSource tokenSource, int wait = DEFAULT_WAIT)
        {
            var function = GetFunction(modelName, functionName);
            if (function == null)
            {
                return currentValue;
            }
            var value = await ZallaRoSend("*" + function.operations[0].command + "=?#", ip, tokenSource, wait);

            return value == null ? currentValue : ToName(function, value, null);
        }

        /// <summary>
        /// Sends a raw ZallaRo query such as "*sn=?#" and returns the value of the reply, or
        /// currentValue.
        /// </summary>
        public async Task<string> AyncReadByCommand(string command, string ip, string currentValue, CancellationTokenSource tokenSource = null, int wait = DEFAULT_WAIT)
        {
            return await ZallaRoSend(command, ip, tokenSource, wait) ?? currentValue;
        }

        /// <summary>
        /// Sets a function of a ZallaRo projector/WPS, e.g. ("Power", "On"); returns the new value
        /// as display text, "" without answer.
        /// </summary>
        public async Task<string> AyncSend(string modelName, string functionName, string value, string ip, int wait = DEFAULT_WAIT)
        {
            var function = GetFunction(modelName, functionName);
            if (function == null)
            {
                return "";
            }
            var reply = await ZallaRoSend("*" + function.operations[0].command + "=" + ToValue(function, value, null).ToLower() + "#", ip, null, wait);

            return reply == null ? "" : ToName(function, reply, null);
        }

        public async Task<string> PJLinkSetPowerOn(string ip)
        {
            return await RS232.PJLinkSendCommand(ip, Encoding.ASCII.GetBytes("%1POWR 1\r"));
        }

        public async Task<string> PJLinkSetPowerOff(string ip)
        {
            return await RS232.PJLinkSendCommand(ip, Encoding.ASCII.GetBytes("%1POWR 0\r"));
        }

        /// <summary>
        /// Maps a cloud payload command ("audio_mute") to the function name of the table ("Mute");
        /// bSubCommand is true for a raw ZallaRo key outside the table ("highaltitude").
        /// Unknown commands come back unchanged.
        /// </summary>
        public string getCommandOfTableByPayload(string payloadCommand, string deviceType, out bool bSubCommand)
        {
            Dictionary<string, string> table;
            string command;
            if (!_payloadCommands.TryGetValue(deviceType ?? "", out table) || !table.TryGetValue(payloadCommand, out command))
            {
                command = payloadCommand;
            }
            bSubCommand = command.StartsWith("*");

            return command.TrimStart('*');
        }

        /// <summary>
        /// The ZallaRo text command that sets command (a function name, or a raw key when
        /// bSubCommand) to value, e.g. "*mute=on#".
        /// </summary>
        public string getCommandByModelName(string modelName, string command, string value, bool bSubCommand)
        {
            var function = bSubCommand ? null : GetFunction(modelName, command);
            var key = function == null ? command : function.operations[0].command;

            return "*" + key.ToLower() + "=" + (function == null ? value : ToValue(function, value, null)).ToLower() + "#";
        }

        /// <summary>
        /// The text payload of a monitor info read (MAC "xx:xx:xx:xx:xx:xx"), "N/A" without answer.
        /// </summary>
        public async Task<string> AyncReadMACAddress(byte[] command, string ip, int port = 4660)
        {
            return await MonitorSend(command, ip, port) ?? "N/A";
        }

        public async Task<string> AyncRead(byte[] command, string ip, int port = 4660)
        {
            return await MonitorSend(command, ip, port) ?? "N/A";
        }

        public async Task<string> AyncReadNetworkSettings(byte[] command, string ip, int port = 4660)
        {
            return await MonitorSend(command, ip, port) ?? "N/A";
        }

        /// <summary>
        /// "ON" for "001", "OFF" for any other value, "N/A" without answer.
        /// </summary>
        public async Task<string> AyncReadOnOff(byte[] command, string ip, int port = 4660)
        {
            var value = await MonitorSend(command, ip, port);

            return value == null ? "N/A" : SameValue(value, "1") ? "ON" : "OFF";
        }

        public async Task<string> GetOnOffByCommand(string modelName, string functionName, string ip, int port = 4660)
        {
            return await ReadName(modelName, functionName, ip, null, port);
        }

        public async Task<string> GetdiscreteNameByCommand(string modelName, string functionName, string ip, int port = 4660)
        {
            return await ReadName(modelName, functionName, ip, null, port);
        }

        public async Task<string> GetEnableDisableByCommand(string modelName, string functionName, string ip, int port = 4660)
        {
            return await ReadName(modelName, functionName, ip, null, port);
        }

        /// <summary>
        /// Aspect ratio names differ per input source: the value table whose condition_id is the
        /// source is used, else the first one.
        /// </summary>
        public async Task<string> GetAspectRatioByCommand(string modelName, string functionName, string ip, string inputSource, int port = 4660)
        {
            return await ReadName(modelName, functionName, ip, inputSource, port);
        }

        public async Task<string> GetPictureModeByCommand(string modelName, string functionName, string ip, string inputSource, int port = 4660)
        {
            return await ReadName(modelName, functionName, ip, inputSource, port);
        }

        public async Task<string> GetValueByCommand(string modelName, string functionName, string ip, int port = 4660)
        {
            return await GetValueByCommand(modelName, functionName, ip, 1, port);
        }

        /// <summary>
        /// A numeric monitor value times unit (the device counts "Operation Time" in units of 10
        /// hours), "N/A" without answer.
        /// </summary>
        public async Task<string> GetValueByCommand(string modelName, string functionName, string ip, int unit, int port)
        {
            var value = await MonitorRead(GetFunction(modelName, functionName), ip, port);
            int number;

            return int.TryParse(value, out number) ? (number * unit).ToString() : "N/A";
        }

        public bool IsSupportFunctionName(string modelName, string functionName)
        {
            return GetFunction(modelName, functionName) != null;
        }

        /// <summary>
        /// Sets a monitor function (a function name or a cloud payload command) to discreteValue,
        /// else continuousValue, each a display name, a device value or a discrete id. Returns the
        /// value the monitor reports back as display text, "" on failure.
        /// </summary>
        public async Task<string> SetCommand(string modelName, string functionName, string discreteValue, string ip, string inputSource, string continuousValue, int port = 4660)
        {
            bool bSubCommand;
            var function = GetFunction(modelName, functionName) ?? GetFunction(modelName, getCommandOfTableByPayload(functionName, "monitor", out bSubCommand));
            int value;
            if (function == null || !int.TryParse(ToValue(function, discreteValue != "" ? discreteValue : continuousValue, inputSource), out value))
            {
                return "";
            }
            var reply = await MonitorSend(Frame('s', function, value), ip, port);

            return reply == null ? "" : ToName(function, reply, inputSource);
        }

        /// <summary>
        /// Writes one clock field ("RTC Year" … "RTC Minute") of a monitor.
        /// </summary>
        public async Task<string> SetRTCCommand(string modelName, string functionName, string value, string ip)
        {
            return await SetCommand(modelName, functionName, "", ip, "", value);
        }

        /// <summary>
        /// The raw reply frame of one on-device schedule slot, empty without a valid answer.
        /// </summary>
        public async Task<byte[]> GetRTCSchedule(string modelName, byte scheduleNo, string ip)
        {
            var function = GetFunction(modelName, SCHEDULE_FUNCTION);
            if (function == null)
            {
                return new byte[0];
            }
            var frame = Frame('g', function, scheduleNo);
            var reply = await Communication.SendCommand(ip, frame);
            var end = Array.IndexOf(reply, (byte)0x0D);

            return end == 26 && Encoding.ASCII.GetString(reply, 0, 5) == "801r" + (char)frame[4] ? reply.Take(end + 1).ToArray() : new byte[0];
        }

        public void ParseRTCSchedule(byte[] reply, string modelName, out byte timerSetting, out byte daySetting, out string onHour, out string onMinute, out string offHour, out string offMinute, out string inputSource)
        {
            var fields = Enumerable.Range(0, 7).Select(i => Encoding.ASCII.GetString(reply, 5 + i * 3, 3)).ToArray();
            var source = GetFunction(modelName, "Video Source");

            timerSetting = byte.Parse(fields[0]);
            daySetting = byte.Parse(fields[1]);
            onHour = fields[2];
            onMinute = fields[3];
            offHour = fields[4];
            offMinute = fields[5];
            inputSource = source == null || SameValue(fields[6], "0") ? "NoChange" : ToName(source, fields[6], null);
        }

        /// <summary>
        /// Writes one on-device schedule slot; the slot number is in the low bits of timerSetting.
        /// </summary>
        public async Task<string> SetRTCSchedule(string modelName, byte timerSetting, byte daySetting, byte onHour, byte onMinute, byte offHour, byte offMinute, string inputSource, string ip)
        {
            var function = GetFunction(modelName, SCHEDULE_FUNCTION);
            var source = GetFunction(modelName, "Video Source");
            int sourceValue;
            if (function == null)
            {
                return "";
            }
            int.TryParse(source == null ? "0" : ToValue(source, inputSource, null), out sourceValue);

            return await MonitorSend(Frame('s', function, timerSetting, daySetting, onHour, onMinute, offHour, offMinute, sourceValue), ip, 4660) ?? "";
        }

        // The display name of a monitor function's value, "N/A" without answer.
        private async Task<string> ReadName(string modelName, string functionName, string ip, string inputSource, int port)
        {
            var function = GetFunction(modelName, functionName);
            var value = await MonitorRead(function, ip, port);

            return value == null ? "N/A" : ToName(function, value, inputSource);
        }

        private static async Task<string> MonitorRead(Functions function, string ip, int port)
        {
            return function == null ? null : await MonitorSend(Frame('g', function, 0), ip, port);
        }

        private Functions GetFunction(string modelName, string functionName)
        {
            MDA mda;
            if (modelName == null || !models.TryGetValue(modelName, out mda))
            {
                return null;
            }
            return mda.response.devices[0].functions.FirstOrDefault(item => string.Equals(item.function_name, functionName, StringComparison.OrdinalIgnoreCase));
        }

        // The value table for the input source, else the first one; empty for continuous values.
        private static List<Discrete> GetTable(Functions function, string inputSource)
        {
            var values = function.values?.FirstOrDefault(item => item.condition_id != null && item.condition_id == inputSource) ?? function.values?.FirstOrDefault();

            return values?.value_discrete ?? new List<Discrete>();
        }

        // Device values compare as text ignoring case, or as numbers ("001" is "1").
        private static bool SameValue(string a, string b)
        {
            int x, y;
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase) || (int.TryParse(a, out x) && int.TryParse(b, out y) && x == y);
        }

        private static string ToName(Functions function, string value, string inputSource)
        {
            var item = GetTable(function, inputSource).FirstOrDefault(d => SameValue(d.value, value));

            return item == null ? value : item.value_discrete_name;
        }

        // Device value of a display name, a device value or a discrete id ("1"/"0" from the cloud).
        private static string ToValue(Functions function, string text, string inputSource)
        {
            var table = GetTable(function, inputSource);
            var item = table.FirstOrDefault(d => string.Equals(d.value_discrete_name, text, StringComparison.OrdinalIgnoreCase))
                ?? table.FirstOrDefault(d => SameValue(d.value, text))
                ?? table.FirstOrDefault(d => d.value_discrete_id.ToString() == text);

            return item == null ? text : item.value;
        }

        // One ZallaRo exchange; the value between '=' and '#' of the reply, null when the reply
        // has none or nothing came within wait ms.
        private static async Task<string> ZallaRoSend(string command, string ip, CancellationTokenSource tokenSource, int wait)
        {
            if (tokenSource != null && tokenSource.IsCancellationRequested)
            {
                return null;
            }
            var send = RS232.AyncSendCommand(ip, command, RS232.PORT_ZALLARO);
            if (await Task.WhenAny(send, Task.Delay(wait, tokenSource?.Token ?? CancellationToken.None)) != send)
            {
                return null;
            }
            var reply = await send;
            var start = reply.IndexOf('=');
            var end = start < 0 ? -1 : reply.IndexOf('#', start);

            return end < 0 ? null : reply.Substring(start + 1, end - start - 1);
        }

        // "801" + op + code + each value as 3 digits + CR.
        private static byte[] Frame(char op, Functions function, params int[] values)
        {
            var code = (char)Convert.ToByte(function.operations[0].command, 16);

            return Encoding.ASCII.GetBytes("801" + op + code + string.Concat(values.Select(item => item.ToString("D3"))) + "\r");
        }

        // One monitor exchange; the payload of the "801r" reply to the frame's code, null when
        // there is none.
        private static async Task<string> MonitorSend(byte[] frame, string ip, int port)
        {
            var reply = await Communication.SendCommand(ip, frame, port);
            var end = reply.IndexOf('\r');

            return end > 5 && reply.StartsWith("801r") && reply[4] == (char)frame[4] ? reply.Substring(5, end - 5) : null;
        }
    }
}
