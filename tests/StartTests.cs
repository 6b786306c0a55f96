/*
 * Starts the channel manager in process and also as a separate dotnet process. The process test
 * copies the build output to a temporary directory and rewrites its config for the IsMaster
 * setting and other state ports. It also gives the child its own NCS address, so the child does
 * not clash with the listeners this test process already runs. The kill call through libc needs a
 * Unix-like system.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class StartTests
    {
        [Fact]
        public void InstanceComesUpWithSystemAndUserChannels()
        {
            ChannelManager manager = ChannelManager.Instance;

            Assert.NotNull(manager.GetSystemChannelByID("Const.Draft"));
            Assert.NotNull(manager.GetUserChannelByID("Depth+Transducer"));
            // The facade channel resolves to the manual variation channel here.
            Assert.Equal("Mag.Variation+Manual", manager.GetFacadeChannel("Mag.Variation").ChannelID);
        }

        [Fact]
        public void ProgramRunsUntilTerminatedAndOnlyOnTheMasterNode()
        {
            using (Process program = StartProgram("true"))
            {
                Assert.Equal("ChannelManager is running; press Ctrl+C to stop", program.StandardOutput.ReadLine());
                // Signal 15 is SIGTERM; kill returns 0 when the signal was sent, and the program
                // must then exit with code 0.
                Assert.Equal(0, kill(program.Id, 15));
                Assert.True(program.WaitForExit(10000));
                Assert.Equal(0, program.ExitCode);
                Assert.Equal("ChannelManager stopped", program.StandardOutput.ReadLine());
            }
            using (Process program = StartProgram("false"))
            {
                Assert.True(program.WaitForExit(10000));
                Assert.NotEqual(0, program.ExitCode);
                // With IsMaster false, the program refuses to run and reports this on standard
                // error.
                Assert.Equal("ChannelManager should only run on the master machine", program.StandardError.ReadLine());
            }
        }

        /// <summary>
        /// Starts the program from a copy of its files, with IsMaster set as given and its own ports
        /// </summary>
        private static Process StartProgram(string isMaster)
        {
            string directory = Path.Combine(Path.GetTempPath(), "ChannelManager.Tests." + Guid.NewGuid());
            Directory.CreateDirectory(directory);
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
            }
            string config = Path.Combine(directory, "ChannelManager.dll.config");
            // The ports 4101 and 4102, used by this process's own listeners, become 4201 and 4202
            // for the child.
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("\"IsMaster\" value=\"true\"", "\"IsMaster\" value=\"" + isMaster + "\"")
                .Replace("\"4101\"", "\"4201\"").Replace("\"4102\"", "\"4202\""));

            ProcessStartInfo start = new ProcessStartInfo("dotnet", "ChannelManager.dll");
            start.WorkingDirectory = directory;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.Environment["IPADDRESSLIST"] = "127.0.0.4";
            return Process.Start(start);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}
