/*
 * Bundles the state kept for one serial device: a SerialPort with two-second read and write
 * timeouts, and an XModem built over that same port. It also holds a BackgroundWorker that reports
 * progress and accepts cancellation, plus fields for the result, device id and progress bar.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace MP_IMAGE_TOOL
{
    public class USB_Serial_Port_Item
    {
        public int result;
        public bool check;
        public string device_id;
        public SerialPort port;
        public ProgressBar pb;
        public BackgroundWorker bw;
        public XModem modem;
        public USB_Serial_Port_Item()
        {
            result = 0;
            port = new SerialPort();
            port.ReadTimeout = 2000;
            port.WriteTimeout = 2000;
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            modem = new XModem(port);
        }
    }
}
