/*
 * Keeps the tool's settings in setting.ini and its port list in dev_config.txt, both in the
 * working directory, and flashes one image to every listed serial port at the same time. The
 * constructor loads both files into the controls, and Add_to_ListBox turns each port name into a
 * USB_Serial_Port_Item with its own progress bar and a BackgroundWorker whose DoWork runs
 * Download. Start_to_Download reads the image, address, length, baud rate and verify flag from the
 * controls into fields, sets working_device_num to the device count and starts every worker. Each
 * Download decrements that count in its finally block, and Download_Finished re-enables the
 * Download button once the count reaches zero. With cmdline set, Log writes to the console instead
 * of the text box, and Download_Finished returns at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace MP_IMAGE_TOOL
{
    /// <summary>
    /// The main window: the settings (setting.ini), the device list (dev_config.txt) and the
    /// download, one background worker per device. Program.cs also runs it hidden for one command.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Read from and written to setting.ini as savelog. When it is true, Start_to_Download
        /// opens a log file that Log copies every result line into.
        /// </summary>
        public bool save_log = false;
        /// <summary>
        /// Workers still running. It is set to devices.Count before any worker starts and
        /// decremented with Interlocked in each Download's finally block, so zero means every
        /// device has ended, whatever its result.
        /// </summary>
        public int working_device_num = 0;
        /// <summary>
        /// Open only from Start_to_Download until the Download_Finished call that sees zero
        /// workers. It is written only under log_lock, because several workers log at once.
        /// </summary>
        public StreamWriter log_writer = null;

        /// <summary>
        /// Chooses the console over textBox_Log in Log, and keeps Download_Finished from closing
        /// the log or touching the button.
        /// </summary>
        bool cmdline;
        /// <summary>
        /// Kept in step with listBox_Device and with the label and bar pairs in the progress panel.
        /// Add_to_ListBox rebuilds all three together.
        /// </summary>
        List<USB_Serial_Port_Item> devices = new List<USB_Serial_Port_Item>();
        object log_lock = new object();
        // What a download takes from the controls, read once on the form's thread for the workers.
        byte[] image;
        /// <summary>
        /// image_sum is the byte sum of the image, wrapping at 2^32; for example, bytes 0xFF and
        /// 0x01 give 0x100. address and length are parsed as hex.
        /// </summary>
        uint image_sum, address, length;
        int baudrate;
        bool verify;

        /// <summary>
        /// Reads setting.ini as key=value lines, then reads dev_config.txt as one port name per
        /// line. Keys that LoadSetting doesn't know are ignored.
        /// </summary>
        public Form1(bool cmdline)
        {
            InitializeComponent();
            this.cmdline = cmdline;
            if (File.Exists("setting.ini"))
            {
                foreach (string line in File.ReadAllLines("setting.ini"))
                {
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines with no '=' (eq is -1) and lines with an empty key (eq is
                    // 0). Splitting at the first '=' keeps any later '=' in the value.
                    if (eq > 0)
                    {
                        LoadSetting(line.Substring(0, eq), line.Substring(eq + 1));
                    }
                }
            }
            // Each line becomes a device through Add_to_ListBox. This is the format
            // Save_Device_Config writes.
            if (File.Exists("dev_config.txt"))
            {
                Add_to_ListBox(File.ReadAllLines("dev_config.txt"));
            }
        }

        /// <summary>
        /// Builds a new array on every call, in menu order. CheckChip and SaveIniFile depend on it
        /// holding all three chip items.
        /// </summary>
        ToolStripMenuItem[] Chips
        {
            get { return new ToolStripMenuItem[] { amebaZToolStripMenuItem, amebaDToolStripMenuItem, amebaZ2ToolStripMenuItem }; }
        }

        /// <summary>
        /// Checks an item only when its Text equals text exactly, case included, so at most one
        /// item stays checked.
        /// </summary>
        void CheckChip(string text)
        {
            foreach (ToolStripMenuItem chip in Chips)
            {
                chip.Checked = chip.Text == text;
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts True or False in any case and throws FormatException for any
        /// other text.
        /// </summary>
        void LoadSetting(string key, string value)
        {
            switch (key)
            {
                case "chip": CheckChip(value); break;
                case "baudrate": comboBox_baudrate.Text = value; break;
                case "image": textBox_FilePath.Text = value; break;
                case "address": textBox_Addr.Text = value; break;
                case "length": textBox_Len.Text = value; break;
                case "flashpin": comboBox_FlashPin.Text = value; break;
                case "skipsys": checkBox_SkipSys.Checked = Convert.ToBoolean(value); break;
                case "skipwifi": checkBox_SkipWifi.Checked = Convert.ToBoolean(value); break;
                case "verify": checkBox_Verification.Checked = Convert.ToBoolean(value); break;
                case "savelog": save_log = Convert.ToBoolean(value); break;
            }
        }

        /// <summary>
        /// Writes every key that LoadSetting reads, in the same form, so saving and then loading
        /// round-trips. Booleans are written as True or False. Chips.First needs one chip item to
        /// be checked.
        /// </summary>
        public void SaveIniFile()
        {
            File.WriteAllLines("setting.ini", new string[]
            {
                "chip=" + Chips.First(chip => chip.Checked).Text,
                "baudrate=" + comboBox_baudrate.Text,
                "image=" + textBox_FilePath.Text,
                "address=" + textBox_Addr.Text,
                "length=" + textBox_Len.Text,
                "flashpin=" + comboBox_FlashPin.Text,
                "skipsys=" + checkBox_SkipSys.Checked,
                "skipwifi=" + checkBox_SkipWifi.Checked,
                "verify=" + checkBox_Verification.Checked,
                "savelog=" + save_log
            });
        }

        public bool IsBaudrateValid(int baudrate)
        {
            // An exact match against the combo box's string items, so 921600 is valid and 12345 is
            // not.
            return comboBox_baudrate.Items.Contains(baudrate.ToString());
        }

        /// <summary>
        /// Makes these exactly the devices of the list, each with its own port, progress bar and
        /// worker.
        /// </summary>
        public void Add_to_ListBox(string[] device_names)
        {
            // All three collections are cleared first so they stay aligned: index i in each one
            // refers to the same port. Duplicate names are not filtered here.
            listBox_Device.Items.Clear();
            flowLayoutPanel_Progress.Controls.Clear();
            devices.Clear();
            foreach (string name in device_names)
            {
                // item is declared inside the loop, so each lambda below captures its own device.
                USB_Serial_Port_Item item = new USB_Serial_Port_Item();
                item.device_id = name;
                item.port.PortName = name;
                // Uses the default range of 0 to 100, which matches the percentage that Download
                // reports.
                item.pb = new ProgressBar();
                item.pb.Width = 280;
                // DoWork runs on a pool thread. ProgressChanged and RunWorkerCompleted are raised
                // through the context captured by RunWorkerAsync, so in the window they run on the
                // form's thread and can touch pb and the button.
                item.bw.DoWork += (sender, e) => Download(item);
                item.bw.ProgressChanged += (sender, e) => item.pb.Value = e.ProgressPercentage;
                item.bw.RunWorkerCompleted += (sender, e) => Download_Finished();
                listBox_Device.Items.Add(name);
                flowLayoutPanel_Progress.Controls.Add(new Label { Text = name, Width = 60 });
                flowLayoutPanel_Progress.Controls.Add(item.pb);
                devices.Add(item);
            }
        }

        void Save_Device_Config()
        {
            // Writes the names in list order, one per line, which is the format the constructor
            // reads back.
            File.WriteAllLines("dev_config.txt", listBox_Device.Items.Cast<string>());
        }

        public void Show_Saved_Device_CMDLINE()
        {
            foreach (string name in listBox_Device.Items)
            {
                Console.WriteLine(name);
            }
        }

        /// <summary>
        /// args is Program.cs's whole argument array: the names follow the command and "device".
        /// </summary>
        public void Save_Devices_CMDLINE(bool add, string[] args)
        {
            // Starts from the current list so that add and remove edit it. args[0] and args[1] are
            // the command and "device", so the names start at index 2.
            List<string> names = listBox_Device.Items.Cast<string>().ToList();
            for (int i = 2; i < args.Length; i++)
            {
                // Names are upper-cased before they are checked and stored, so com3 and COM3 are
                // the same device.
                string name = args[i].ToUpper();
                if (!Regex.IsMatch(name, @"^COM\d{1,9}$"))
                {
                    Console.WriteLine("Err: Serial port name invalid!");
                    // Returns before anything is saved, so names accepted earlier in the same call
                    // are dropped too.
                    return;
                }
                if (!add)
                {
                    // A name that is not in the list is a no-op.
                    names.Remove(name);
                }
                else if (!names.Contains(name))
                {
                    names.Add(name);
                }
            }
            Add_to_ListBox(names.ToArray());
            Save_Device_Config();
            Show_Saved_Device_CMDLINE();
        }

        /// <summary>
        /// The given property of each Plug and Play entity that is a COM port.
        /// </summary>
        public string[] MulGetHardwareInfo(string property)
        {
            List<string> infos = new List<string>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity");
            foreach (ManagementObject hardInfo in searcher.Get())
            {
                // Keeps only the entities whose Name contains "(COM", such as "USB Serial Device
                // (COM3)".
                if (hardInfo["Name"] != null && hardInfo["Name"].ToString().Contains("(COM"))
                {
                    infos.Add(hardInfo[property].ToString());
                }
            }
            return infos.ToArray();
        }

        public void Start_to_Download()
        {
            // Every input is read here, on the form's thread, before any worker starts. A parse
            // error therefore throws here, and no download begins.
            image = File.ReadAllBytes(textBox_FilePath.Text);
            image_sum = 0;
            foreach (byte b in image)
            {
                // uint addition wraps, so the sum stays modulo 2^32, which is what Checksum's
                // result is compared with.
                image_sum += b;
            }
            // Base 16 accepts an optional 0x prefix, so 0x08000000 and 08000000 parse the same.
            address = Convert.ToUInt32(textBox_Addr.Text, 16);
            length = Convert.ToUInt32(textBox_Len.Text, 16);
            baudrate = Convert.ToInt32(comboBox_baudrate.Text);
            verify = checkBox_Verification.Checked;
            if (save_log)
            {
                // The file name follows the pattern log_yyyyMMdd_HHmmss.txt in local time.
                log_writer = new StreamWriter("log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            }
            // Set before any worker starts, so no early finisher can bring the count to zero while
            // other workers are still uncounted.
            working_device_num = devices.Count;
            foreach (USB_Serial_Port_Item item in devices)
            {
                item.pb.Value = 0;
                // RunWorkerAsync throws if that worker is still busy. The Download button stays
                // disabled until every worker has finished.
                item.bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// One device's download on its worker. The board answers at 115200 first; the handshake
        /// moves it to the chosen rate.
        /// </summary>
        void Download(USB_Serial_Port_Item item)
        {
            // steps[i] names actions[i], and the log line uses it to report the step that failed.
            string[] steps = { "Open", "Handshake", "Erase", "Transmit", "EndTrans", "Checksum" };
            // The actions run in order, each only if the previous one returned true. The erase
            // count rounds length up to 4 KB units: 0x200000 gives 0x200, and 0x1001 gives 2. With
            // verify off, the last step is true without reading a checksum.
            Func<bool>[] actions =
            {
                () => { item.modem.SetInitBaud(115200); item.port.BaudRate = 115200; item.port.Open(); item.modem.baudrate = baudrate; return true; },
                item.modem.Handshake,
                () => item.modem.EraseFlash(address, (length + 0xFFF) / 0x1000),
                () => { item.modem.XModemReset(); return item.modem.XmodemTransmit(image, image.Length, true, address) >= 0; },
                () => item.modem.endTrans() == 1,
                () => !verify || (item.check = item.modem.Checksum(address, (uint)image.Length) == image_sum),
            };
            // Counts the completed actions. It is the progress numerator and, on a failure, the
            // index of the failing step.
            int step = 0;
            try
            {
                // Cleared so that a result from an earlier run cannot carry over.
                item.check = false;
                try
                {
                    // An action that returns false or throws leaves step at its own index. The
                    // exception is swallowed so the failure is still logged below.
                    while (step < actions.Length && actions[step]())
                    {
                        step++;
                        // With six actions, integer division reports 16, 33, 50, 66, 83 and 100.
                        item.bw.ReportProgress(step * 100 / actions.Length);
                    }
                }
                catch (Exception)
                {
                }
                // 1 means success; otherwise the result is -(index+1). An Open failure gives -1,
                // and a Checksum mismatch gives -6.
                item.result = step == actions.Length ? 1 : -(step + 1);
                Log(item.device_id + (item.result == 1 ? ": Download OK" : ": Err: " + steps[step] + " failed"));
            }
            finally
            {
                // Program.cs waits on this count with no message loop, so it is kept here rather
                // than in RunWorkerCompleted.
                item.port.Close();
                Interlocked.Decrement(ref working_device_num);
            }
        }

        void Log(string line)
        {
            // Workers call this at the same time. The lock keeps file lines whole and in one
            // order.
            lock (log_lock)
            {
                if (log_writer != null)
                {
                    log_writer.WriteLine(line);
                }
                if (cmdline)
                {
                    Console.WriteLine(line);
                }
                else
                {
                    // BeginInvoke queues the append on the form's thread without waiting, so the
                    // worker never blocks on the UI.
                    textBox_Log.BeginInvoke((Action)(() => textBox_Log.AppendText(line + Environment.NewLine)));
                }
            }
        }

        /// <summary>
        /// Called by each worker's RunWorkerCompleted and once directly after Start_to_Download.
        /// The direct call covers an empty device list, where the count is zero at once. More than
        /// one call can see zero, and the null check keeps the writer from being closed twice.
        /// </summary>
        void Download_Finished()
        {
            if (cmdline || working_device_num != 0)
            {
                return;
            }
            if (log_writer != null)
            {
                log_writer.Close();
                log_writer = null;
            }
            button_Download.Enabled = true;
        }

        private void chipToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CheckChip(((ToolStripMenuItem)sender).Text);
            // Saved right away, so the chip choice persists even if no download follows.
            SaveIniFile();
        }

        private void button_Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image files (*.bin)|*.bin";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                textBox_FilePath.Text = dialog.FileName;
            }
        }

        private void button_Scan_Click(object sender, EventArgs e)
        {
            List<string> names = new List<string>();
            foreach (string info in MulGetHardwareInfo("Name"))
            {
                // Takes COMn out of names such as "USB Serial Device (COM3)".
                Match match = Regex.Match(info, @"\((COM\d{1,9})\)");
                if (match.Success)
                {
                    names.Add(match.Groups[1].Value);
                }
            }
            // Replaces the whole list, so saved ports that the scan doesn't find are dropped.
            Add_to_ListBox(names.ToArray());
            Save_Device_Config();
        }

        private void button_Download_Click(object sender, EventArgs e)
        {
            if (!File.Exists(textBox_FilePath.Text))
            {
                MessageBox.Show("Image file doesn't exist!");
                return;
            }
            // Saved first, so setting.ini holds the values this download uses.
            SaveIniFile();
            button_Download.Enabled = false;
            Start_to_Download();
            // Re-enables the button at once when there are no devices.
            Download_Finished();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Each close writes the current controls back to setting.ini.
            SaveIniFile();
        }
    }
}
