/*
 * Starts the Windows Forms GUI when no arguments are given, and otherwise runs a console command
 * interpreter that drives a Form1 instance which is never shown. In command-line mode the
 * arguments are lowercased and dispatched on the first word. Each command validates its input,
 * then prints values from the form's public controls and fields or writes new values into them.
 * Each accepted -set change is followed by SaveIniFile. The -download path builds a port list from
 * the arguments or from dev_config.txt, hands it to the form, starts the transfer, and polls the
 * form's working-device counter until it reaches zero before closing the log writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;

namespace MP_IMAGE_TOOL
{
    static class Program
    {
        /// <summary>
        /// Win32 call that detaches the calling process from its console. In this file it is called
        /// only on the GUI path.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool FreeConsole();

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Any argument at all, even an unknown one, selects the command-line path. Only an
            // empty argument list opens the window.
            if (args.Length == 0)
            {
                // The console is detached before the message loop starts. The bool result is
                // ignored, so a failed detach does not stop the GUI.
                FreeConsole();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks in the message loop until the form closes. The false flag is the GUI-mode
                // counterpart of the true passed in command-line mode.
                Application.Run(new Form1(false));
            }
            else
            {
                // The form is constructed but never shown or run. The branches below use its
                // controls and fields as plain settings storage, so -show prints whatever state
                // the constructor left in them.
                Form1 form1 = new Form1(true);
                for (int i = 0; i < args.Length; i++)
                {
                    // Lowercasing makes every keyword comparison below case-insensitive. For
                    // example, "-Set SkipSys True" becomes "-set skipsys true". It also lowercases
                    // paths, port names and values that are later stored.
                    args[i] = args[i].ToLower();
                }
                // args[0] exists because this branch runs only when at least one argument was
                // given. -help must be the only argument.
                if (args[0] == "-help")
                {
                    if (args.Length != 1)
                    {
                        Console.WriteLine("usage: -help");
                        return;
                    }
                    Console.WriteLine("usage:");
                    Console.WriteLine("     -download <dev1> <dev2>");
                    Console.WriteLine("         E.g. -download");
                    Console.WriteLine("         E.g. -download COM1 COM2");
                    Console.WriteLine("     -scan device");
                    Console.WriteLine("     -add device <dev1> <dev2> ...");
                    Console.WriteLine("         E.g. -add device COM1 COM2 COM3");
                    Console.WriteLine("     -remove device <dev1> <dev2> ...");
                    Console.WriteLine("         E.g. -remove device COM1 COM2 COM3");
                    Console.WriteLine("     -show [device|setting]");
                    Console.WriteLine("         E.g. -show device");
                    Console.WriteLine("     -set [skipsys|skipwifi|verify|savelog] [True|False]");
                    Console.WriteLine("         E.g. -set skipsys False");
                    Console.WriteLine("     -set [address|length|baudrate|flashpin] <value>");
                    Console.WriteLine("         E.g. -set address 0x08000000");
                    Console.WriteLine("     -set image <path>");
                    Console.WriteLine("         E.g. -set image D:\\test\\image_all.bin");
                    Console.WriteLine("     -set chip [amebaz|amebad|amebaz2]");
                    Console.WriteLine("         E.g. -set chip amebaz");
                }
                else if (args[0] == "-show")
                {
                    if (args.Length != 2)
                    {
                        Console.WriteLine("usage: -show [device|setting]");
                        return;
                    }
                    if (args[1] == "device")
                    {
                        form1.Show_Saved_Device_CMDLINE();
                    }
                    else if (args[1] == "setting")
                    {
                        // Nested conditional: the Z text is shown if Z is checked, else the D text
                        // if D is checked. Otherwise the Z2 text is shown without checking its own
                        // Checked state.
                        Console.WriteLine("CHIP:            " + (form1.amebaZToolStripMenuItem.Checked ? form1.amebaZToolStripMenuItem.Text : form1.amebaDToolStripMenuItem.Checked ? form1.amebaDToolStripMenuItem.Text : form1.amebaZ2ToolStripMenuItem.Text));
                        Console.WriteLine("BAUDRATE:        " + form1.comboBox_baudrate.Text);
                        Console.WriteLine("IMAGE:           " + form1.textBox_FilePath.Text);
                        Console.WriteLine("ADDRESS:         " + form1.textBox_Addr.Text);
                        Console.WriteLine("LENGTH:          " + form1.textBox_Len.Text);
                        Console.WriteLine("FLASHPIN:        " + form1.comboBox_FlashPin.Text);
                        Console.WriteLine("SKIP SYSTEM:     " + form1.checkBox_SkipSys.Checked.ToString());
                        Console.WriteLine("SKIP WIFI:       " + form1.checkBox_SkipWifi.Checked.ToString());
                        Console.WriteLine("VERIFICATION:    " + form1.checkBox_Verification.Checked.ToString());
                        // save_log is a plain field rather than a control, so it is printed from
                        // the bool directly.
                        Console.WriteLine("SAVELOG:         " + form1.save_log.ToString());

                    }
                    else
                    {
                        Console.WriteLine("usage: -show [device|setting]");
                    }
                }
                else if (args[0] == "-add")
                {
                    // The guard only requires a second word. "-add device" with no port names
                    // still reaches the call below.
                    if (args.Length < 2)
                    {
                        Console.WriteLine("usage: -add device <dev1> <dev2> ...");
                        Console.WriteLine("     E.g. -add device COM1 COM2 COM3");
                        return;
                    }
                    if (args[1] == "device")
                    {
                        // The whole argument array, including "-add" and "device", is passed on.
                        // True here and false in the -remove branch is what tells the shared
                        // method which operation to do.
                        form1.Save_Devices_CMDLINE(true, args);
                    }
                    else
                    {
                        Console.WriteLine("usage: -add device <dev1> <dev2> ...");
                        Console.WriteLine("     E.g. -add device COM1 COM2 COM3");
                    }
                }
                else if (args[0] == "-remove")
                {
                    if (args.Length < 2)
                    {
                        Console.WriteLine("usage: -remove device <dev1> <dev2> ...");
                        Console.WriteLine("     E.g. -remove device COM1 COM2 COM3");
                        return;
                    }
                    if (args[1] == "device")
                    {
                        form1.Save_Devices_CMDLINE(false, args);
                    }
                    else
                    {
                        Console.WriteLine("usage: -remove device <dev1> <dev2> ...");
                        Console.WriteLine("     E.g. -remove device COM1 COM2 COM3");
                    }
                }
                else if (args[0] == "-scan")
                {
                    if (args.Length != 2)
                    {
                        Console.WriteLine("usage: -scan device");
                        return;
                    }
                    if (args[1] == "device")
                    {
                        // Each returned string is printed on its own line. An empty result prints
                        // nothing.
                        string[] items = form1.MulGetHardwareInfo("Name");
                        foreach (string item in items)
                        {
                            Console.WriteLine(item);
                        }
                    }
                    else
                    {
                        Console.WriteLine("usage: -scan device");
                    }
                }
                else if (args[0] == "-download")
                {
                    // Port names collected here come either from the command line or from
                    // dev_config.txt, never from both.
                    List<string> selected_dev = new List<string>();
                    if (args.Length > 1)
                    {
                        for (int i = 1; i < args.Length; i++)
                        {
                            // Arguments were lowercased earlier, so they are uppercased again
                            // before matching and storing. For example, "com12" becomes "COM12"
                            // and matches, while "COM", "USB1" or a ten-digit number fails. One
                            // bad name aborts the whole command before anything is downloaded.
                            if (Regex.IsMatch(args[i].ToUpper(), @"^COM\d{1,9}$"))
                            {
                                selected_dev.Add(args[i].ToUpper());
                            }
                            else
                            {
                                Console.WriteLine("Err: Serial port name invalid!");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The relative path resolves against the current working directory, not
                        // the executable's folder. A missing file leaves the list empty.
                        if (File.Exists("dev_config.txt"))
                        {
                            using (StreamReader sr = new StreamReader("dev_config.txt"))
                            {
                                while (!sr.EndOfStream)
                                {
                                    string line = sr.ReadLine();
                                    // Each line is tested in uppercase but added unchanged, so
                                    // "com3" in the file is stored as "com3". A blank or trailing
                                    // empty line fails the pattern and aborts the command.
                                    if (Regex.IsMatch(line.ToUpper(), @"^COM\d{1,9}$"))
                                    {
                                        selected_dev.Add(line);
                                    }
                                    else
                                    {
                                        Console.WriteLine("Err: Serial port name {0} invalid!", line);
                                        // Returning from inside the using block still disposes the
                                        // reader.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // The list is handed over before the image check. If neither source supplied
                    // ports, an empty array is passed.
                    form1.Add_to_ListBox(selected_dev.ToArray());
                    // The path tested is whatever the form's file-path box holds, as set by the
                    // constructor or an earlier -set image.
                    if (!File.Exists(form1.textBox_FilePath.Text))
                    {
                        Console.WriteLine("Err: Image file doesn't exist!");
                        return;
                    }
                    // Downloads are started by the form. The loop below blocks the main thread,
                    // polling every 100 ms with no timeout, so it returns only once
                    // working_device_num reads zero.
                    form1.Start_to_Download();
                    while (form1.working_device_num != 0)
                    {
                        Thread.Sleep(100);
                    }
                    // The writer is closed only if the form created one, which lets buffered log
                    // output reach disk before the process ends.
                    if (form1.log_writer != null) form1.log_writer.Close();
                }
                else if (args[0] == "-set")
                {
                    // Every -set form takes exactly a key and one value. Anything else prints the
                    // full usage text.
                    if (args.Length != 3)
                    {
                        Console.WriteLine("usage: -set [skipsys|skipwifi|verify|savelog] [True|False]");
                        Console.WriteLine("usage: -set [address|length|baudrate|flashpin] <value>");
                        Console.WriteLine("\t\tE.g. -set address 0x08000000");
                        Console.WriteLine("usage: -set image <path>");
                        Console.WriteLine("\t\tE.g. -set image D:\\test\\image_all.bin");
                        Console.WriteLine("usage: -set chip [amebaz|amebad|amebaz2]");
                        Console.WriteLine("\t\tE.g. -set chip amebaz");
                        return;
                    }
                    if (args[1] == "image")
                    {
                        // Because of the earlier lowercasing, ".BIN" also passes the extension
                        // test. The stored path is the lowercased form.
                        if (File.Exists(args[2]) && args[2].EndsWith(".bin"))
                        {
                            form1.textBox_FilePath.Text = args[2];
                            form1.SaveIniFile();
                            Console.WriteLine("FILE PATH:       " + form1.textBox_FilePath.Text);
                        }
                        else
                        {
                            Console.WriteLine("Err: File doesn't exist!");
                        }
                    }
                    else if (args[1] == "address")
                    {
                        UInt32 addr = 0;
                        try
                        {
                            // Base-16 parsing accepts an optional 0x prefix. Text that is not hex,
                            // or a value above 0xFFFFFFFF, throws and lands in the catch.
                            addr = Convert.ToUInt32(args[2], 16);
                            // The low 12 bits must be zero, so the address is a multiple of 4096.
                            // For example, 0x08000000 & 0xfff is 0 and passes, while 0x08000800 &
                            // 0xfff is 0x800 and is rejected.
                            if ((addr & 0xfff) != 0)
                            {
                                Console.WriteLine("Err: Input address should be 4KB aligned!");
                                return;
                            }
                        }
                        catch
                        {
                            Console.WriteLine("Err: Input address should be hex!");
                            return;
                        }
                        // The original text is stored rather than the parsed number, so
                        // "0x08000000" and "8000000" are saved exactly as typed.
                        form1.textBox_Addr.Text = args[2];
                        form1.SaveIniFile();
                        Console.WriteLine("ADDRESS:         " + form1.textBox_Addr.Text);
                    }
                    else if (args[1] == "length")
                    {
                        try
                        {
                            // The parsed value is discarded. This only checks that the text is a
                            // hex number fitting in 32 bits, with no range or alignment rule.
                            Convert.ToUInt32(args[2], 16);
                        }
                        catch
                        {
                            Console.WriteLine("Err: Invalid length!");
                            return;
                        }
                        form1.textBox_Len.Text = args[2];
                        form1.SaveIniFile();
                        Console.WriteLine("LENGTH:         " + form1.textBox_Len.Text);
                    }
                    else if (args[1] == "baudrate")
                    {
                        Int32 br;
                        try
                        {
                            // Baud rates are parsed as decimal, unlike address and length.
                            br = Convert.ToInt32(args[2], 10);
                        }
                        catch
                        {
                            Console.WriteLine("Err: Invalid baudrate!");
                            return;
                        }
                        // IsBaudrateValid decides acceptance. The list in the message is fixed
                        // text printed alongside it.
                        if (!form1.IsBaudrateValid(br))
                        {
                            Console.WriteLine("Err: Invalid baudrate! The following baudrate are supported:\n\t115200,\n\t128000,\n\t153600,\n\t230400,\n\t380400,\n\t460800,\n\t500000,\n\t921600,\n\t1000000,\n\t1382400,\n\t1444400,\n\t1500000,\n\t2000000,\n\t3000000,\n\t4000000,\n");
                            return;
                        }
                        form1.comboBox_baudrate.Text = args[2];
                        form1.SaveIniFile();
                        Console.WriteLine("BAUDRATE:       " + form1.comboBox_baudrate.Text);
                    }
                    else if (args[1] == "flashpin")
                    {
                        // The allowed names are compared in lowercase because the arguments were
                        // lowercased. The uppercase names in the message are accepted the same
                        // way, and are stored in lowercase.
                        if (args[2] != "pin_a7_a12" && args[2] != "pin_b6_b12")
                        {
                            Console.WriteLine("Err: Invalid FlashPin! The following FlashPin are supported:\n\tPIN_A7_A12,\n\tPIN_B6_B12,\n");
                            return;
                        }
                        form1.comboBox_FlashPin.Text = args[2];
                        form1.SaveIniFile();
                        Console.WriteLine("FlashPin:       " + form1.comboBox_FlashPin.Text);
                    }
                    else if (args[1] == "skipsys" && (args[2] == "true" || args[2] == "false"))
                    {
                        // This branch is reached only when the value is literally true or false. A
                        // value like "yes" skips every remaining branch and ends at the usage
                        // text. The same pattern guards the skipwifi, verify and savelog branches.
                        form1.checkBox_SkipSys.Checked = Convert.ToBoolean(args[2]);
                        form1.SaveIniFile();
                        Console.WriteLine("SKIP SYSTEM:     " + form1.checkBox_SkipSys.Checked.ToString());
                    }
                    else if (args[1] == "skipwifi" && (args[2] == "true" || args[2] == "false"))
                    {
                        form1.checkBox_SkipWifi.Checked = Convert.ToBoolean(args[2]);
                        form1.SaveIniFile();
                        Console.WriteLine("SKIP WIFI:     " + form1.checkBox_SkipWifi.Checked.ToString());
                    }
                    else if (args[1] == "verify" && (args[2] == "true" || args[2] == "false"))
                    {
                        form1.checkBox_Verification.Checked = Convert.ToBoolean(args[2]);
                        form1.SaveIniFile();
                        Console.WriteLine("VERIFICATION:    " + form1.checkBox_Verification.Checked.ToString());
                    }
                    else if (args[1] == "savelog" && (args[2] == "true" || args[2] == "false"))
                    {
                        form1.save_log = Convert.ToBoolean(args[2]);
                        form1.SaveIniFile();
                        Console.WriteLine("SAVELOG:    " + form1.save_log.ToString());
                    }
                    else if (args[1] == "chip" && (args[2] == "amebaz" || args[2] == "amebad" || args[2] == "amebaz2"))
                    {
                        // The outer condition already limits args[2] to the three chip names, so
                        // exactly one inner branch runs. It leaves exactly one menu item checked,
                        // which the -show setting conditional relies on.
                        if (args[2] == "amebaz2")
                        {
                            form1.amebaZToolStripMenuItem.Checked = false;
                            form1.amebaDToolStripMenuItem.Checked = false;
                            form1.amebaZ2ToolStripMenuItem.Checked = true;
                            Console.WriteLine("CHIP SELECT:    " + form1.amebaZ2ToolStripMenuItem.Text);
                        }
                        else if (args[2] == "amebaz")
                        {
                            form1.amebaZToolStripMenuItem.Checked = true;
                            form1.amebaDToolStripMenuItem.Checked = false;
                            form1.amebaZ2ToolStripMenuItem.Checked = false;
                            Console.WriteLine("CHIP SELECT:    " + form1.amebaZToolStripMenuItem.Text);
                        }
                        else if (args[2] == "amebad")
                        {
                            form1.amebaZToolStripMenuItem.Checked = false;
                            form1.amebaDToolStripMenuItem.Checked = true;
                            form1.amebaZ2ToolStripMenuItem.Checked = false;
                            Console.WriteLine("CHIP SELECT:    " + form1.amebaDToolStripMenuItem.Text);
                        }
                        // Saved once after whichever chip branch ran, rather than inside each
                        // branch.
                        form1.SaveIniFile();
                    }
                    else
                    {
                        // Reached for an unknown key, or for a boolean key whose value is not true
                        // or false.
                        Console.WriteLine("usage: -set [skipsys|skipwifi|verify|savelog] [True|False]");
                        Console.WriteLine("usage: -set [address|length|baudrate|flashpin] <value>");
                        Console.WriteLine("\t\tE.g. -set address 0x08000000");
                        Console.WriteLine("usage: -set image <path>");
                        Console.WriteLine("\t\tE.g. -set image D:\\test\\image_all.bin");
                        Console.WriteLine("usage: -set chip [amebaz|amebad|amebaz2]");
                        Console.WriteLine("\t\tE.g. -set chip amebaz");
                    }
                }
                else
                {
                    Console.WriteLine("Err: Unknown command!");
                }
                // Branches that return early exit Main without reaching this call.
                form1.Close();
            }
        }
    }
}
