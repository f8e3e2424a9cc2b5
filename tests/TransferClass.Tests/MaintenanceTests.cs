/*
 * Tests the commands that the client runs when it polls the server. Each test queues commands for
 * client 7 in server.Data.Commands. One CoreService.PollServer call takes them all and runs them.
 * Each result the client posts to api/health is then read back. The assertions index the results
 * in the same order the commands were queued. They cover queue and file moves, folder management
 * with its system-path guard, machine reports and the Error status for bad input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TransferAPI.Models;
using TransferClass.Helpers;
using TransferClass.Models;
using TransferClass.Service;
using Xunit;

namespace TransferClass.Tests
{
    public class MaintenanceTests : ServerTest
    {
        /// <summary>
        /// Queues the commands at the server, polls as the Poll button does, and returns the
        /// results the server received.
        /// </summary>
        private async Task<List<TransferHealthMessage>> Poll(params TransferCommand[] commands)
        {
            // Connect runs here, not in each test, so that every test in this class has client 7's
            // profiles loaded before it polls.
            await Connect();
            // The server hands a client only the commands that carry its own ClientId. Stamping 7
            // on each command keeps them from being left behind.
            server.Data.Commands.AddRange(commands.Select(x => { x.ClientId = 7; return x; }));
            await CoreService.PollServer(progress, 7);
            // GET api/commands removes every command it returns. An empty list shows that a single
            // poll fetched all of them.
            Assert.Empty(server.Data.Commands);
            return server.Data.Health.ToList();
        }

        [Fact]
        public async Task QueueAndFileCommandsRunAndReportBack()
        {
            // work/1_Logs is profile 1's queue folder, named from its id and title under the
            // client's working directory.
            var queue = Path.Combine(work, "1_Logs");
            Write(Path.Combine(queue, "a_(FT20261214010203).txt"), "a");
            var profileFile = Write(Path.Combine(source, "b.txt"), "b");
            var moveTarget = Path.Combine(root, "moved");
            Directory.CreateDirectory(moveTarget);

            // The commands depend on each other in order. MoveFiles copies b.txt into the queue,
            // because Move is false, and registers it as Waiting. DeleteFiles then removes the
            // source copy. MoveProfile finally moves the queued copy to moveTarget.
            var results = await Poll(
                new TransferCommand { Command = "ShowQueue", Path = queue },
                new TransferCommand { Command = "MoveQueue", Path = queue },
                new TransferCommand { Command = "MoveFiles", ProfileId = 1, Path = queue, Files = new List<string> { profileFile }, Move = false },
                new TransferCommand { Command = "DeleteFiles", ProfileId = 1, Files = new List<string> { profileFile } },
                new TransferCommand { Command = "MoveProfile", Path = moveTarget, Files = new List<string> { Path.Combine(queue, "b.txt") } });

            Assert.Equal(5, results.Count);
            Assert.All(results, x => Assert.Equal(7, x.ClientId));
            Assert.Equal("a_(FT20261214010203).txt", JsonConvert.DeserializeObject<List<FileInfoDTO>>(results[0].Results).Single().FileName);
            // The test expects MoveQueue to put the queued file into a subfolder of the queue, not
            // to leave it at the top.
            Assert.Single(Directory.GetDirectories(queue).SelectMany(Directory.GetFiles), x => x.EndsWith("a_(FT20261214010203).txt"));
            Assert.Equal("b.txt", UploadFiles.fileTransfers.Single().FileName);
            Assert.Equal("Waiting", server.Data.Transfers.Single().Status);
            Assert.False(File.Exists(profileFile));
            Assert.Equal(new[] { profileFile }, JsonConvert.DeserializeObject<List<string>>(results[3].Results));
            Assert.Equal("Completed", results[4].Status);
            Assert.True(File.Exists(Path.Combine(moveTarget, "b.txt")));
            // Both paths are compared with "/" turned into "\", so the check holds whichever
            // separator the result uses.
            Assert.Equal(Path.Combine(moveTarget, "b.txt").Replace('/', '\\'), JsonConvert.DeserializeObject<List<string>>(results[4].Results).Single().Replace('/', '\\'));
        }

        [Fact]
        public async Task FolderCommandsCreateShowAndDeleteButNeverASystemPath()
        {
            var created = Path.Combine(work, "1_Logs", "extra");
            // source is both profiles' PathName. Adding it to systemPaths after the constructor
            // cleared the list makes it protected for this test only.
            CoreService.systemPaths.Add(source);

            var results = await Poll(
                new TransferCommand { Command = "CreateFolder", ProfileId = 1, Path = created },
                new TransferCommand { Command = "ShowDirectories", ProfileId = 1, Path = work },
                new TransferCommand { Command = "DeleteFolder", ProfileId = 1, Path = created },
                new TransferCommand { Command = "DeleteFolder", ProfileId = 1, Path = Path.Combine(source, "inside") });

            Assert.StartsWith("Directory created", results[0].Results);
            var tree = JsonConvert.DeserializeObject<Tree>(results[1].Results);
            Assert.Equal("extra", tree.Roots[0].Children.Single().Children.Single().Name);
            // The tree's first root is the upload (working) folder. Its child 1_Logs holds the new
            // "extra" folder, and the profile folder follows it as the second root.
            Assert.Equal(new[] { "Upload", "Profile" }, tree.Roots.Select(x => x.Type));
            Assert.StartsWith("Directory deleted", results[2].Results);
            Assert.False(Directory.Exists(created));
            // Deleting a folder inside a protected path reports Error, and the protected folder
            // itself must still exist.
            Assert.Equal("Error", results[3].Status);
            Assert.True(Directory.Exists(source));
        }

        [Fact]
        public async Task MachineCommandsReportFiguresAndBadCommandsReportErrors()
        {
            FileHelper.logFolder = Path.Combine(root, "Logs");
            // The older log is backdated a day by write time, and it is also earlier by name.
            // ServiceLog must return the contents of the newer file either way.
            File.SetLastWriteTimeUtc(Write(Path.Combine(FileHelper.logFolder, "log-20261213.txt"), "older"), System.DateTime.UtcNow.AddDays(-1));
            Write(Path.Combine(FileHelper.logFolder, "log-20261214.txt"), "newest log");

            var results = await Poll(
                new TransferCommand { Command = "ServiceLog" },
                new TransferCommand { Command = "DiskSpace" },
                new TransferCommand { Command = "MachineInfo" },
                new TransferCommand { Command = "NoSuchCommand" },
                new TransferCommand { Command = "ShowQueue", Path = Path.Combine(root, "missing") },
                new TransferCommand { Command = "ShowProfile", ProfileId = 99, FileAge = 1 });

            Assert.Equal("newest log", results[0].Results);
            Assert.NotEmpty(JsonConvert.DeserializeObject<List<UploadClass20.Models.MachineDriveInfo>>(results[1].Results));
            Assert.True(JsonConvert.DeserializeObject<UploadClass20.Models.MachineInfo>(results[2].Results).TotalPhysicalMemory > 0);
            // An unknown command name, a queue path that does not exist and profile 99, which
            // client 7 does not have, each report Error. None of them aborts the poll: all six
            // results arrive.
            Assert.Equal(new[] { "Error", "Error", "Error" }, results.Skip(3).Select(x => x.Status));
        }
    }
}
