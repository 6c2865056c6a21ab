using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace mdaTool
{
    /// <summary>
    /// Shared helpers of mdaTool: logging, device classification, this PC's identity, the fixed
    /// ZallaRo device commands and the stored-password encoding. It keeps no field of a WPF type.
    /// </summary>
    public static class Util
    {
        // Sub types of the model-definition file (response.devices[0].sub_type). Only "Android"
        // runs the client agent; a "Combo" projector becomes "Android" when its Android side is up.
        private const string SUBTYPE_EMBEDDED = "Embedded";
        private const string SUBTYPE_COMBO = "Combo";
        private const string SUBTYPE_ANDROID = "Android";

        // ZallaRo text queries (TCP 8000); a reader returns the part between '=' and '#'.
        public static readonly string ZALLARO_PROJECTOR_SERIALNUMBER_CMD = "*sn=?#";
        public static readonly string ZALLARO_PROJECTOR_SUBTYPE_CMD = "*os=?#";
        public static readonly string ZALLARO_WPS_SERIALNUMBER_CMD = "*sn=?#";
        public static readonly string ZALLARO_WPS_FIRMWARE_CMD = "*fwver=?#";

        // Monitor read frames (TCP 4660): "801" + 'g' + code + "000" + CR.
        public static readonly byte[] ZALLARO_MONITOR_MACADDRESS = { 0x38, 0x30, 0x31, 0x67, 0x70, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_RJ45_MAC = { 0x38, 0x30, 0x31, 0x67, 0x71, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_SERIALNUMBER = { 0x38, 0x30, 0x31, 0x67, 0x72, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_FIRMWARE = { 0x38, 0x30, 0x31, 0x67, 0x73, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_SUBNETMASK = { 0x38, 0x30, 0x31, 0x67, 0x74, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_DEFAULTGATE = { 0x38, 0x30, 0x31, 0x67, 0x75, 0x30, 0x30, 0x30, 0x0D };
        public static readonly byte[] ZALLARO_MONITOR_WOL_STATUS = { 0x38, 0x30, 0x31, 0x67, 0x76, 0x30, 0x30, 0x30, 0x0D };

        private static readonly ILog _log = CreateLog();

        /// <summary>
        /// Writes to mdaTool.log in MdaFolderPath, keeping three old files of 5 MB.
        /// </summary>
        private static ILog CreateLog()
        {
            var appender = new RollingFileAppender
            {
                File = MdaFolderPath + "mdaTool.log",
                AppendToFile = true,
                MaxSizeRollBackups = 3,
                MaximumFileSize = "5MB",
                Layout = new PatternLayout("%date [%thread] %message%newline")
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
            return LogManager.GetLogger(typeof(Util));
        }

        public static void Log(string message)
        {
            _log.Info(message);
        }

        /// <summary>
        /// The main window, kept by the running Application rather than in a field here.
        /// </summary>
        public static MainWindow MainWindow
        {
            get { return System.Windows.Application.Current?.MainWindow as MainWindow; }
            set { System.Windows.Application.Current.MainWindow = value; }
        }

        /// <summary>
        /// The main window's schedule panel.
        /// </summary>
        public static actionbar.ActionBarSchedule ActionBarSchedule => MainWindow?.ActionBarScheduleControl;

        /// <summary>
        /// The application data folder of mdaTool, ending with a path separator; created if missing.
        /// </summary>
        public static string MdaFolderPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "mdaTool") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool IsMonitor(string deviceType) => deviceType == "monitor";

        public static bool IsProjector(string deviceType) => deviceType == "projector";

        public static bool IsWPS(string deviceType) => deviceType == "wps";

        public static bool IsNonSmartDevice(string subType) => string.Compare(subType, SUBTYPE_ANDROID, ignoreCase: true) != 0;

        public static bool IsEmbededSubType(string subType) => string.Compare(subType, SUBTYPE_EMBEDDED, ignoreCase: true) == 0;

        public static bool IsComboSubType(string subType) => string.Compare(subType, SUBTYPE_COMBO, ignoreCase: true) == 0;

        public static bool IsSmartProjector(MDATreeNode node) => IsProjector(node.deviceType) && !IsNonSmartDevice(node.SubType);

        public static string GetSubTypeFromJson(string modelName)
        {
            return MdaCommand.Instance.models[modelName].response.devices[0].sub_type;
        }

        /// <summary>
        /// The IPv4 address of the first working network interface other than loopback, else
        /// 127.0.0.1.
        /// </summary>
        public static string LocalIP
        {
            get
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address == null ? "127.0.0.1" : address.ToString();
            }
        }

        /// <summary>
        /// This PC's agent id, derived from its machine name; with prefix it is "agent_" + id, the
        /// form the topics use.
        /// </summary>
        public static string LocalAgentID(bool withPrefix)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                var id = BitConverter.ToString(hash, 0, 6).Replace("-", "").ToLowerInvariant();
                return withPrefix ? "agent_" + id : id;
            }
        }

        public static string OTAVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static bool IsCN => CultureInfo.CurrentCulture.Name.EndsWith("-CN", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Encrypts text for the settings file with a key derived from salt (AES, Base64 result).
        /// "" stays "".
        /// </summary>
        public static string EncodeSaltedHash(string plain, string salt)
        {
            if (string.IsNullOrEmpty(plain))
                return "";
            using (var aes = CreateAes(salt))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Inverse of EncodeSaltedHash with the same salt; "" when encoded is empty or was not
        /// made with this salt.
        /// </summary>
        public static string DecodeSaltedHash(string encoded, string salt)
        {
            if (string.IsNullOrEmpty(encoded))
                return "";
            try
            {
                using (var aes = CreateAes(salt))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var bytes = Convert.FromBase64String(encoded);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                Log("DecodeSaltedHash: " + e.Message);
                return "";
            }
        }

        private static Aes CreateAes(string salt)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(salt ?? "", Encoding.UTF8.GetBytes("mdaTool.settings"), 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        /// <summary>
        /// Hex bytes typed as text, e.g. "38 30 31 67 70 30 30 30 0D" or "3830316770": pairs of
        /// hex digits, optionally separated by spaces.
        /// </summary>
        public static bool IsHexFormat(string text)
        {
            var parts = (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 0 && parts.All(p => p.Length % 2 == 0 && p.All(Uri.IsHexDigit));
        }

        public static bool IsValidPort(string text)
        {
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var port) && port >= 1 && port <= 65535;
        }
    }
}
