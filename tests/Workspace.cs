/*
 * Sets up a uniquely named temporary directory and, when port names are given, starts python3 on
 * stubs/ameba_board.py inside it, then waits for that script to create a file for each name. Tests
 * then call Port to get a file's full path and Run to launch the program with mono in the same
 * directory. Dispose must run last: it kills the script and deletes the directory with everything
 * in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MP_IMAGE_TOOL.Tests
{
    /// <summary>
    /// A temporary working directory for the program, with the board stand-in serving the given
    /// port names in it until disposed.
    /// </summary>
    sealed class Workspace : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "mp_image_tool_" + Guid.NewGuid().ToString("N"));
        readonly Process board;

        public Workspace(params string[] boards)
        {
            Directory.CreateDirectory(Dir);
            if (boards.Length == 0)
            {
                return;
            }
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one parent directory at a time from the test output folder until a
            // stubs/ameba_board.py is found; the trailing slash is trimmed first because
            // GetDirectoryName("/a/b/") gives "/a/b", the same folder.
            while (!File.Exists(Path.Combine(root, "stubs", "ameba_board.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            board = Start("python3", Path.Combine(root, "stubs", "ameba_board.py") + " " + string.Join(" ", boards));
            // Reads the script's redirected output in the background so it cannot block writing to
            // a full pipe.
            board.BeginOutputReadLine();
            // Polls up to 100 times, 50 ms apart, so about 5 seconds, until every port file
            // exists; it goes on without failing if some never appear.
            for (int i = 0; i < 100 && !boards.All(name => File.Exists(Path.Combine(Dir, name))); i++)
            {
                Thread.Sleep(50);
            }
        }

        Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            // Bare names such as COM3 resolve inside Dir, where the script created them.
            info.WorkingDirectory = Dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs the program as its users do, mono MP_IMAGE_TOOL.exe with these arguments, and
        /// returns what it printed.
        /// </summary>
        public string Run(params string[] args)
        {
            using (Process tool = Start("mono", typeof(Form1).Assembly.Location + " " + string.Join(" ", args)))
            {
                // Output is read asynchronously before waiting, so a program that prints a lot
                // cannot stall on a full pipe and hit the timeout.
                Task<string> output = tool.StandardOutput.ReadToEndAsync();
                bool ended = tool.WaitForExit(60000);
                if (!ended)
                {
                    tool.Kill();
                }
                Assert.True(ended, "the program did not end");
                // Removes carriage returns and trailing newlines so expected text can be written
                // with plain \n.
                return output.Result.Replace("\r", "").TrimEnd('\n');
            }
        }

        public string Port(string name)
        {
            return Path.Combine(Dir, name);
        }

        public void Dispose()
        {
            if (board != null)
            {
                board.Kill();
                board.WaitForExit();
            }
            Directory.Delete(Dir, true);
        }
    }
}
