/*
 * Keeps per-device offline settings, made of a UniqueID, a Flag and a Payload, in an observable
 * list and mirrors them to Properties.Settings.Default.OFFLineSetting. Load copies stored entries
 * into memory, Update prunes entries whose device has left the tree, and Save writes memory back
 * either wholesale or for one flag only. Every method except Update logs and swallows exceptions.
 */
using mdaTool.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace mdaTool
{
    public class OffLineConfig
    {
        public ObservableCollection<OFFLineSetting> OffLineSettingList { get; set; } = new ObservableCollection<OFFLineSetting>();

        /// <summary>
        /// Persisted as XML through the OFFLineSetting user setting. The SettingList it holds may
        /// be null, which Load and Save both allow for.
        /// </summary>
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class OFFLineSettings
        {
            public List<OFFLineSetting> SettingList { get; set; }
        }

        public class OFFLineSetting
        {
            public string UniqueID { get; set; }
            public string Flag { get; set; }
            public string Payload { get; set; }
        }
        
        public void LoadOffLineSetting()
        {
            try
            {
                Util.Log("Load Offline Setting");
                // The list is cleared before reading, so a missing setting or a null list leaves
                // it empty.
                OffLineSettingList.Clear();
                var settings = Properties.Settings.Default;

                if (settings.OFFLineSetting != null)
                {
                    var settingList = settings.OFFLineSetting.SettingList;
                    if (settingList == null)
                        return;
                    settingList.Aggregate(OffLineSettingList, (offLineList, setting) =>
                    {
                        Util.Log("setting UniqueID=" + setting.UniqueID + " Flag=" + setting.Flag + " payload=" + setting.Payload);
                        OFFLineSetting offLineSetting = new OFFLineSetting
                        {
                            UniqueID = setting.UniqueID,
                            Flag = setting.Flag,
                            Payload = setting.Payload
                        };
                        offLineList.Add(offLineSetting);
                        return offLineList;
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log("LoadOffLineSetting Exception:" + ex.Message);
            }
        }

        public void UpdateOffLineSettings()
        {
            var nodeList = MainWindow.FindVisualChildren<System.Windows.Controls.TreeViewItem>(Util.MainWindow.root).Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode =>mdaNode.nodeClass == "leaf").ToList();
            // Removes entries whose UniqueID matches no leaf in the main window's tree. It changes
            // only the in-memory list, not saved settings.
            foreach (var setting in OffLineSettingList.ToList())
            {
                if (!nodeList.Any(node => node.UniqueId == setting.UniqueID))
                {
                    OffLineSettingList.Remove(setting);
                }
            }
        }

        /// <summary>
        /// With "all", the stored list is replaced by the whole in-memory list. With any other
        /// flag, only stored entries carrying that flag are replaced. Example: stored {A:x, B:y},
        /// memory {A:x', C:x}, flag "x" gives stored {B:y, A:x', C:x}.
        /// </summary>
        public void SaveOffLineSettings(string flag = "all")
        {
            try
            {
                var settings = Properties.Settings.Default;

                if (settings.OFFLineSetting == null)
                {
                    settings.OFFLineSetting = new OFFLineSettings();
                    settings.OFFLineSetting.SettingList = new List<OFFLineSetting>();
                }
                // Covers a stored container that exists but was saved or deserialized with a null
                // list, so the Add calls below have a target.
                settings.OFFLineSetting.SettingList ??= new List<OFFLineSetting>();

                List<OFFLineSetting> tempList;

                if(flag == "all")
                {
                    Util.Log("SaveOffLineSettings all");
                    settings.OFFLineSetting.SettingList?.Clear();
                    tempList =  OffLineSettingList.ToList();
                }
                else
                {
                    Util.Log("SaveOffLineSettings flag:" + flag);
                    settings.OFFLineSetting.SettingList?.RemoveAll(item => item.Flag == flag);
                    tempList = OffLineSettingList.Where(item => item.Flag == flag).ToList();
                }

                foreach (var offLineSetting in tempList)
                {
                    // Adds fresh copies, so later edits to the in-memory items do not change the
                    // saved list before the next save.
                    OFFLineSetting value = new OFFLineSetting();
                    value.UniqueID = offLineSetting.UniqueID;
                    value.Flag = offLineSetting.Flag;
                    value.Payload = offLineSetting.Payload;
                    settings.OFFLineSetting.SettingList.Add(value);
                }

                Properties.Settings.Default.Save();

            }
            catch (Exception ex)
            {
                Util.Log("SaveOffLineSettings Exception:" + ex.Message);
            }
        }
        
        /// <summary>
        /// Deletes only the stored entries for this flag and saves. The in-memory
        /// OffLineSettingList is left unchanged.
        /// </summary>
        public void CleanOffLineSettings(string flag)
        {
            try
            {
                Util.Log("CleanOffLineSettings");
                var settings = Properties.Settings.Default;
                if (settings.OFFLineSetting != null)
                {
                    Util.Log("CleanOffLineSettings flag:" + flag);
                    settings.OFFLineSetting.SettingList?.RemoveAll(item => item.Flag == flag);
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Util.Log("CleanOffLineSettings Exception:" + ex.Message);
            }
        }
    }
}
