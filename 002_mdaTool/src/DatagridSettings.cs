/*
 * Holds the saved layout of a device data grid as a plain property bag: for each column, one
 * integer position and one double width. Nothing here reads or applies the values, and nothing
 * checks them.
 */
using System.Configuration;

namespace mdaTool
{
    /// <summary>
    /// Tells the .NET settings system to store the object as XML, so every public get/set property
    /// is written out and read back.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class DatagridSettings
    {
        /// <summary>
        /// Column positions: nothing here keeps them distinct or in range.
        /// </summary>
        public int NameIndex { get; set; }
        public int DescriptionIndex { get; set; }
        public int GroupIndex { get; set; }
        public int TypeIndex { get; set; }
        public int BrandIndex { get; set; }
        public int ModelIndex { get; set; }
        public int DeviceIDIndex { get; set; }
        public int PowerIndex { get; set; }
        public int SourceIndex { get; set; }
        public int StatusIndex { get; set; }
        public int ErrorIndex { get; set; }
        public int IPAddressIndex { get; set; }
        public int LightUsedIndex { get; set; }
        public int Light2UsedIndex { get; set; }
        public int DeviceRuntimeIndex { get; set; }
        
        /// <summary>
        /// Widths default to zero until a saved value is assigned.
        /// </summary>
        public double NameWidth { get; set; }
        public double DescriptionWidth { get; set; }
        public double GroupWidth { get; set; }
        public double TypeWidth { get; set; }
        public double BrandWidth { get; set; }
        public double ModelWidth { get; set; }
        public double DeviceIDWidth { get; set; }
        public double PowerWidth { get; set; }
        public double SourceWidth { get; set; }
        public double StatusWidth { get; set; }
        public double ErrorWidth { get; set; }
        public double IPAddressWidth { get; set; }
        public double LightUsedWidth { get; set; }
        public double Light2UsedWidth { get; set; }
        public double DeviceRuntimeWidth { get; set; }
    }
}
