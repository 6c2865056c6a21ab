/*
 * Runs firmware updates and single commands against projectors listed by IP address in a grid.
 * Update starts one background thread per selected row, which calls QuaneVex.SendFile with the
 * file path, the bootloader size and a ProjectorObject that carries a free slot and the row index.
 * Progress comes back as window messages whose wParam is that row index, and WndProc writes them
 * into the row's Status, Progress and Message cells. The slotBusy array is shared: the UI thread
 * claims slots and the worker threads release them when SendFile returns. Send instead calls
 * RS232.SendCommand directly on the UI thread and shows its reply.
 */
using System;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace QuaneVex
{
    /// <summary>
    /// The main window. Its title is what QuaneVex.SendFile looks for with FindWindow, and its
    /// WndProc turns the 10001..10018 transfer messages into text in the projector's grid row.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Shared prefix of the command enum names: the constructor strips it for the combo box and
        /// buttonSend_Click adds it back before Enum.Parse, so both must use this same string.
        /// </summary>
        const string CommandPrefix = "ENUM_CJOB4RS232_TYPE_";

        /// <summary>
        /// Status text for each ENUM_CJOB4TRANFER_WORK_TYPE message, from 10001 to 10018. WndProc
        /// shows 10005, 10006 and 10008 from their lParam instead.
        /// </summary>
        static string[] StatusText =
        {
            "Connecting...",
            "Projector in download mode.",
            "Flash information sent.",
            "Image information sent, erasing flash...",
            "",
            "",
            "Firmware update success.",
            "",
            "Error: projector can't switch into download mode.",
            "Error: setting flash data failed.",
            "Error: can't get the projector's flash information.",
            "Error: projector flash size not found.",
            "Error: setting image data failed.",
            "Error: can't connect to the projector.",
            "Error: data transfer failed.",
            "Error: send timeout.",
            "Error: receive timeout.",
            "Error: projector did not complete the update.",
        };

        private TextBox textBoxIP = new TextBox();
        private Button buttonAdd = new Button();
        private DataGridView dataGridViewProjectors = new DataGridView();
        private TextBox textBoxFile = new TextBox();
        private Button buttonBrowse = new Button();
        private NumericUpDown numericUpDownBootloader = new NumericUpDown();
        private Button buttonUpdate = new Button();
        private ComboBox comboBoxCommand = new ComboBox();
        private Button buttonSend = new Button();
        private TextBox textBoxReply = new TextBox();

        /// <summary>
        /// Event slots of QuaneVex (0..299) taken by running updates.
        /// </summary>
        private bool[] slotBusy = new bool[300];

        /// <summary>
        /// Builds the layout in code. Controls under the grid are anchored to the bottom and the
        /// grid to all four sides, so resizing the window only stretches the grid.
        /// </summary>
        public FormMain()
        {
            // SendFile finds the window by this exact title, so changing it cuts off every
            // progress message.
            Text = "ZallaRo Easy Firmware Updater";
            ClientSize = new Size(760, 415);

            AddLabel("Projector IP:", 12, 15);
            textBoxIP.SetBounds(130, 12, 160, 23);
            buttonAdd.SetBounds(300, 11, 80, 25);
            buttonAdd.Text = "Add";
            buttonAdd.Click += buttonAdd_Click;

            dataGridViewProjectors.SetBounds(12, 45, 736, 250);
            dataGridViewProjectors.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridViewProjectors.AllowUserToAddRows = false;
            dataGridViewProjectors.ReadOnly = true;
            dataGridViewProjectors.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewProjectors.RowHeadersVisible = false;
            dataGridViewProjectors.Columns.Add("IP", "IP Address");
            dataGridViewProjectors.Columns.Add("Status", "Status");
            dataGridViewProjectors.Columns.Add("Progress", "Progress");
            dataGridViewProjectors.Columns.Add("Message", "Message");
            dataGridViewProjectors.Columns[0].Width = 110;
            dataGridViewProjectors.Columns[1].Width = 260;
            dataGridViewProjectors.Columns[2].Width = 70;
            dataGridViewProjectors.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewProjectors.Columns[3].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            // Tall rows with wrapping in the Message column leave room for the several lines that
            // UPDATE_MESSAGE appends.
            dataGridViewProjectors.RowTemplate.Height = 64;

            AddLabel("Firmware file:", 12, 310);
            textBoxFile.SetBounds(130, 307, 450, 23);
            textBoxFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonBrowse.SetBounds(590, 306, 80, 25);
            buttonBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonBrowse.Text = "Browse...";
            buttonBrowse.Click += buttonBrowse_Click;

            AddLabel("Bootloader (KB):", 12, 343);
            numericUpDownBootloader.SetBounds(130, 340, 80, 23);
            numericUpDownBootloader.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // With the default minimum of 0, the 0..65535 range keeps the later cast from decimal
            // to int in range. The default of 64 is in KB, as the label says.
            numericUpDownBootloader.Maximum = 65535;
            numericUpDownBootloader.Value = 64;
            buttonUpdate.SetBounds(220, 339, 80, 25);
            buttonUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonUpdate.Text = "Update";
            buttonUpdate.Click += buttonUpdate_Click;

            AddLabel("Command:", 12, 378);
            comboBoxCommand.SetBounds(130, 375, 200, 23);
            comboBoxCommand.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            comboBoxCommand.DropDownStyle = ComboBoxStyle.DropDownList;
            // Each enum name becomes an entry with CommandPrefix removed, in declaration order.
            // Setting SelectedIndex to 0 below needs the enum to have at least one member.
            foreach (string command in Enum.GetNames(typeof(ENUM_CJOB4RS232_WORK_TYPE)))
            {
                comboBoxCommand.Items.Add(command.Replace(CommandPrefix, ""));
            }
            comboBoxCommand.SelectedIndex = 0;
            buttonSend.SetBounds(340, 374, 80, 25);
            buttonSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonSend.Text = "Send";
            buttonSend.Click += buttonSend_Click;
            textBoxReply.SetBounds(430, 375, 318, 23);
            textBoxReply.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxReply.ReadOnly = true;

            Controls.AddRange(new Control[] { textBoxIP, buttonAdd, dataGridViewProjectors, textBoxFile, buttonBrowse,
                numericUpDownBootloader, buttonUpdate, comboBoxCommand, buttonSend, textBoxReply });
        }

        /// <summary>
        /// Labels at y &gt; 300 sit in the bottom band with the file, bootloader and command
        /// controls, and get the same bottom anchor. The one above the grid stays anchored to the
        /// top.
        /// </summary>
        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, 115, 20);
            if (y > 300)
            {
                label.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            }
            Controls.Add(label);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            IPAddress ipAddress;
            // Bad text is rejected silently and left in the box. Accepted text is stored in its
            // normalised ToString form, which the update and send handlers parse back. Nothing
            // stops the same address being added twice.
            if (IPAddress.TryParse(textBoxIP.Text.Trim(), out ipAddress))
            {
                dataGridViewProjectors.Rows.Add(ipAddress.ToString(), "", "", "");
                textBoxIP.Clear();
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxFile.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Starts one SendFile thread per selected row, each with its own free event slot.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // Both values are read once here on the UI thread, and each thread's closure captures
            // these locals rather than the controls.
            string fileName = textBoxFile.Text;
            int bootloaderSize = (int)numericUpDownBootloader.Value;
            foreach (DataGridViewRow row in dataGridViewProjectors.SelectedRows)
            {
                // Takes the first free slot. When all 300 are taken, the loop stops and the
                // remaining selected rows are not started.
                int slot = Array.IndexOf(slotBusy, false);
                if (slot < 0)
                {
                    break;
                }
                slotBusy[slot] = true;
                ProjectorObject projector = new ProjectorObject();
                projector.Index = slot;
                // The row index becomes the wParam of every progress message, which is how WndProc
                // finds this row again.
                projector.Rows = row.Index;
                projector.ipAddress = IPAddress.Parse((string)row.Cells[0].Value);
                // Cells are reset to "" rather than null, because WndProc's UPDATE_MESSAGE case
                // compares the Message text with "" to decide whether to add a line break first.
                row.Cells[1].Value = "";
                row.Cells[2].Value = "";
                row.Cells[3].Value = "";
                // The projector variable is declared inside the loop, so each closure gets its
                // own, and each thread frees exactly its own slot after SendFile returns.
                Thread thread = new Thread(() =>
                {
                    QuaneVex.SendFile(fileName, projector, bootloaderSize);
                    slotBusy[projector.Index] = false;
                });
                // Background threads do not keep the process alive after the form closes.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty, and then nothing is sent.
            DataGridViewRow row = dataGridViewProjectors.CurrentRow;
            if (row == null)
            {
                return;
            }
            textBoxReply.Text = "";
            // SendCommand runs synchronously on the UI thread, so the wait cursor is shown until
            // it returns.
            Cursor = Cursors.WaitCursor;
            // The shown name plus CommandPrefix gives the full enum name, and its numeric value is
            // the command passed to RS232.SendCommand.
            textBoxReply.Text = RS232.SendCommand(IPAddress.Parse((string)row.Cells[0].Value),
                (int)Enum.Parse(typeof(ENUM_CJOB4RS232_WORK_TYPE), CommandPrefix + comboBoxCommand.SelectedItem));
            Cursor = Cursors.Default;
        }

        protected override void WndProc(ref Message m)
        {
            // Messages in the transfer range are handled here and never reach base.WndProc; every
            // other message goes to the base form.
            if (m.Msg >= (int)ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START
                && m.Msg <= (int)ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_COMPLETE)
            {
                // wParam carries the grid row index from ProjectorObject.Rows. An index outside
                // the grid is ignored.
                int rowIndex = m.WParam.ToInt32();
                if (rowIndex >= 0 && rowIndex < dataGridViewProjectors.Rows.Count)
                {
                    DataGridViewRow row = dataGridViewProjectors.Rows[rowIndex];
                    switch ((ENUM_CJOB4TRANFER_WORK_TYPE)m.Msg)
                    {
                        case ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START_TRANSFER:
                            // Here lParam is the packet count, and Progress restarts at 0%.
                            row.Cells[1].Value = "Transferring " + m.LParam.ToInt32() + " packets...";
                            row.Cells[2].Value = "0%";
                            break;
                        case ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER:
                            // Here lParam is the percentage itself, so 42 shows as "42%".
                            row.Cells[2].Value = m.LParam.ToInt32() + "%";
                            break;
                        case ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_UPDATE_MESSAGE:
                            // lParam points to a Unicode string in unmanaged memory. The text is
                            // copied and appended under earlier lines, and the block is freed
                            // here, so the sender must not free or reuse it after posting.
                            string text = (string)row.Cells[3].Value;
                            row.Cells[3].Value = (text == "" ? "" : text + Environment.NewLine) + Marshal.PtrToStringUni(m.LParam);
                            Marshal.FreeHGlobal(m.LParam);
                            break;
                        default:
                            // Other codes map to StatusText by their offset from START. For
                            // example, 10014 gives index 13, "Error: can't connect to the
                            // projector.".
                            row.Cells[1].Value = StatusText[m.Msg - (int)ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START];
                            break;
                    }
                }
                return;
            }
            base.WndProc(ref m);
        }
    }
}
