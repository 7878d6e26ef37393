/*
 * Tests XModem calls against the board script, through SerialPort opened on a Workspace's port
 * files, and one call against a pseudo-terminal that never answers. Most tests make a write call
 * followed by the matching read call and check that the value comes back. ReadBack opens its own
 * port, reads flash into a temporary file and returns only the bytes asked for, so it can run
 * after the test's own port is closed.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace MP_IMAGE_TOOL.Tests
{
    /// <summary>
    /// The XModem calls that the download does not make, against the board stand-in.
    /// </summary>
    public class XModemTests
    {
        static SerialPort Open(string path)
        {
            // Two-second timeouts make a silent board fail a call instead of hanging the test.
            SerialPort port = new SerialPort(path, 115200);
            port.ReadTimeout = 2000;
            port.WriteTimeout = 2000;
            port.Open();
            return port;
        }

        /// <summary>
        /// The first length bytes of the board's flash at address, read with XModem.ReadFlash.
        /// </summary>
        public static byte[] ReadBack(string path, uint address, int length)
        {
            string file = Path.GetTempFileName();
            using (SerialPort port = Open(path))
            {
                Assert.True(new XModem(port).ReadFlash(address, (uint)length, file));
            }
            byte[] data = File.ReadAllBytes(file);
            File.Delete(file);
            // Anything the downloaded file holds past length is dropped before comparing.
            return data.Take(length).ToArray();
        }

        [Fact]
        public void ReadFlashGivesBackWhatXmodemTransmitWrote()
        {
            using (Workspace ws = new Workspace("COM3"))
            {
                // 3000 bytes of (i * 7) mod 256, a length that is not a whole multiple of the
                // block size.
                byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
                using (SerialPort port = Open(ws.Port("COM3")))
                {
                    XModem modem = new XModem(port);
                    Assert.True(modem.EraseFlash(0x08010000, 1));
                    // The board's request that came with the erase's ACK is dropped: the transmit
                    // waits for the next one.
                    port.DiscardInBuffer();
                    modem.XModemReset();
                    // The test expects the count 3072, which is 3000 rounded up to the next
                    // multiple of 1024, so the partial last block counts in full.
                    Assert.Equal(3072, modem.XmodemTransmit(image, image.Length, true, 0x08010000));
                    // endTrans returns 1 once the EOT is acknowledged.
                    Assert.Equal(1, modem.endTrans());
                }
                Assert.Equal(image, ReadBack(ws.Port("COM3"), 0x08010000, image.Length));
            }
        }

        [Fact]
        public void EndTransGivesUpWhenTheDeviceNeverAcksEot()
        {
            // A new pseudo-terminal's master side: a port whose device never answers.
            using (SerialPort port = Open("/dev/ptmx"))
            {
                port.ReadTimeout = 100;
                // The short timeout keeps the wait brief; -5 is the result expected when no
                // acknowledgement ever arrives.
                Assert.Equal(-5, new XModem(port).endTrans());
            }
        }

        [Fact]
        public void ReadStatusRegisterGivesWhatWriteStatusRegisterSet()
        {
            using (Workspace ws = new Workspace("COM3"))
            using (SerialPort port = Open(ws.Port("COM3")))
            {
                XModem modem = new XModem(port);
                byte status = 0;
                // Writes 0x1C and 0x02 with command 0x01; the reads expect command 0x05 to return
                // the first byte and 0x35 the second.
                Assert.Equal(1u, modem.WriteStatusRegister(0x01, 2, new byte[] { 0x1C, 0x02 }));
                Assert.Equal(1, modem.ReadStatusRegister(ref status, 0x05, 1));
                Assert.Equal(0x1C, status);
                Assert.Equal(1, modem.ReadStatusRegister(ref status, 0x35, 1));
                Assert.Equal(0x02, status);
            }
        }

        [Fact]
        public void ReadRegGivesWhatWriteRegSet()
        {
            using (Workspace ws = new Workspace("COM3"))
            using (SerialPort port = Open(ws.Port("COM3")))
            {
                XModem modem = new XModem(port);
                uint value = 0;
                // A write then read of the same address, which must return the same 32-bit value.
                Assert.True(modem.WriteReg(0x40000210, 0x12345678));
                Assert.True(modem.ReadReg(0x40000210, ref value));
                Assert.Equal(0x12345678u, value);
            }
        }
    }
}
