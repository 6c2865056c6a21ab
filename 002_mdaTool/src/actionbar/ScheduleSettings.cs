using System.Collections.Generic;
using System.Configuration;
using mdaTool.pop;

namespace mdaTool.actionbar
{
    /// <summary>
    /// The saved PC power tasks, kept as XML in the user setting Schedule.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class ScheduleSettings
    {
        public List<ScheduleSetting> SettingList { get; set; } = new List<ScheduleSetting>();
    }

    /// <summary>
    /// One saved task: its state in the grid, its id shared with the cloud and its definition.
    /// </summary>
    public class ScheduleSetting
    {
        public bool isEnabled { get; set; }
        public bool isChecked { get; set; }
        public string ScheduleHashId { get; set; }
        public ScheduleInfo Info { get; set; }
    }
}
