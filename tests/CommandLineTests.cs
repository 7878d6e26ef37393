/*
 * Runs the command line with a fresh Workspace for each test, and checks each invocation's console
 * output, the files it leaves and, for downloads, the flash read back from each port. Run returns
 * the output lines joined by '\n'.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MP_IMAGE_TOOL.Tests
{
    /// <summary>
    /// Each command of -help as its users run it, in a temporary working directory.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Each -set is a separate invocation, so the final -show proves the values went through
        /// setting.ini.
        /// </summary>
        [Fact]
        public void SetIsShownBySettingInTheNextProcessAndRefusedValuesAreNotKept()
        {
            using (Workspace ws = new Workspace())
            {
                File.WriteAllBytes(Path.Combine(ws.Dir, "image_all.bin"), new byte[16]);
                Assert.Equal("FILE PATH:       image_all.bin", ws.Run("-set", "image", "image_all.bin"));
                Assert.Equal("ADDRESS:         0x08001000", ws.Run("-set", "address", "0x08001000"));
                // 0x08001800 is not a multiple of 0x1000, so the address stays 0x08001000, as
                // -show confirms below.
                Assert.Equal("Err: Input address should be 4KB aligned!", ws.Run("-set", "address", "0x08001800"));
                Assert.Equal("LENGTH:         0x100000", ws.Run("-set", "length", "0x100000"));
                Assert.Equal("BAUDRATE:       921600", ws.Run("-set", "baudrate", "921600"));
                // 12345 is not one of the offered rates. Only the start is compared, because more
                // text follows the message.
                Assert.StartsWith("Err: Invalid baudrate!", ws.Run("-set", "baudrate", "12345"));
                ws.Run("-set", "flashpin", "PIN_B6_B12");
                ws.Run("-set", "skipsys", "true");
                ws.Run("-set", "skipwifi", "true");
                ws.Run("-set", "verify", "true");
                ws.Run("-set", "savelog", "true");
                // The name is accepted in lower case and reported with the menu item's spelling.
                Assert.Equal("CHIP SELECT:    AmebaZ2", ws.Run("-set", "chip", "amebaz2"));
                // -show prints all ten keys in setting.ini order, with booleans written as True.
                Assert.Equal(new[]
                {
                    "CHIP:            AmebaZ2",
                    "BAUDRATE:        921600",
                    "IMAGE:           image_all.bin",
                    "ADDRESS:         0x08001000",
                    "LENGTH:          0x100000",
                    "FLASHPIN:        PIN_B6_B12",
                    "SKIP SYSTEM:     True",
                    "SKIP WIFI:       True",
                    "VERIFICATION:    True",
                    "SAVELOG:         True",
                }, ws.Run("-show", "setting").Split('\n'));
            }
        }

        [Fact]
        public void AddAndRemoveKeepOneUpperCaseNameEachAndRefuseAnInvalidName()
        {
            using (Workspace ws = new Workspace())
            {
                // The duplicate com3 is upper-cased and kept only once, and order of first
                // appearance is preserved.
                Assert.Equal("COM3\nCOM4", ws.Run("-add", "device", "com3", "COM4", "com3"));
                // USB0 rejects the whole call, so COM5 is never added, as the later -show proves.
                Assert.Equal("Err: Serial port name invalid!", ws.Run("-add", "device", "COM5", "USB0"));
                Assert.Equal("COM4", ws.Run("-remove", "device", "com3"));
                Assert.Equal("COM4", ws.Run("-show", "device"));
            }
        }

        [Fact]
        public void DownloadWithoutAnImageStartsNothing()
        {
            using (Workspace ws = new Workspace("COM3"))
            {
                // No image was ever set, so the command ends with this single error line.
                Assert.Equal("Err: Image file doesn't exist!", ws.Run("-download", "COM3"));
            }
        }

        [Fact]
        public void DownloadToAPortWithNoBoardEndsWithItsErrLine()
        {
            using (Workspace ws = new Workspace())
            {
                File.WriteAllBytes(Path.Combine(ws.Dir, "image_all.bin"), new byte[16]);
                ws.Run("-set", "image", "image_all.bin");
                // COM9 has no board, so the first action, Open, fails and the line names it.
                Assert.Equal("COM9: Err: Open failed", ws.Run("-download", "COM9"));
            }
        }

        [Fact]
        public void DownloadToTheSavedBoardsWritesEachFlashAndTheLog()
        {
            using (Workspace ws = new Workspace("COM3", "COM4"))
            {
                // The seeded Random makes the image repeatable. At 5000 bytes it spans two 4 KB
                // units.
                byte[] image = new byte[5000];
                new Random(1).NextBytes(image);
                File.WriteAllBytes(Path.Combine(ws.Dir, "image_all.bin"), image);
                ws.Run("-set", "image", "image_all.bin");
                ws.Run("-set", "verify", "true");
                ws.Run("-set", "savelog", "true");
                ws.Run("-add", "device", "COM3", "COM4");

                string output = ws.Run("-download");

                // The lines are sorted because the two workers finish in either order.
                Assert.Equal(new[] { "COM3: Download OK", "COM4: Download OK" }, output.Split('\n').OrderBy(line => line));
                string log = Directory.GetFiles(ws.Dir, "log_*.txt").Single();
                // Log writes each result line both to the console and to the file, so the two sets
                // match.
                Assert.Equal(output.Split('\n').OrderBy(line => line), File.ReadAllLines(log).OrderBy(line => line));
                foreach (string name in new[] { "COM3", "COM4" })
                {
                    // Reads from 0x08000000, the default address, because this test never sets
                    // one.
                    Assert.Equal(image, XModemTests.ReadBack(ws.Port(name), 0x08000000, image.Length));
                }
            }
        }

        [Fact]
        public void ScanListsARunningBoard()
        {
            using (Workspace ws = new Workspace("COM3"))
            {
                // -scan prints each entity's full Name, not only the COMn part.
                Assert.Equal("Serial port (COM3)", ws.Run("-scan", "device"));
            }
        }
    }
}
