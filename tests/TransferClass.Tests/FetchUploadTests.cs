/*
 * Tests the fetch, upload and direct-upload paths against a live TransferServer on loopback. Each
 * test starts from the fresh state that ServerTest builds. Most tests call Connect first so that
 * CoreService holds client 7 and its two profiles. The tests then check outcomes on both sides:
 * the staged files on disk, UploadFiles.fileTransfers on the client, and server.Data plus the
 * storage folder on the server. The last test runs the timed service and restarts the server
 * underneath it, to show that the service keeps working across the restart and stops when told.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TransferApi;
using TransferClass.Service;
using Xunit;

namespace TransferClass.Tests
{
    public class FetchUploadTests : ServerTest
    {
        /// <summary>
        /// Each filter on profile 1 is tripped by exactly one file. Only report_1.txt, data_1.log
        /// and extra/report_2.txt should pass. The listed subfolder that does not exist is skipped,
        /// and the {yyyy} subfolder resolves to the current year. The extension list is accepted
        /// both with and without a leading dot. report1.txt fails the "*_*" glob. other_1 is off
        /// the white list, and report_secret is on the black list. report_big is 19 bytes against
        /// the 10-byte limit. report_old is 6 days old against the 5-day limit.
        /// </summary>
        [Fact]
        public async Task FetchStagesOnlyTheFilesThatPassEveryFilterOnce()
        {
            await Connect();
            var profile = CoreService.localProfiles.First(x => x.Id == 1);
            profile.FileDynamicSubFolder = "missing|{yyyy}|extra";
            profile.FileExtension = ".txt|log";
            profile.FileNameFilter = "*_*";
            profile.WhiteList = "report_*,data_*";
            profile.BlackList = "*secret*";
            profile.FileDayAgeLimit = 5;
            profile.FileSizeLimit = 10;
            var folder = Path.Combine(source, DateTime.Now.ToString("yyyy"));
            Write(Path.Combine(folder, "report_1.txt"), "report");
            Write(Path.Combine(folder, "data_1.log"), "data");
            Write(Path.Combine(folder, "report_1.csv"), "extension");
            Write(Path.Combine(folder, "report1.txt"), "glob");
            Write(Path.Combine(folder, "other_1.txt"), "white");
            Write(Path.Combine(folder, "report_secret.txt"), "black");
            Write(Path.Combine(folder, "report_big.txt"), "more than ten bytes");
            File.SetLastWriteTime(Write(Path.Combine(folder, "report_old.txt"), "age"), DateTime.Now.AddDays(-6));
            Write(Path.Combine(source, "extra", "report_2.txt"), "extra");

            var staged = await Fetch.FetchbyPath(progress, profile, work);

            // A staged name is the base name plus "_(FT", then the source's last write time as 14
            // digits, then ")" and the extension.
            var stamp = File.GetLastWriteTime(Path.Combine(folder, "report_1.txt")).ToString("yyyyMMddHHmmss");
            Assert.Contains("report_1_(FT" + stamp + ").txt", staged.Select(Path.GetFileName));
            // Cutting at "(" and trimming the "_" gives the base name back, so the staged set can
            // be compared regardless of the stamp.
            Assert.Equal(new[] { "data_1", "report_1", "report_2" }, staged.Select(x => Path.GetFileName(x).Split('(')[0].TrimEnd('_')).OrderBy(x => x));
            Assert.True(staged.All(File.Exists));
            Assert.Equal(staged.Select(Path.GetFileName).OrderBy(x => x), server.Data.Transfers.Where(x => x.Status == "Waiting").Select(x => x.FileName).OrderBy(x => x));
            Assert.Equal(3, UploadFiles.fileTransfers.Count);
            // A second fetch of the same unchanged files stages nothing and registers nothing at
            // the server, so each file is fetched once.
            Assert.Empty(await Fetch.FetchbyPath(progress, profile, work));
            Assert.Equal(3, server.Data.Transfers.Count);
        }

        /// <summary>
        /// gone.txt is deleted after it is registered. Each of its three tries then throws in
        /// File.ReadAllBytes, so it ends Failed. The result order follows the registration order,
        /// because UploadSendAsync takes the Waiting entries in list order.
        /// </summary>
        [Fact]
        public async Task UploadSendsWaitingFilesAndFailsAFileThatIsGone()
        {
            await Connect();
            var profile = CoreService.localProfiles.First(x => x.Id == 1);
            var kept = new FileInfo(Write(Path.Combine(work, "kept.txt"), "kept"));
            var gone = new FileInfo(Write(Path.Combine(work, "gone.txt"), "gone"));
            await UploadFiles.RegisterFile(progress, kept, profile, kept);
            await UploadFiles.RegisterFile(progress, gone, profile, gone);
            gone.Delete();

            var sent = await UploadFiles.UploadSendAsync(progress, 5, 3);

            Assert.Equal(new[] { "Completed", "Failed" }, sent.Select(x => x.Status));
            Assert.Equal("kept", File.ReadAllText(Stored(1, "kept.txt")));
            Assert.Equal("Completed", server.Data.Transfers.First(x => x.FileName == "kept.txt").Status);
            // Neither transfer is Waiting any more, so a Failed transfer is not picked up again.
            Assert.Empty(await UploadFiles.UploadSendAsync(progress, 5, 3));
        }

        /// <summary>
        /// Connect is not called, so CoreService has no client or profiles loaded. The test expects
        /// DirectUpload to load them itself and store the file under profile 2 with the given name,
        /// not the file's own name.
        /// </summary>
        [Fact]
        public async Task DirectUploadWithNothingLoadedStoresTheFileUnderTheGivenName()
        {
            var file = Write(Path.Combine(root, "print", "test.pdf"), "pdf");

            Assert.Equal("Completed", await CoreService.DirectUpload(progress, file, "given.pdf"));

            Assert.Equal("pdf", File.ReadAllText(Stored(2, "given.pdf")));
        }

        [Fact]
        public async Task DirectUploadWithoutADirectProfileGivesError()
        {
            await Connect();
            CoreService.localProfiles.RemoveAll(x => x.TransferType == "DIRECT");

            Assert.Equal("Error", await CoreService.DirectUpload(progress, Write(Path.Combine(root, "a.pdf"), "pdf"), "a.pdf"));
        }

        /// <summary>
        /// A fresh TransferServer keeps its own empty token set. After the restart the service must
        /// therefore sign in again to be authorised at all. The final count of 4 Completed
        /// transfers is first, dropped, restarted and after. second.txt is written after
        /// StopService, so after the 2.5 second wait it must not appear in storage.
        /// </summary>
        [Fact]
        public async Task ServiceFetchesAndUploadsEachTickAndWatchesTheDirectFolderUntilStopped()
        {
            await Connect();
            Write(Path.Combine(source, "first.txt"), "first");

            await CoreService.InitialiseUploadService(progress, true);
            await WaitFor(() => server.Data.Transfers.Any(x => x.Status == "Completed"));
            Write(Path.Combine(work, "2_Direct", "DirectUpload", "dropped.pdf"), "dropped");
            await WaitFor(() => File.Exists(Stored(2, "dropped.pdf")));
            server.Stop();
            server = new TransferServer(server.Data, Path.Combine(root, "storage"));
            server.Start(CoreService.instanceSettings.ClusterDetails.ServiceUrl + "/");
            Write(Path.Combine(source, "restarted.txt"), "restarted");
            Write(Path.Combine(work, "2_Direct", "DirectUpload", "after.pdf"), "after");
            await WaitFor(() => File.Exists(Stored(2, "after.pdf")) && server.Data.Transfers.Count(x => x.Status == "Completed") == 4);
            CoreService.StopService();
            Write(Path.Combine(source, "second.txt"), "second");
            await Task.Delay(2500);

            Assert.Equal(new[] { "first", "restarted" }, Directory.GetFiles(Path.Combine(root, "storage", "7", "1")).Select(File.ReadAllText).OrderBy(x => x));
            Assert.Equal("dropped", File.ReadAllText(Stored(2, "dropped.pdf")));
            Assert.Equal("after", File.ReadAllText(Stored(2, "after.pdf")));
        }
    }
}
