/*
 * Keeps the device list as a flat JSON array of MDATreeNode, split into groups and leaf devices.
 * The tree is rebuilt from the groupName links after each change, while the grid binds the leaf
 * list directly. Grid selection drives the rest: UpdateSelection rebuilds the selected lists,
 * refills the info panel, updates the schedule control and, for one monitor, loads its daily
 * schedule from the device. A 30-second timer and the Refresh button run PollDevices, which
 * updates the nodes in place, refreshes the views and passes new errors to ErrorReport and the
 * mail alert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using mdaTool.actionbar;
using mdaTool.factory;
using mdaTool.pop;
using mdaTool.Properties;
using mdaTool.style;
using Newtonsoft.Json;

namespace mdaTool
{
    /// <summary>
    /// The device tree and grid, the panels of the selected device, the polling of every device
    /// and the settings menu. The device list (groups and "leaf" devices) is kept as JSON in
    /// Util.MdaFolderPath; the shipped sample is copied there on the first start.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The grid columns in XAML order, named as in DatagridSettings.
        /// </summary>
        private static readonly string[] GridColumnKeys = { "Name", "Description", "Group", "Type", "Brand", "Model", "DeviceID", "Power", "Source", "Status", "Error", "IPAddress", "LightUsed", "Light2Used", "DeviceRuntime" };
        /// <summary>
        /// The same file name is used in the user folder and, for the first-start copy, next to the
        /// executable.
        /// </summary>
        private const string DeviceListFile = "devicelist.json";
        /// <summary>
        /// The number of saved functions created in each brand list when none are stored.
        /// </summary>
        private const int SavedFuncCount = 5;

        /// <summary>
        /// _nodes is the list written back to disk. _devices holds the same leaf objects, so an
        /// edit made through either list reaches the file on the next save.
        /// </summary>
        private List<MDATreeNode> _nodes;
        private List<MDATreeNode> _devices;
        /// <summary>
        /// The nodes behind the current grid selection. The list is replaced, never changed in
        /// place, on each selection change.
        /// </summary>
        private List<MDATreeNode> _selectedNodes = new List<MDATreeNode>();
        /// <summary>
        /// The device whose daily schedule panel is showing, or null. It is compared by reference
        /// so that reselecting the same device skips reloading.
        /// </summary>
        private MDATreeNode _dailyNode;
        private readonly ErrorReport _errorReport;
        /// <summary>
        /// Handed to every poll command and cancelled only on exit.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly DispatcherTimer _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Stops polls from overlapping, since the timer and the Refresh button can fire while a
        /// poll is still running.
        /// </summary>
        private bool _polling;
        private bool _hasNewError;
        /// <summary>
        /// Set only by ExitApplication, so that Window_Closing lets the close go through.
        /// </summary>
        private bool _exiting;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private NotifyPasswordWindow _notifyPasswordWindow;
        /// <summary>
        /// The press position and the item under it. A move beyond the system drag distance turns
        /// them into a drag.
        /// </summary>
        private Point _dragStart;
        private TreeViewItem _dragItem;
        private DragManager _dragManager;

        public MainWindow()
        {
            InitializeComponent();
            _errorReport = new ErrorReport();
            // The report keeps its list while hidden, so closing it only hides it.
            _errorReport.Closing += (sender, e) =>
            {
                e.Cancel = true;
                _errorReport.Hide();
            };
            // The order matters: the list must be loaded before the tree and grid are built from
            // it, and the grid's columns must exist before the saved layout is applied.
            LoadDeviceList();
            BuildTree();
            DeviceGrid.ItemsSource = _devices;
            LoadGridLayout();
            // Each language item carries its culture name in Tag, and the current language is
            // shown checked.
            foreach (var language in ConfigSetting.Default.SupportLanages)
            {
                var item = new MenuItem { Header = language.DisplayName, Tag = language.LangCultureName, IsChecked = language.LangCultureName == ConfigSetting.Default.CurrentLangue };
                item.Click += MenuLanguageItem_Click;
                MenuLanguage.Items.Add(item);
            }
            UpdateSettingsImage();
            // Until a device is selected, the schedule panel shows every task (its own start-up
            // state), and the info panel is blank.
            ShowDeviceInfo();
            // Timer polls pass false. The first poll is forced and waits until the window has
            // rendered, and from then on the timer runs too.
            _pollTimer.Tick += async (sender, e) => await PollDevices(false);
            ContentRendered += async (sender, e) =>
            {
                _pollTimer.Start();
                await PollDevices(true);
            };
        }

        public List<DeviceInformation> SelectedDeviceList { get; private set; } = new List<DeviceInformation>();

        public DeviceInformation SelectedDevice => SelectedDeviceList.FirstOrDefault();

        /// <summary>
        /// Set when a poll finds a new device error; ErrorReport clears it when its list is
        /// discarded. The settings button shows the error count while it is set.
        /// </summary>
        public bool HasNewError
        {
            get { return _hasNewError; }
            set { _hasNewError = value; UpdateSettingsImage(); }
        }

        /// <summary>
        /// The count shown on the settings icon: the size of the report's list while HasNewError is
        /// set, and 0 otherwise, even when older errors are still listed.
        /// </summary>
        private int ErrorCount => HasNewError ? _errorReport.ErrorList.Count : 0;

        private IEnumerable<MDATreeNode> Groups => _nodes.Where(node => node.nodeClass == "group");

        #region Device list and tree

        /// <summary>
        /// Built by plain concatenation, so Util.MdaFolderPath must end with a path separator.
        /// </summary>
        private static string DeviceListPath => Util.MdaFolderPath + DeviceListFile;

        private void LoadDeviceList()
        {
            // On first start, the sample list next to the executable is copied into the user
            // folder. If the sample is missing, File.Copy throws.
            if (!File.Exists(DeviceListPath))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DeviceListFile), DeviceListPath);
            }
            // A file containing the JSON literal null deserialises to null and is replaced by an
            // empty list. Invalid JSON throws.
            _nodes = JsonConvert.DeserializeObject<List<MDATreeNode>>(File.ReadAllText(DeviceListPath)) ?? new List<MDATreeNode>();
            // These are the same objects as in _nodes, not copies.
            _devices = _nodes.Where(node => node.nodeClass == "leaf").ToList();
        }

        private void SaveDeviceList()
        {
            // Rewrites the whole file from _nodes, groups included, after each rename, description
            // edit or move.
            File.WriteAllText(DeviceListPath, JsonConvert.SerializeObject(_nodes, Formatting.Indented));
        }

        /// <summary>
        /// Groups at the top level, each device under the group its groupName names (at the top
        /// level when no such group exists).
        /// </summary>
        private void BuildTree()
        {
            // The tree is cleared and rebuilt with new items, so its expansion state and selection
            // are not kept.
            root.Items.Clear();
            var groupItems = new Dictionary<string, TreeViewItem>();
            foreach (var group in Groups)
            {
                var item = new TreeViewItem { Header = group.DeviceName, Tag = group };
                // If two groups share a name, only the last one stays in the dictionary, and
                // devices of that name nest under it.
                groupItems[group.DeviceName] = item;
                root.Items.Add(item);
            }
            foreach (var device in _devices)
            {
                var item = new TreeViewItem { Header = device.DeviceName, Tag = device };
                // A groupName that matches no group name leaves the device at the top level.
                if (groupItems.TryGetValue(device.groupName, out TreeViewItem parent))
                {
                    parent.Items.Add(item);
                }
                else
                {
                    root.Items.Add(item);
                }
            }
        }

        public bool CheckDuplicatedName(string name, string nodeClass)
        {
            // Names are compared exactly and only within the same nodeClass, so a group and a
            // device may share a name.
            return _nodes.Any(node => node.nodeClass == nodeClass && node.DeviceName == name);
        }

        public void Rename(string oldName, string newName)
        {
            // Only devices are renamed, and only the first one with the old name. An unknown name
            // does nothing.
            var node = _devices.FirstOrDefault(device => device.DeviceName == oldName);
            if (node == null)
            {
                return;
            }
            node.DeviceName = newName;
            SaveDeviceList();
            BuildTree();
            // After the save, schedules stored by device name are renamed as well. If this node's
            // daily panel is showing, it takes the new name without reloading.
            ActionBarScheduleControl.RenameScheduleDevice(oldName, newName);
            if (_dailyNode == node)
            {
                ((ActionBarDailySchedule)DailySchedulePanel.Content).DeviceName = newName;
            }
            // Items.Refresh redraws the rows from the changed node. UpdateSelection rebuilds the
            // DeviceInformation copies, which still hold the old name.
            DeviceGrid.Items.Refresh();
            UpdateSelection();
        }

        public void UpdateActionBarInfoDescription(string deviceName, string oldDescription, string newDescription)
        {
            // Only the first device with this name is changed. The new text is saved and shown in
            // the info panel and in the grid.
            var node = _devices.FirstOrDefault(device => device.DeviceName == deviceName);
            if (node == null)
            {
                return;
            }
            node.Description = newDescription;
            SaveDeviceList();
            ActionBarInfoControl.Description = newDescription;
            DeviceGrid.Items.Refresh();
        }

        /// <summary>
        /// Walks up from the element that was hit until it finds a T. It uses the visual parent for
        /// visuals and the logical parent for anything else, such as text runs, which have no
        /// visual parent. Returns null when it reaches the top.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }

        private void root_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting a group selects all of its devices in the grid, and selecting a device
            // selects only that device. The grid's SelectionChanged then runs UpdateSelection.
            var node = (root.SelectedItem as TreeViewItem)?.Tag as MDATreeNode;
            if (node == null)
            {
                return;
            }
            DeviceGrid.SelectedItems.Clear();
            foreach (var device in node.nodeClass == "group" ? _devices.Where(device => device.groupName == node.DeviceName) : new[] { node })
            {
                DeviceGrid.SelectedItems.Add(device);
            }
        }

        /// <summary>
        /// Preview events tunnel before the item's own handlers run, so the press point and the
        /// item are recorded even when the item handles the click.
        /// </summary>
        private void root_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(root);
            _dragItem = FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
        }

        /// <summary>
        /// A device dragged past the system distance starts a move; groups are not dragged.
        /// </summary>
        private void root_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only a device (leaf) pressed with the left button can start a drag.
            if (e.LeftButton != MouseButtonState.Pressed || _dragItem == null || (_dragItem.Tag as MDATreeNode)?.nodeClass != "leaf")
            {
                return;
            }
            Vector moved = e.GetPosition(root) - _dragStart;
            // The move is ignored only while both offsets stay under the system minimum; exceeding
            // either one starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            var item = _dragItem;
            // Cleared before the drag begins, so further moves cannot start a second drag until
            // the next press.
            _dragItem = null;
            _dragManager = new DragManager(new List<TreeViewItem> { item });
            _dragManager.SetIsDraging(item, true);
            try
            {
                // DoDragDrop blocks until the drop ends. The node itself is the data, and
                // root_Drop reads it back by type. The finally block restores the item's look and
                // closes the drag image even if the drop throws.
                DragDrop.DoDragDrop(root, item.Tag, DragDropEffects.Move);
            }
            finally
            {
                _dragManager.SetIsDraging(item, false);
                _dragManager.closeCursor();
                _dragManager = null;
            }
        }

        private void root_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Raised repeatedly during the drag, so the floating image follows the cursor.
            // _dragManager is null outside a drag.
            _dragManager?.UpdateCursor();
        }

        /// <summary>
        /// Dropped on a group or on one of its devices, the device moves to that group.
        /// </summary>
        private void root_Drop(object sender, DragEventArgs e)
        {
            var device = e.Data.GetData(typeof(MDATreeNode)) as MDATreeNode;
            var target = FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject)?.Tag as MDATreeNode;
            if (device == null || target == null)
            {
                return;
            }
            // A drop on a device takes that device's groupName, so a drop on an ungrouped device
            // leaves the dragged device at the top level. A drop within the same group changes
            // nothing.
            string group = target.nodeClass == "group" ? target.DeviceName : target.groupName;
            if (group == device.groupName)
            {
                return;
            }
            device.groupName = group;
            SaveDeviceList();
            BuildTree();
            DeviceGrid.Items.Refresh();
            UpdateSelection();
        }

        #endregion

        #region Grid, selection and panels

        private void LoadGridLayout()
        {
            var layout = Settings.Default.DatagridSettings;
            if (layout == null)
            {
                return;
            }
            // Reads each column's saved position by reflection from a property named after its key
            // plus "Index"; for example, "Power" reads PowerIndex. A key without such a property
            // throws here.
            var indexes = GridColumnKeys.Select(key => (int)typeof(DatagridSettings).GetProperty(key + "Index").GetValue(layout)).ToArray();
            // A layout with missing elements reads as index 0 for several columns; it keeps the
            // XAML order then.
            if (indexes.Distinct().Count() == indexes.Length && indexes.All(index => index >= 0 && index < indexes.Length))
            {
                // Positions are assigned from 0 upward. Each assignment then shifts only columns
                // not yet placed, so every column ends at its saved index.
                foreach (int i in Enumerable.Range(0, indexes.Length).OrderBy(i => indexes[i]))
                {
                    DeviceGrid.Columns[i].DisplayIndex = indexes[i];
                }
            }
            for (int i = 0; i < GridColumnKeys.Length; i++)
            {
                double width = (double)typeof(DatagridSettings).GetProperty(GridColumnKeys[i] + "Width").GetValue(layout);
                // A saved width of 0 or less keeps the width set in XAML.
                if (width > 0)
                {
                    DeviceGrid.Columns[i].Width = width;
                }
            }
        }

        private void SaveGridLayout()
        {
            // Saves each column's display position and actual width under the same reflected names
            // that LoadGridLayout reads. It runs on every column reorder and whenever the window
            // becomes hidden.
            var layout = new DatagridSettings();
            for (int i = 0; i < GridColumnKeys.Length; i++)
            {
                typeof(DatagridSettings).GetProperty(GridColumnKeys[i] + "Index").SetValue(layout, DeviceGrid.Columns[i].DisplayIndex);
                typeof(DatagridSettings).GetProperty(GridColumnKeys[i] + "Width").SetValue(layout, DeviceGrid.Columns[i].ActualWidth);
            }
            Settings.Default.DatagridSettings = layout;
            Settings.Default.Save();
        }

        private void DeviceGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            SaveGridLayout();
        }

        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        /// <summary>
        /// A new list on every change, so a schedule made from an earlier selection keeps its
        /// devices.
        /// </summary>
        private void UpdateSelection()
        {
            // The grid's selection is the source of truth; the tree only feeds it.
            _selectedNodes = DeviceGrid.SelectedItems.Cast<MDATreeNode>().ToList();
            SelectedDeviceList = _selectedNodes.Select(ToDeviceInformation).ToList();
            ShowDeviceInfo();
            ActionBarScheduleControl.UpdateScheduleBySelectedDevice();
            ActionBarScheduleControl.Label_ScheduleTasks.Content = ActionBarScheduleControl.GetScheduleNum();
            ShowDailySchedule();
        }

        /// <summary>
        /// Copies the fields into a new object, so later poll values reach SelectedDeviceList only
        /// when it is rebuilt, as happens after each poll.
        /// </summary>
        private static DeviceInformation ToDeviceInformation(MDATreeNode node)
        {
            return new DeviceInformation
            {
                Group = node.groupName,
                Name = node.DeviceName,
                Description = node.Description,
                SubnetMask = node.subnetMask,
                DeviceID = node.DeviceID,
                Power = node.powerStatus,
                Input = node.inputSource,
                DefaultGateway = node.defaultGateway,
                Brand = node.brandName,
                IP = node.IPAddress,
                DeviceType = node.deviceType,
                Model = node.modelName,
                WakeOnLAN = node.wakeOnLan,
                MacAddress = node.MacAddress,
                PDP_SN = node.serialNumber,
            };
        }

        /// <summary>
        /// One selected device fills the info panel; none or several leave it blank.
        /// </summary>
        private void ShowDeviceInfo()
        {
            // An empty node supplies the blank values: "" for identity fields and "N/A" for state
            // fields.
            var node = _selectedNodes.Count == 1 ? _selectedNodes[0] : new MDATreeNode();
            var info = ActionBarInfoControl;
            info.DeviceName = node.DeviceName;
            info.Description = node.Description;
            info.Group = node.groupName;
            info.Type = node.deviceType;
            info.Model = node.modelName;
            info.Brand = node.brandName;
            info.MACAddress = node.MacAddress;
            info.IPAddress = node.IPAddress;
            info.DeviceVersion = node.DeviceVersion;
            info.DeviceID = node.DeviceID;
            info.PDP_SN = node.serialNumber;
            info.Error = node.errorWarning;
            info.Power = node.powerStatus;
            info.Source = node.inputSource;
            info.Blank = node.blank;
            info.Volume = node.volume;
            info.PictureMode = node.pictureMode;
            info.LampMode = node.lampMode;
            info.AspectRatio = node.aspectRatio;
            info.Mute = node.muteMode;
            info.DeviceRuntime = node.DeviceRuntime;
            info.KeyLock = node.keyLock;
            info.RemoteLock = node.remoteLock;
            info.LightUsage = node.lightUsage;
            info.Light2Usage = node.light2Usage;
            info.HighAltitude = node.highAltitude;
            info.FilterUsage = node.filterUsage;
        }

        /// <summary>
        /// For one selected monitor: its 7 on-device schedule slots and its clock, read from the
        /// device; otherwise no panel.
        /// </summary>
        private async void ShowDailySchedule()
        {
            // Only a single selected device that Util.IsMonitor accepts gets a panel. Reselecting
            // the same node keeps the panel already loaded.
            var node = _selectedNodes.Count == 1 && Util.IsMonitor(_selectedNodes[0].deviceType) ? _selectedNodes[0] : null;
            if (node == _dailyNode)
            {
                return;
            }
            _dailyNode = node;
            // Cleared before loading, so the previous device's panel does not stay up while the
            // new one is read.
            DailySchedulePanel.Content = null;
            if (node == null)
            {
                return;
            }
            var daily = new ActionBarDailySchedule(node.DeviceName, node.modelName, node.IPAddress);
            // One empty slot object is added per ScheduleItemCount first, so that the replies can
            // fill them by position.
            for (int i = 0; i < daily.ScheduleItemCount; i++)
            {
                var slot = new DailyScheduleInfo();
                daily.InitializeDailyObject(slot);
                daily.ScheduleList.Add(slot);
            }
            if (CheckBoxCompact.IsChecked == true)
            {
                daily.SetSmallPage();
            }
            else
            {
                daily.SetBigPage();
            }
            DailySchedulePanel.Content = daily;
            try
            {
                // The device numbers its slots from 1, so slot no fills list entry no - 1. A null
                // or empty reply leaves that slot at its initial values.
                for (byte no = 1; no <= daily.ScheduleItemCount; no++)
                {
                    byte[] reply = await MdaCommand.Instance.GetRTCSchedule(node.modelName, no, node.IPAddress);
                    if (reply != null && reply.Length > 0)
                    {
                        daily.UpdateScheduleInfoObj(reply, daily.ScheduleList[no - 1]);
                    }
                }
                daily.CheckRepeat();
                var clock = new List<string>();
                foreach (var field in new[] { "RTC Year", "RTC Month", "RTC Day", "RTC Hour", "RTC Minute" })
                {
                    // The device counts the year from 2000 and UpdateDateTime takes three digits.
                    string value = await MdaCommand.Instance.GetValueByCommand(node.modelName, field, node.IPAddress);
                    // "N/A" becomes "-1", and a value such as "24" becomes "024".
                    clock.Add(value == "N/A" ? "-1" : value.PadLeft(3, '0'));
                }
                daily.UpdateDateTime(clock[0], clock[1], clock[2], clock[3], clock[4]);
            }
            catch (Exception ex)
            {
                // Any failure while reading is only logged. The panel stays up with whatever was
                // filled before the failure.
                Util.Log("ShowDailySchedule " + node.IPAddress + ": " + ex.Message);
            }
        }

        private void CheckBoxCompact_Click(object sender, RoutedEventArgs e)
        {
            // Switches each panel between its small and big layout. The daily panel may be absent,
            // hence the null check.
            var daily = DailySchedulePanel.Content as ActionBarDailySchedule;
            if (CheckBoxCompact.IsChecked == true)
            {
                ActionBarInfoControl.SetSmallPage();
                ActionBarScheduleControl.SetSmallPage();
                daily?.SetSmallPage();
            }
            else
            {
                ActionBarInfoControl.SetBigPage();
                ActionBarScheduleControl.SetBigPage();
                daily?.SetBigPage();
            }
        }

        #endregion

        #region Polling and errors

        private async void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            await PollDevices(true);
        }

        /// <summary>
        /// Polls the devices one after the other (the transport shares its state between calls),
        /// then shows the new values and collects the errors found.
        /// </summary>
        private async Task PollDevices(bool isForce)
        {
            // A call made while a poll is running returns at once, even a forced one, and then
            // refreshes nothing.
            if (_polling)
            {
                return;
            }
            _polling = true;
            try
            {
                foreach (var node in _devices)
                {
                    try
                    {
                        // Devices are awaited one at a time. The factory gets the node, the token,
                        // whether the node is currently selected, and the force flag; the store
                        // runs the commands for the node's deviceType.
                        await new CommandStore(new SimpleCommandFactory(node, _cts, _selectedNodes.Contains(node), isForce)).ExecuteCommand(node.deviceType);
                    }
                    catch (Exception ex)
                    {
                        // One device's failure is logged and the loop moves on to the next device.
                        Util.Log("Poll " + node.DeviceName + " (" + node.IPAddress + "): " + ex.Message);
                    }
                }
            }
            finally
            {
                _polling = false;
            }
            // The grid, the info panel and the DeviceInformation copies are refreshed once after
            // all devices have been polled, not after each one.
            DeviceGrid.Items.Refresh();
            SelectedDeviceList = _selectedNodes.Select(ToDeviceInformation).ToList();
            ShowDeviceInfo();
            CollectErrors();
        }

        private void CollectErrors()
        {
            bool added = false;
            // Every device with an error value is offered on every poll. Only when ErrorReport.Add
            // returns true does the error count as new, which sets the flag and allows a mail.
            foreach (var node in _devices.Where(node => node.errorWarning != "N/A" && node.errorWarning != ""))
            {
                if (_errorReport.Add(new ErrorInfo
                {
                    Name = node.DeviceName,
                    Model = node.modelName,
                    IP = node.IPAddress,
                    Input = node.inputSource,
                    Error = node.errorWarning,
                    Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                }))
                {
                    added = true;
                    // A new error is mailed once when the alert of its category is on; a mail that
                    // can't be built from the saved settings is logged and polling goes on.
                    if (MdaCommand.Instance.ledErrorMapping.ContainsKey(node.errorWarning) && EmailAlert.CheckError(node.errorWarning))
                    {
                        try
                        {
                            EmailAlert.sendEmailToReceivers("Device: " + node.DeviceName + "\nIP: " + node.IPAddress + "\nError: " + node.errorWarning, "Device error: " + node.errorWarning);
                        }
                        catch (Exception ex)
                        {
                            Util.Log("Alert mail " + node.DeviceName + " (" + node.IPAddress + "): " + ex.Message);
                        }
                    }
                }
            }
            if (added)
            {
                // HasNewError is only set here, never cleared, and its setter also refreshes the
                // settings icon.
                HasNewError = true;
            }
        }

        #endregion

        #region Settings menu

        private void ButtonSettings_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateSettingsImage();
        }

        /// <summary>
        /// The icon the error-count converters name: pressed while the menu is open, normal
        /// otherwise, each with its notice form while errors wait.
        /// </summary>
        private void UpdateSettingsImage()
        {
            // Chooses the pressed or the normal converter by the toggle's state and passes it
            // ErrorCount. The relative path it returns becomes a pack URI to an application
            // resource.
            IValueConverter converter = ButtonSettings.IsChecked == true ? (IValueConverter)new SettingPressImageErrorCountConverter() : new SettingNormalImageErrorCountConverter();
            string path = (string)converter.Convert(ErrorCount, typeof(string), null, CultureInfo.CurrentCulture);
            ImageSettings.Source = new BitmapImage(new Uri("pack://application:,,,/" + path));
        }

        private void MenuErrorReport_Click(object sender, RoutedEventArgs e)
        {
            // The same report window is reused, so showing it again brings back the list it kept
            // while hidden.
            _errorReport.Owner = this;
            _errorReport.Show();
            _errorReport.Activate();
        }

        private void MenuChangePassword_Click(object sender, RoutedEventArgs e)
        {
            new ChangePassword { Owner = this }.ShowDialog();
        }

        private void MenuEmailAlert_Click(object sender, RoutedEventArgs e)
        {
            new EmailAlert { Owner = this }.ShowDialog();
        }

        private void MenuLanguageItem_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the culture name set in the constructor. The culture is applied, refreshed
            // and saved, then the check mark moves to the chosen item.
            string culture = (string)((MenuItem)sender).Tag;
            CultureHelper.SetCulture(culture);
            CultureHelper.RefreshAllProp();
            ConfigSetting.Default.CurrentLangue = culture;
            ConfigSetting.Default.Save();
            foreach (MenuItem item in MenuLanguage.Items)
            {
                item.IsChecked = (string)item.Tag == culture;
            }
        }

        /// <summary>
        /// Lists the saved functions for the selected device: the ZallaRo text commands for a
        /// ZallaRo device, the hex commands for other brands.
        /// </summary>
        private void MenuSavedFuncs_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var settings = Settings.Default;
            if (settings.SavedFuncs == null)
            {
                // On first open, five empty functions per list are created, numbered 1 to 5 and
                // all on port 4352, and then saved.
                settings.SavedFuncs = new SavedFuncs
                {
                    ZallaRoFuncs = Enumerable.Range(1, SavedFuncCount).Select(no => new SavedFunc { Name = "Saved Func. " + no, Command = "", Port = 4352, FuncNum = no, IsZallaRo = true }).ToList(),
                    NonZallaRoFuncs = Enumerable.Range(1, SavedFuncCount).Select(no => new SavedFunc { Name = "Saved Func. " + no, Command = "", Port = 4352, FuncNum = no, IsZallaRo = false }).ToList(),
                };
                settings.Save();
            }
            MenuSavedFuncs.Items.Clear();
            if (SelectedDevice == null)
            {
                MenuSavedFuncs.Items.Add(new MenuItem { Header = "Select a device first", IsEnabled = false });
                return;
            }
            // Brand is compared exactly with one fixed string. The list is rebuilt on each open,
            // so it follows the first selected device at that moment.
            foreach (var func in SelectedDevice.Brand == "ZallaRo" ? settings.SavedFuncs.ZallaRoFuncs : settings.SavedFuncs.NonZallaRoFuncs)
            {
                var item = new MenuItem { Header = func.Name, Tag = func };
                item.Click += MenuSavedFuncItem_Click;
                MenuSavedFuncs.Items.Add(item);
            }
        }

        /// <summary>
        /// "Save" keeps the edited function; "Send" sends it to every selected device: ZallaRo
        /// text on the ZallaRo port (a ZallaRo monitor gets the "801" frame of the direct command
        /// on 4660), hex bytes on the function's port. The replies are shown.
        /// </summary>
        private async void MenuSavedFuncItem_Click(object sender, RoutedEventArgs e)
        {
            var func = (SavedFunc)((MenuItem)sender).Tag;
            // The list is taken before any await, and SelectedDeviceList is replaced rather than
            // changed in place, so a selection change during the sends does not change the
            // targets.
            var devices = SelectedDeviceList;
            var dialog = new SavedFuncDialog(func, SelectedDevice.DeviceType) { Owner = this };
            dialog.ShowDialog();
            // The dialog reports the chosen action through its Tag. Any other value, such as when
            // it is just closed, does nothing.
            if ((string)dialog.Tag == "Save")
            {
                Settings.Default.Save();
            }
            else if ((string)dialog.Tag == "Send")
            {
                var replies = new List<string>();
                foreach (var device in devices)
                {
                    // Sends go one device at a time, and each reply is collected for a single
                    // summary dialog.
                    string reply = !func.IsZallaRo
                        ? await Communication.SendCommand(device.IP, HexToBytes(func.Command), func.Port)
                        : Util.IsMonitor(device.DeviceType)
                            ? await Communication.DirectSendCommand(device.IP, func.Command, 4660)
                            : await RS232.AyncSendCommand(device.IP, func.Command, RS232.PORT_ZALLARO);
                    replies.Add(device.Name + ": " + reply);
                }
                new Dialog(func.Name, string.Join("\n", replies)) { Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// "38 30 31" or "383031" (the forms Util.IsHexFormat accepts) to bytes.
        /// </summary>
        private static byte[] HexToBytes(string text)
        {
            // Spaces are removed, then each pair of hex digits becomes one byte, so "38 30 31"
            // gives 0x38, 0x30, 0x31. An odd final digit is dropped, and a pair that is not hex
            // throws.
            string hex = text.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        #endregion

        #region Window, tray and exit

        public void InitNotifyIcon()
        {
            // In the tray menu, Open goes through the password check in OpenFromTray and Exit ends
            // the program. Double-clicking the icon acts as Open.
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("Open", null, (sender, e) => OpenFromTray());
            menu.Items.Add("Exit", null, (sender, e) => ExitApplication());
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = "mdaTool",
                ContextMenuStrip = menu,
                Visible = true,
            };
            _notifyIcon.DoubleClick += (sender, e) => OpenFromTray();
        }

        /// <summary>
        /// A hidden main window comes back only through the password when one is set.
        /// </summary>
        private void OpenFromTray()
        {
            // A visible window, or an account with no password set, is shown directly.
            if (IsVisible || string.IsNullOrEmpty(Settings.Default.AccountPassword))
            {
                ShowMainWindow();
                return;
            }
            if (_notifyPasswordWindow == null)
            {
                // Only one password window exists at a time, and repeated tray opens reuse it.
                _notifyPasswordWindow = new NotifyPasswordWindow(this);
                // Its X closes it for good; the next open makes a new one.
                _notifyPasswordWindow.Closed += (sender, e) => _notifyPasswordWindow = null;
            }
            _notifyPasswordWindow.Show();
            _notifyPasswordWindow.Activate();
        }

        public void ShowMainWindow()
        {
            Show();
            // A minimized window is restored before it is activated.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        private void ExitApplication()
        {
            // _exiting must be set before Shutdown so that Window_Closing allows the close.
            // Stopping the timer and cancelling the token stop further polls, and disposing the
            // icon removes it from the tray.
            _exiting = true;
            _pollTimer.Stop();
            _cts.Cancel();
            _notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Closing only hides the window (WindowCloseCommand); the tray's Exit ends the program.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_exiting)
            {
                // Cancelling the close keeps the window object alive, along with its polling and
                // error list.
                e.Cancel = true;
                new WindowCloseCommand().Execute(this);
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                // The grid layout is saved each time the window hides, including the hide that
                // replaces closing.
                SaveGridLayout();
            }
        }

        #endregion

        /// <summary>
        /// A selected device as the panels and the PC schedules keep it.
        /// </summary>
        public class DeviceInformation
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Group { get; set; }
            public string DeviceID { get; set; }
            public string DeviceType { get; set; }
            public string Brand { get; set; }
            public string Model { get; set; }
            public string IP { get; set; }
            public string SubnetMask { get; set; }
            public string DefaultGateway { get; set; }
            public string MacAddress { get; set; }
            public string Power { get; set; }
            public string Input { get; set; }
            /// <summary>
            /// Holds the node's serialNumber.
            /// </summary>
            public string PDP_SN { get; set; }
            public bool WakeOnLAN { get; set; }
        }
    }
}
