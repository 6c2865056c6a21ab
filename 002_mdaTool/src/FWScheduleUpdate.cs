/*
 * Runs scheduled firmware updates for devices shown in the main window's device tree, and keeps
 * the schedules in the application's user settings. Each FWSchedule polls on its own 10-second
 * timer. When the current minute equals its FWUpdateTime, it finds the tree leaf with a matching
 * UniqueId. It then either hands the payload to Util.AgentMode for an "Agent" device or runs
 * LocalFWUpdate, which asks the cloud for a firmware file, downloads it and sends it to the
 * device. After a run, UpdateFWScheduleSettings drops finished schedules and schedules for devices
 * no longer in the tree. Load, Save and Clean move the list to and from
 * Properties.Settings.Default.
 */
using mdaTool.Services;
using mdaTool.pop;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace mdaTool
{
	/// <summary>
	/// Window that owns the in-memory schedule list. The nested types define both the live,
	/// timer-driven schedule and its flat form for persistence.
	/// </summary>
	public class FWScheduleUpdate : Window, INotifyPropertyChanged
	{
        public new event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// Live schedules. Each item runs its own timer, so removing an item without calling
		/// StopTimer leaves it polling.
		/// </summary>
		public ObservableCollection<FWSchedule> FWScheduleList
		{
			get;
			set;
		} = new ObservableCollection<FWSchedule>();

		/// <summary>
		/// Container stored in Properties.Settings.Default.FWSchedule and serialized as XML. It
		/// only holds the four string fields of each schedule, not FWUpdateTime or the progress
		/// flags.
		/// </summary>
		[SettingsSerializeAs(SettingsSerializeAs.Xml)]
		public class FWScheduleSettings
		{
			public List<FWScheduleSetting> SettingList
			{
				get;
				set;
			}
		}

		public class FWScheduleSetting
		{
			public string UniqueID
			{
				get;
				set;
			}
			public string Day
			{
				get;
				set;
			}
			public string Time
			{
				get;
				set;
			}
			public string Payload
			{
				get;
				set;
			}
		}

		/// <summary>
		/// One scheduled update for one device. It tracks the target minute and the IsUpdating and
		/// IsFinished flags, which stop a second run from starting.
		/// </summary>
		public class FWSchedule : INotifyPropertyChanged
		{
			private string _uniqueID;
			private string _day;
			private string _time;
			
			private DateTime _fwUpdateTime;
			private bool _isUpdating;
            private bool _isFinished;

            public new event PropertyChangedEventHandler PropertyChanged;

			

			CloudCommunicater _cloudCommunicater = new CloudCommunicater();
			ClientCommunicater _clientCommunicater;
			DispatcherTimer _scheduleTimer = new DispatcherTimer();

			/// <summary>
			/// Construction alone starts the 10-second polling. Every instance made by
			/// LoadFWSecheduleSetting is live as soon as it is created.
			/// </summary>
			public FWSchedule()
			{
                IsFinished = false;
				IsUpdating = false;

				_scheduleTimer = new DispatcherTimer();
				_scheduleTimer.Interval = new TimeSpan(0, 0, 10);
				_scheduleTimer.Tick += ScheduleTick;
				_scheduleTimer.Start();
			}

			private void OnPropertyChanged(string propName)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}



			public string UniqueID
			{
				get
				{
					return _uniqueID;
				}

				set
				{
					_uniqueID = value;
					OnPropertyChanged("UniqueID");
				}
			}

			public string Day
			{
				get
				{
					return _day;
				}

				set
				{
					_day = value;
					OnPropertyChanged("Day");
				}
			}

			public string Time
			{
				get
				{
					return _time;
				}

				set
				{
					_time = value;
					OnPropertyChanged("Time");
				}
			}

			public DateTime FWUpdateTime
			{
				get
				{
					return _fwUpdateTime;
				}

				set
				{
					_fwUpdateTime = value;
					OnPropertyChanged("FWUpdateTime");
				}
			}

			public bool IsUpdating
			{
				get
				{
					return _isUpdating;
				}

				set
				{
					_isUpdating = value;
					OnPropertyChanged("IsUpdating");
				}
            }

            public bool IsFinished
            {
                get
                {
                    return _isFinished;
                }

                set
                {
                    _isFinished = value;
                    OnPropertyChanged("IsFinished");
                }
            }

            /// <summary>
            /// JSON text that is parsed when the update runs. Its "version" field is compared with
            /// the device version. Unlike the other properties, it raises no PropertyChanged.
            /// </summary>
            public string Payload
            {
                get;
                set;
            }

            /// <summary>
            /// Async void timer handler. Awaiting LocalFWUpdate lets later ticks run in the
            /// meantime, so the IsUpdating and IsFinished guard below is what prevents overlapping
            /// runs.
            /// </summary>
            private async void ScheduleTick(object sender, EventArgs e)
            {
                if (IsFinished == false && IsUpdating == false)
                {
                    DateTime currentTime = DateTime.Now;
                    // Drops seconds and sub-seconds so that a tick anywhere in the scheduled
                    // minute matches. FWUpdateTime must therefore fall on a whole minute to ever
                    // be equal. For example, at 14:30:27 the value becomes 14:30:00.
                    DateTime nowTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 00);

                    if (_fwUpdateTime == nowTime)
                    {
                        Util.Log(UniqueID + " fw update time up, start update");
                        IsUpdating = true;
                        // Collects every leaf MDATreeNode by reading the Tag of each TreeViewItem
                        // under the main window's tree root.
                        var nodeList = MainWindow.FindVisualChildren<System.Windows.Controls.TreeViewItem>(Util.MainWindow.root)
                            .Select(treeNode => (MDATreeNode)treeNode.Tag)
                            .Where(mdaNode => mdaNode.nodeClass == "leaf")
                            .ToList();
                        foreach (var node in nodeList)
                        {
                            if (node.UniqueId == UniqueID)
                            {
                                // An "Agent" device is updated through Util.AgentMode with the raw
                                // payload. Any other state goes through the download-and-push path
                                // in LocalFWUpdate.
                                if (node.ClientAgentState == "Agent")
                                {
                                    JObject jObject = (JObject)JObject.Parse(Payload);

                                    // With an empty device version there is nothing to compare, so
                                    // FwUpdate is called with false straight away.
                                    if (node.DeviceVersion != "")
                                    {
                                        string updateVersion = "" + jObject["version"];
                                        string deviceVersion = node.DeviceVersion;
                                        
                                        // Only the last "v" is removed, case-insensitively. For
                                        // example, "V1.2.3" becomes "1.2.3".
                                        int tmpVersion = deviceVersion.LastIndexOf("v", StringComparison.CurrentCultureIgnoreCase);
                                        if (tmpVersion != -1)
                                        {
                                            deviceVersion = deviceVersion.Remove(tmpVersion, 1);
                                        }

                                        tmpVersion = updateVersion.LastIndexOf("v", StringComparison.CurrentCultureIgnoreCase);
                                        if (tmpVersion != -1)
                                        {
                                            updateVersion = updateVersion.Remove(tmpVersion, 1);
                                        }

                                        Util.Log("device version " + deviceVersion + ", updateVersion " + updateVersion);
                                        try
                                        {
                                            // Worked example: device "9999999" and target
                                            // "10000000" are both all digits, so they compare as
                                            // longs, 9999999 >= 10000000 is false, and update is
                                            // false. Device "1.2.3" and target "1.3.0" go through
                                            // System.Version, where 1.2.3 < 1.3.0 also gives
                                            // false. update is true only when the device is
                                            // already at or above the target.
                                            Regex regex = new Regex(@"^[0-9]*$");

                                            bool update;

                                            //if version is 0000000 ~ 9999999 and agent version is 0000000 ~ 9999999, compare the version like 9999999 < 10000000
                                            //otherwise, use Version to make comparison
                                            if (regex.IsMatch(deviceVersion) && regex.IsMatch(updateVersion))
                                            {
                                                update = (long.Parse(deviceVersion) >= long.Parse(updateVersion));
                                            }
                                            else
                                            {
                                                System.Version deviceV = new System.Version(deviceVersion);
                                                System.Version updateV = new System.Version(updateVersion);

                                                update = deviceV >= updateV;
                                            }

                                            Util.AgentMode.FwUpdate(jObject, update);
                                            IsFinished = true;
                                        }
                                        catch
                                        {
                                            // Reached when either version cannot be parsed, for
                                            // example a string that System.Version or long.Parse
                                            // rejects. The update then proceeds with false, as if
                                            // the device were behind.
                                            Util.Log("compare with schedule target fw version fail, focus update");
                                            Util.AgentMode.FwUpdate(jObject, false);
                                            IsFinished = true;
                                        }
                                    }
                                    else
                                    {
                                        Util.AgentMode.FwUpdate(jObject, false);
                                        IsFinished = true;
                                    }
                                }
                                else
                                {
                                    // Success marks the schedule finished. Failure moves the
                                    // target to the same minute tomorrow, so the next day's
                                    // matching tick retries it.
                                    if (await LocalFWUpdate(node))
                                    {
                                        IsFinished = true;
                                    }
                                    else
                                    {
                                        _fwUpdateTime = _fwUpdateTime.AddDays(1);
                                    }
                                }
                            }
                        }
                        // Runs even when no tree node matched. The list cleanup then stops and
                        // removes this schedule if it is finished or its device is gone.
                        IsUpdating = false;
                        Util.FWScheduleUpdate.UpdateFWScheduleSettings();
                    }

                    // Once the minute has passed without finishing, the target moves forward by
                    // exactly one day per tick. A time several days in the past is therefore
                    // advanced one day every 10 seconds until it is ahead of now.
                    if (nowTime > FWUpdateTime)
                    {
                        _fwUpdateTime = _fwUpdateTime.AddDays(1);
                        Util.Log($"ZallaRo fwUpdateTime is expired add one day :{FWUpdateTime}");
                    }
                }
            }
            
			/// <summary>
			/// Returns true only after the firmware file has been downloaded and accepted by the
			/// device ("OK"). Every failure after the listener starts stops the listener and
			/// returns false. Most failures also show the failed-update dialog; the no-internet
			/// dialog and a non-2001 cloud result differ.
			/// </summary>
			public async Task<bool> LocalFWUpdate(MDATreeNode node)
			{
				if (!WebServerService.HasInternetConnected())
				{
					new Dialog(CultureHelper.Translate("No_Internet_Connection"), CultureHelper.Translate("This_operation_requires_internet_connection") + ".\n\n" + CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".", "OK").Show();
					return false;
				}

                // Listener for messages from the device during the push. LocalMsgFromClient
                // handles them until StopListenClient is called on one of the exit paths.
                _clientCommunicater = new ClientCommunicater();
                _clientCommunicater.OnClientMessageReceive += LocalMsgFromClient;
                _clientCommunicater.StartListenClient();

				string fmDownloadPath = "";
				string fwLocalPath = Util.MdaFolderPath + UniqueID + ".zip";

				await Task.Delay(3 * 1000);

				Util.Log("LocalFWUpdate node.MacAddress : " + node.MacAddress + " node.modelName: " + node.modelName + " device.DeviceVersion: " + node.DeviceVersion + " panel:" + node.Panel);

				string sendDeviceVersion = "V0.0.0.1";
				if (node.DeviceVersion != "")
				{
					sendDeviceVersion = node.DeviceVersion;
				}

				JObject checkWithCloudJSON = new JObject
				{
					{ "mac_address", Util.MacAddress },
					{ "model", node.modelName },
					{ "panel", node.Panel },
					{ "version", sendDeviceVersion },
				};

				JObject cloudFirmwareResponse = await _cloudCommunicater.CheckFirmware(checkWithCloudJSON);
				try
				{
                    // Only result_code 2001 yields a download path. A missing or null response
                    // throws inside the indexer and is handled by the catch below, which shows the
                    // failed-update dialog.
                    if (cloudFirmwareResponse["result_code"] + "" == "2001")
					{
						fmDownloadPath = "" + cloudFirmwareResponse["ota_file_path"];
					}
					else
					{
						Util.Log("result_code: " + cloudFirmwareResponse["result_code"]);
						_clientCommunicater.StopListenClient();
						return false;
					}
				}
				catch (Exception ex)
				{
					Util.Log("Schedule local fw update Stop : " + ex.Message);
					_clientCommunicater.StopListenClient();
					showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
					return false;
				}

				using (WebClient webclient = new WebClient())
				{
					// Logs only when progress rises to a multiple of 10. A jump from 8 to 13 logs
					// nothing, while 19 followed by 20 logs 20 once.
					int percentage = -1;
					webclient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
					{
						if (e.ProgressPercentage > percentage)
						{
							percentage = e.ProgressPercentage;
							if (percentage % 10 == 0)
								Util.Log($"download {UniqueID} fw percentage is {percentage}");
						}
					};

					Uri FirmwareUrl = new Uri(fmDownloadPath);
					// ContinueWith turns the download task into an exception string, which is null
					// on success. A failed download therefore shows up as a non-empty result
					// rather than an exception.
					string webDownloadResult = await webclient.DownloadFileTaskAsync(FirmwareUrl, fwLocalPath)
						.ContinueWith((task) => { return task.Exception?.ToString(); });

					Util.Log("[Cloud]fm download is " + (string.IsNullOrEmpty(webDownloadResult) ? "success" : webDownloadResult));
					if (!string.IsNullOrEmpty(webDownloadResult))
					{
						_clientCommunicater.StopListenClient();
						showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
						return false;
					}
				}

				try
				{
					var fileInfo = new System.IO.FileInfo(fwLocalPath);

					// Header sent with the file. The type is "3" for projectors and "5" for other
					// devices, and size is the downloaded file's length in bytes.
					var jObjToClient = new JObject()
					{
						{ "type", Util.IsProjector(node.deviceType) ? "3" : "5" },
						{ "download_path", "/cache/" },
						{ "ip", Util.LocalIP },
						{ "size", fileInfo.Length.ToString() },
					};
					using Ping pingSender = new Ping();
					// Checks that the device answers within 1500 ms before pushing the file. A
					// non-success status takes the failure path.
					var reply = await pingSender.SendPingAsync(node.IPAddress, 1500);

					if (reply.Status == IPStatus.Success)
					{
						var sendFile = await _clientCommunicater.TranslateFileToClient(node.IPAddress, fwLocalPath, "local_fm_update", jObjToClient);
						if (sendFile != "OK")
						{
							Util.Log("TranslateFileToClient :" + sendFile);
							_clientCommunicater.StopListenClient();
							showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
							return false;
						}
					}
					else
					{
						Util.Log("Schedule local fw update ping fail");
						_clientCommunicater.StopListenClient();
						showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
						return false;
					}
				}
				catch(Exception ex)
				{
					Util.Log("Schedule local fw update Stop : " + ex.Message);
					_clientCommunicater.StopListenClient();
					showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
					return false;
				}

				// Keeps the listener open for 3 s after the device accepts the file, so early
				// messages from the device still reach LocalMsgFromClient.
				await Task.Delay(3 * 1000);

				_clientCommunicater.StopListenClient();

				return true;
			}

			/// <summary>
			/// Subscribed in LocalFWUpdate. Of all commands, only "device/fw/progress/update"
			/// causes a dialog.
			/// </summary>
			public void LocalMsgFromClient(string command, JObject jObj)
			{
				if (command == "device/fw/progress/update")
				{
					showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
				}
			}

			private void showErrorDialog(string title, string content)
			{
				// BeginInvoke puts the dialog on the UI thread, so this can be called from the
				// client listener's callback. Topmost keeps it above the main window.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					var dia = new mdaTool.pop.Dialog(title, content, "OK");
					dia.Topmost = true;
					dia.Show();
				}));
			}

			public void StopTimer()
			{
				_scheduleTimer?.Stop();
			}
		}

		/// <summary>
		/// Rebuilds the live list from saved settings. Timers of items that are not updating are
		/// stopped first. An item that is mid-update keeps its timer and finishes its run even
		/// though it is cleared from the list.
		/// </summary>
		public void LoadFWSecheduleSetting()
		{
			Util.Log("Load FW Sechedule Setting");
			foreach (var item in FWScheduleList)
			{
				if (!item.IsUpdating)
				{
					item.StopTimer();
				}
			}

			FWScheduleList.Clear();

			var settings = Properties.Settings.Default;
			if (settings.FWSchedule != null)
			{
				settings.FWSchedule.SettingList.Aggregate(FWScheduleList, (fwscheduleList, setting) => {
					Util.Log("setting UniqueID=" + setting.UniqueID + " Day=" + setting.Day + " Time=" + setting.Time);
					FWSchedule item = new FWSchedule
					{
						UniqueID = setting.UniqueID,
						Day = setting.Day,
						Time = setting.Time,
						Payload = setting.Payload
					};

					// Combines the saved day and time with Convert.ToDateTime using the current
					// culture. The saved strings must be in a format that culture can parse, or
					// the load throws.
					item.FWUpdateTime = Convert.ToDateTime(setting.Day + " " + setting.Time);
					Util.Log("ReLoadfwSetting UniqueID=" + item.UniqueID + " Day=" + item.Day + " Time=" + item.Time);

					fwscheduleList.Add(item);
					return fwscheduleList;
				}
				);
			}
		}
		/// <summary>
		/// Removes schedules that are finished or whose UniqueID matches no leaf in the tree,
		/// stopping their timers. It changes only the in-memory list; SaveFWScheduleSettings must
		/// be called to persist the result.
		/// </summary>
		public void UpdateFWScheduleSettings()
		{
			var nodeList = MainWindow.FindVisualChildren<System.Windows.Controls.TreeViewItem>(Util.MainWindow.root)
				.Select(treeNode => (MDATreeNode)treeNode.Tag)
				.Where(mdaNode => mdaNode.nodeClass == "leaf")
				.ToList();
			// Iterates over a copy so that Remove does not invalidate the enumeration.
			foreach (var fwSchedule in FWScheduleList.ToList())
			{
				if (!nodeList.Any(node => node.UniqueId == fwSchedule.UniqueID) || fwSchedule.IsFinished)
				{
					fwSchedule.StopTimer();
					FWScheduleList.Remove(fwSchedule);
				}
			}
		}
		/// <summary>
		/// Replaces the whole stored list with a snapshot of UniqueID, Day, Time and Payload. Any
		/// day roll-forward held in FWUpdateTime is not saved, so a reload starts again from the
		/// saved Day and Time.
		/// </summary>
		public void SaveFWScheduleSettings()
		{
			List<FWScheduleSetting> SettingList = new List<FWScheduleSetting>();

			foreach (FWSchedule fw in FWScheduleList)
			{
				FWScheduleSetting value = new FWScheduleSetting();
				value.UniqueID = fw.UniqueID;
				value.Day = fw.Day;
				value.Time = fw.Time;
				value.Payload = fw.Payload;
				SettingList.Add(value);
			}

			var settings = Properties.Settings.Default;
			if (settings.FWSchedule == null)
			{
				settings.FWSchedule = new FWScheduleSettings();
			}
			settings.FWSchedule.SettingList = SettingList;
			Properties.Settings.Default.Save();
		}
		/// <summary>
		/// Removes all stored schedules but leaves the live list and its timers running.
		/// </summary>
		public void CleanFWScheduleSettings()
		{
			Properties.Settings.Default.FWSchedule = null;
			Properties.Settings.Default.Save();
		}
    }
}
