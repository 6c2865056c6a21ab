/*
 * One record of the device list file. Newtonsoft serialises it with these property names as the
 * JSON keys, so renaming a property leaves its saved value unread on the next load. MainWindow
 * splits the records by nodeClass, binds the leaves to the grid, and copies fields into the info
 * panel and into DeviceInformation.
 */
namespace mdaTool
{
    /// <summary>
    /// One node of the device tree: a group ("group") or a device ("leaf"). The pollers write the
    /// device state into it as display text, "N/A" or "" while unknown; the device list file keeps
    /// it as JSON.
    /// </summary>
    public class MDATreeNode
    {
        /// <summary>
        /// MainWindow checks only for "group" and "leaf". A node with any other value appears in
        /// neither the tree nor the grid, but it is still written back to the file.
        /// </summary>
        public string nodeClass { get; set; } = "leaf";
        /// <summary>
        /// For a group, this is the name that a device's groupName must match exactly for BuildTree
        /// to nest the device under it.
        /// </summary>
        public string DeviceName { get; set; } = "";
        public string groupName { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// Passed to the poll command store and to Util.IsMonitor, which decides whether the daily
        /// schedule panel is shown.
        /// </summary>
        public string deviceType { get; set; } = "";
        public string brandName { get; set; } = "";
        public string modelName { get; set; } = "";
        public string SubType { get; set; } = "";
        public string Panel { get; set; } = "";
        public string DeviceID { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public string subnetMask { get; set; } = "N/A";
        public string defaultGateway { get; set; } = "N/A";
        public string MacAddress { get; set; } = "";
        public string MacRJ45 { get; set; } = "";
        public string serialNumber { get; set; } = "";
        public string DeviceVersion { get; set; } = "N/A";
        public string ClientAgentState { get; set; } = "";
        public string ClientAppVersion { get; set; } = "";
        public bool wakeOnLan { get; set; }
        public string wolStatus { get; set; } = "N/A";
        public string powerStatus { get; set; } = "N/A";
        public string deviceStatus { get; set; } = "N/A";
        /// <summary>
        /// CollectErrors treats any value other than "N/A" and "" as a device error to report.
        /// </summary>
        public string errorWarning { get; set; } = "N/A";
        public string inputSource { get; set; } = "N/A";
        public string volume { get; set; } = "N/A";
        public string muteMode { get; set; } = "N/A";
        public string blank { get; set; } = "N/A";
        public string brightness { get; set; } = "N/A";
        public string lampMode { get; set; } = "N/A";
        public string lightUsage { get; set; } = "N/A";
        public string light2Usage { get; set; } = "N/A";
        public string filterUsage { get; set; } = "N/A";
        public string DeviceRuntime { get; set; } = "N/A";
        public string pictureMode { get; set; } = "N/A";
        public string aspectRatio { get; set; } = "N/A";
        public string highAltitude { get; set; } = "N/A";
        public string network { get; set; } = "N/A";
        public string monitorOut { get; set; } = "N/A";
        public string keyLock { get; set; } = "N/A";
        public string remoteLock { get; set; } = "N/A";
        public string airIonizer { get; set; } = "N/A";
        public string CM_brightness { get; set; } = "N/A";
        public string CM_contrast { get; set; } = "N/A";
        public string CM_sharpnesss { get; set; } = "N/A";
        public string CM_colorTemp { get; set; } = "N/A";
        public string CM_hue { get; set; } = "N/A";
        public string CM_chroma { get; set; } = "N/A";
    }
}
