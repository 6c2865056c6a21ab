/*
 * Holds a list of app records, each carrying package name, version, display name and description.
 */
using System;
using System.Collections.Generic;

namespace mdaTool.actionbar
{
    public class APPInfoSetting
    {
        public class APPInfo
        {
            public string PackageName { get; set; }
            public string Version { get; set; }
            public string AppName { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Left null until assigned; nothing here creates the list.
        /// </summary>
        public List<APPInfo> APPInfoList { get; set; }
    }
}
