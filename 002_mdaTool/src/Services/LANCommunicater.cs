/*
 * Relays control and schedule commands from the cloud side to devices on the local network. The
 * control methods forward to MdaCommand, ClientCommunicater or Communication and return the device
 * reply, or an empty string when that call throws. Monitor schedules are written into on-device
 * daily slots through ActionBarDailySchedule, while projector schedules become app-side entries in
 * the shared Util.ActionBarSchedule lists, which are then saved to settings and reloaded.
 * GetDailySchedules goes the other way, reading each monitor slot and building JSON with the same
 * field names that ScheduleSetToMonitor reads.
 */
namespace mdaTool.Services
{
    using mdaTool.actionbar;
    using mdaTool.Properties;
    using mdaTool.pop;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    class LANCommunicater
    {
        public LANCommunicater()
        {
            
        }

        /// <summary>
        /// Passes empty strings for the two unused SetCommand arguments; any exception yields "".
        /// </summary>
        public async Task<string> ItemControlToEmbeddedMonitor(string modelName, string command, string value, string ip)
        {
            try
            {
                Util.Log("[Cloud]ItemControlToEmbeddedMonitor");

                string reply = await MdaCommand.Instance.SetCommand(modelName, command, "", ip, "", value);

                return reply;
            }
            catch
            {
                return "";
            }
        }

        public async Task<string> ItemControlToSmartDevices(string ip, JObject jObj)
        {
            try
            {
                Util.Log("[Cloud][ItemControl] notify client " + ip);

                // Wraps the JSON payload as an "item_control" message for the client at that
                // address.
                string reply = await ClientCommunicater.TranslateMsgToClient(ip, "item_control", jObj);

                return reply;
            }
            catch
            {
                return "";
            }
        }

        public async Task WakeOnLAN(MDATreeNode targetNode, string macRj45)
        {
            var localIP = Util.LocalIP;
            var targetIP = targetNode.IPAddress;
            string sub1 = localIP.Substring(0, localIP.LastIndexOf("."));
            string sub2 = targetIP.Substring(0, targetIP.LastIndexOf("."));

            Util.Log("[Cloud][ItemControl] localIP : " + localIP + " deviceIP: " + targetIP);

            // Nodes without the wakeOnLan flag are never woken, whatever their address.
            if (targetNode.wakeOnLan)
            {
                if (string.Compare(sub1, sub2) == 0)
                {
                    Util.Log("[Cloud][ItemControl] " + localIP + " try to Wake On LAN to " + targetNode.IPAddress);
                    await Communication.WakeOnLAN(macRj45, targetNode.IPAddress);
                }
                else
                {
                    Util.Log("[Cloud][ItemControl] " + localIP + " " + targetIP + " is not in the same Class C");
                }
            }
            else
            {
                Util.Log("[Cloud][ItemControl] Do nothing : Ping fail but not support Wake On LAN");
            }
        }

        public async Task<string> ItemControlToEmbeddedProjector(string ip, string command)
        {
            try
            {
                Util.Log("[Cloud]ItemControlToEmbeddedProjector command:" + command);

                // Sends the raw command to the port named by RS232.PORT_ZALLARO and returns the
                // reply text.
                string reply = await Communication.SendCommand(ip, command, RS232.PORT_ZALLARO);

                return reply;
            }
            catch
            {
                return "";
            }
        }

        public void ScheduleSetToMonitor(JObject item, MDATreeNode targetNode)
        {
            Util.Log("[Cloud]ScheduleSetToMonitor");

            var dailySchedule = new ActionBarDailySchedule(targetNode.DeviceName, targetNode.modelName, targetNode.IPAddress);
            var targetDaily = new DailyScheduleInfo();

            string freq = string.Empty;
            // Kept as text until the final Convert.ToByte, so it must be a decimal number from 0
            // to 255.
            string seq = ((JValue)item["sequence_number"]).ToString();

            targetDaily.IsEnableChecked = ((JValue)item["enabled"]).ToString() == "1";
            // A power flag is on whenever its time text is non-empty; the text itself is copied on
            // the next lines.
            targetDaily.IsPowerOn = (((JValue)item["power_on"]).ToString() == "" ? 0 : 1) != 0;
            targetDaily.IsPowerOff = (((JValue)item["power_off"]).ToString() == "" ? 0 : 1) != 0;
            targetDaily.PowerOn = ((JValue)item["power_on"]).ToString();
            targetDaily.PowerOff = ((JValue)item["power_off"]).ToString();
            targetDaily.InputSource = ((JValue)item["input_source"]).ToString();
            targetDaily.Frequence = ((JValue)item["freq"]).ToString();

            // Joins the day names with "/": ["mon","wed","fri"] gives "mon/wed/fri", and the
            // counter stops a slash after the last day. A null day leaves freq empty.
            if (item["day"].Type != JTokenType.Null)
            {
                JToken[] days = ((JArray)item["day"]).ToArray();

                int counter = 0;
                foreach (string day in days)
                {
                    counter = counter + 1;
                    freq = freq + day + ((counter != days.Length) ? "/" : "");
                }
            }

            // Empty on and off times with the schedule disabled mean the slot is cleared, which is
            // sent as the "default" frequency.
            if (targetDaily.PowerOn == "" && targetDaily.PowerOff == "" && targetDaily.IsEnableChecked == false)
            {
                freq = "default";
            }

            dailySchedule.SendScheduleCommand(targetDaily, Convert.ToByte(seq), freq);
        }

        public void ScheduleSetToProjector(JObject item, MDATreeNode targetNode)
        {
            bool isStop = false;

            string schedule_hash_id = ((JValue)item["schedule_hash_id"]).ToString();
            string power_on = ((JValue)item["power_on"]).ToString();
            string power_off = ((JValue)item["power_off"]).ToString();
            string enabled = ((JValue)item["enabled"]).ToString();

            // All three fields empty is the signal to delete this schedule rather than add to it.
            if(power_on == "" && power_off == "" && enabled == "")
            {
                isStop = true;
            }

            var setting = Settings.Default;

            if (setting.Schedule == null)
            {
                setting.Schedule = new actionbar.ScheduleSettings();
            }

            if (Util.ActionBarSchedule.HashIdList.Contains(schedule_hash_id))
            {
                // Relies on ScheduleList holding a schedule for every id recorded in HashIdList.
                ActionBarSchedule.Schedule items = Util.ActionBarSchedule.ScheduleList.First(delegate (ActionBarSchedule.Schedule schedule)
                { return schedule.ScheduleHashId == schedule_hash_id; });

                if (isStop)
                {   
                    Util.Log("ScheduleSet delete hash id:" + schedule_hash_id);
                    // The timer is stopped before the entry leaves both lists, so no removed
                    // schedule keeps firing.
                    items.StopTimer();

                    Util.ActionBarSchedule.ScheduleList.Remove(items);
                    Util.ActionBarSchedule.HashIdList.Remove(schedule_hash_id);
                }
                else
                {
                    Util.Log("ScheduleSet add device:" + targetNode.DeviceID + " to hash id:" + schedule_hash_id + " device list");
                    // A known id with data adds this device to the existing schedule, so one
                    // schedule can span several projectors.
                    items.Info.DeviceList.Add(new MainWindow.DeviceInformation
                    {
                        Group = targetNode.groupName,
                        Name = targetNode.DeviceName,
                        SubnetMask = targetNode.subnetMask,
                        DeviceID = targetNode.DeviceID,
                        Power = targetNode.powerStatus,
                        Input = targetNode.inputSource,
                        DefaultGateway = targetNode.defaultGateway,
                        Brand = targetNode.brandName,
                        IP = targetNode.IPAddress,
                        DeviceType = targetNode.deviceType,
                        Model = targetNode.modelName,
                        WakeOnLAN = targetNode.wakeOnLan,
                        MacAddress = targetNode.MacAddress,
                        PDP_SN = targetNode.serialNumber,
                    });
                }
            }
            else
            {
                if (isStop)
                {
                    // A schedule loaded from settings can match; an unknown id has nothing to stop.
                    ActionBarSchedule.Schedule items = Util.ActionBarSchedule.ScheduleList.FirstOrDefault(delegate (ActionBarSchedule.Schedule schedule)
                    { return schedule.ScheduleHashId == schedule_hash_id; });

                    Util.Log("ScheduleSet delete hash id:" + schedule_hash_id);
                    items?.StopTimer();

                    // When nothing matched, items is null and Remove finds nothing to take out.
                    Util.ActionBarSchedule.ScheduleList.Remove(items);
                }
                else
                {
                    // Recording the id first means later items with the same id take the
                    // add-device path above.
                    Util.ActionBarSchedule.HashIdList.Add(schedule_hash_id);
                    ScheduleInfo scheduleInfo = new ScheduleInfo();

                    bool isChecked = (((JValue)item["enabled"]).ToString() == "1");

                    // The flag is set whenever the key exists, even with a null value; the time is
                    // parsed only for non-null values.
                    scheduleInfo.IsPowerOnChecked = item.ContainsKey("power_on");
                    if (scheduleInfo.IsPowerOnChecked && (item["power_on"].Type != JTokenType.Null))
                    {
                        scheduleInfo.PowerOnTime = Convert.ToDateTime(((JValue)item["power_on"]).ToString());
                    }

                    scheduleInfo.IsPowerOffChecked = item.ContainsKey("power_off");
                    if (scheduleInfo.IsPowerOffChecked && (item["power_off"].Type != JTokenType.Null))
                    {
                        scheduleInfo.PowerOffTime = Convert.ToDateTime(((JValue)item["power_off"]).ToString());
                    }

                    string freq = ((JValue)item["freq"]).ToString();
                    // Capitalises the first letter, so "weekly" becomes "Weekly".
                    scheduleInfo.Frequency = freq.Substring(0, 1).ToUpper() + freq.Substring(1);
                    
                    if (item["repeat_interval"].Type != JTokenType.Null)
                    {
                        scheduleInfo.WeekNum = Convert.ToInt32(item["repeat_interval"]);
                    }

                    scheduleInfo.StartDate = Convert.ToDateTime(((JValue)item["start_date"]).ToString());

                    if (item["day"].Type != JTokenType.Null)
                    {
                        JToken[] days = ((JArray)item["day"]).ToArray();

                        // Each string is converted to a JToken and compared by value;
                        // ["mon","fri"] ticks only Monday and Friday.
                        scheduleInfo.IsSundayChecked = days.Contains("sun", JToken.EqualityComparer);
                        scheduleInfo.IsMondayChecked = days.Contains("mon", JToken.EqualityComparer);
                        scheduleInfo.IsTuesdayChecked = days.Contains("tue", JToken.EqualityComparer);
                        scheduleInfo.IsWednesdayChecked = days.Contains("wed", JToken.EqualityComparer);
                        scheduleInfo.IsThursdayChecked = days.Contains("thu", JToken.EqualityComparer);
                        scheduleInfo.IsFridayChecked = days.Contains("fri", JToken.EqualityComparer);
                        scheduleInfo.IsSaturdayChecked = days.Contains("sat", JToken.EqualityComparer);
                    }

                    scheduleInfo.DeviceList = new List<MainWindow.DeviceInformation>();
                    scheduleInfo.DeviceList.Add(new MainWindow.DeviceInformation
                    {
                        Group = targetNode.groupName,
                        Name = targetNode.DeviceName,
                        SubnetMask = targetNode.subnetMask,
                        DeviceID = targetNode.DeviceID,
                        Power = targetNode.powerStatus,
                        Input = targetNode.inputSource,
                        DefaultGateway = targetNode.defaultGateway,
                        Brand = targetNode.brandName,
                        IP = targetNode.IPAddress,
                        DeviceType = targetNode.deviceType,
                        Model = targetNode.modelName,
                        WakeOnLAN = targetNode.wakeOnLan,
                        MacAddress = targetNode.MacAddress,
                        PDP_SN = targetNode.serialNumber,
                    });

                    Util.Log(string.Format(" ScheduleSet add schedule checked={0} hash id={1}", isChecked, schedule_hash_id));

                    ActionBarSchedule.Schedule schedule = new ActionBarSchedule.Schedule();
                    schedule.ScheduleHashId = schedule_hash_id;
                    // New schedules are always enabled; only IsChecked follows the incoming
                    // "enabled" value of "1".
                    schedule.IsEnabled = true;
                    schedule.IsChecked = isChecked;
                    schedule.Info = scheduleInfo;

                    Util.ActionBarSchedule.ScheduleList.Add(schedule);
                }
            }

            // Runs after every add, extend or delete, so each change is written through
            // UpdateScheduleSettings before ReLoadSetting(false) is called.
            Util.ActionBarSchedule.UpdateScheduleSettings();

            Util.ActionBarSchedule.ReLoadSetting(false);
        }

        /// <summary>
        /// Builds one JSON object per monitor schedule slot, numbered from 1.
        /// </summary>
        private async Task<JArray> GetDailySchedules(MDATreeNode node)
        {
            JArray schedules = new JArray();

            ActionBarDailySchedule dailySchedule = new ActionBarDailySchedule(node.DeviceName, node.modelName, node.IPAddress);
            // Pre-creates ScheduleItemCount entries so that index no - 1 below always exists.
            for (var i = 0; i < dailySchedule.ScheduleItemCount; i++)
            {
                DailyScheduleInfo scheduleInfo = new DailyScheduleInfo();
                dailySchedule.InitializeDailyObject(scheduleInfo);
                dailySchedule.ScheduleList.Add(scheduleInfo);
            }

            for (int no = 1; no <= dailySchedule.ScheduleItemCount; no++)
            {
                // The slot number's decimal digits are parsed as hex: slots 1 to 9 map unchanged,
                // but slot 10 becomes byte 16.
                byte[] inBytes = await MdaCommand.Instance.GetRTCSchedule(node.modelName, Convert.ToByte(no.ToString(), 16), node.IPAddress);
                // When the monitor returns no bytes, the slot keeps the values set by
                // InitializeDailyObject.
                if (inBytes != null && inBytes.Length > 0)
                {
                    dailySchedule.UpdateScheduleInfoObj(inBytes, dailySchedule.ScheduleList[no - 1]);
                }

                string freqInfo = dailySchedule.ScheduleList[no - 1].Frequence;

                string tempFreq = string.Empty;
                JArray jArray = new JArray();

                switch (freqInfo)
                {
                    case "EveryDay":
                        tempFreq = "everyday";
                        // Adding a string array puts each day in as a separate element, so jArray
                        // stays a flat list of day names.
                        jArray.Add(new string[] { "sun", "mon", "tue", "wed", "thu", "fri", "sat"});
                        break;
                    case "Weekday":
                        tempFreq = "weekday";
                        jArray.Add(new string[] { "mon", "tue", "wed", "thu", "fri" });
                        break;
                    case "Weekend":
                        tempFreq = "weekend";
                        jArray.Add(new string[] { "sun", "sat" });
                        break;
                    default:
                        if(freqInfo != "n/a")
                        {
                            tempFreq = "custom";
                            // A custom value such as "Mon/Wed" becomes the elements "mon" and
                            // "wed".
                            foreach (string day in freqInfo.Split('/'))
                            {
                                string lowerCaseDay = day.ToLower() ?? "";
                                string[] daysArray = (new List<string>() { lowerCaseDay }).ToArray();

                                jArray.Add(daysArray);
                            }
                        }
                        else
                        {
                            // "n/a" means the slot has no frequency; both freq and day are then
                            // written as JSON null.
                            tempFreq = "n/a";
                        }
                        break;
                }

                // Any "n/a" field becomes null, and IsEnable maps to 1 or 0, matching what
                // ScheduleSetToMonitor reads back.
                JObject jObj = new JObject { { "enabled", (dailySchedule.ScheduleList[no - 1].IsEnable ? 1 : 0) },
                                             { "sequence_number", no },
                                             { "power_on", (dailySchedule.ScheduleList[no - 1].PowerOn == "n/a" ? null : dailySchedule.ScheduleList[no - 1].PowerOn) },
                                             { "power_off", (dailySchedule.ScheduleList[no - 1].PowerOff == "n/a" ? null : dailySchedule.ScheduleList[no - 1].PowerOff) },
                                             { "input_source", (dailySchedule.ScheduleList[no - 1].InputSource == "n/a" ? null : dailySchedule.ScheduleList[no - 1].InputSource) },
                                             { "freq", (tempFreq != "n/a" ? tempFreq : null) },
                                             { "day", (tempFreq != "n/a" ? jArray : null) }};

                schedules.Add(jObj);
            }

            return schedules;
        }
    }
}
