/*
 * Gives every test a fresh TransferServer on a free loopback port, its own temp folder tree, and
 * instance settings written and read back through ServiceSettings. The constructor resets
 * CoreService's and UploadFiles' static state, which all tests share. That shared state is why the
 * assembly attribute turns off parallel test runs. Connect signs in and loads client 7 and its
 * profiles, and tests that need CoreService.localProfiles must call it first. Dispose stops the
 * service before the server and then removes the whole folder tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TransferApi;
using TransferClass.Helpers;
using TransferClass.Models;
using TransferClass.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransferClass.Tests
{
    /// <summary>
    /// Each test gets the server stand-in on a free loopback port, its own folders and settings
    /// saved as the licence import saves them.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        /// <summary>
        /// The same key protects the client key and password here and unprotects the client key in
        /// Connect. The two must match, or Connect will look up the wrong key.
        /// </summary>
        protected const string Key = "ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// The GUID keeps each test's source, work, storage and settings apart. Having everything
        /// under one root lets Dispose delete it in a single call.
        /// </summary>
        protected readonly string root = Path.Combine(Path.GetTempPath(), "uploadclient-" + Guid.NewGuid().ToString("N"));
        protected readonly string source;
        protected readonly string work;
        protected TransferServer server;
        /// <summary>
        /// No handler is attached, so progress reports are not observed in these tests.
        /// </summary>
        protected readonly Progress<LogEntry> progress = new Progress<LogEntry>();

        protected ServerTest()
        {
            source = Path.Combine(root, "source");
            work = Path.Combine(root, "work");
            Directory.CreateDirectory(source);
            // Binding port 0 makes the OS choose a free port. The listener is stopped again at
            // once so that HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var data = new ServerData();
            data.Credentials["upload-client"] = "secret";
            // The tests expect the per-profile folders to appear under work, named id_title, such
            // as 1_Logs and 2_Direct.
            data.Clients.Add(new ServerClient { Id = 7, Key = "key-7", Name = "Test client", WorkingDirectory = work, PollInterval = 1 });
            data.Clients[0].Profiles.Add(Profile(1, "Logs", "FETCH"));
            data.Clients[0].Profiles.Add(Profile(2, "Direct", "DIRECT"));
            server = new TransferServer(data, Path.Combine(root, "storage"));
            server.Start("http://127.0.0.1:" + port + "/");

            // Pointing settingsFile under root keeps each test's saved settings out of the real
            // location and away from other tests.
            ServiceSettings.settingsFile = Path.Combine(root, "settings", "instance.json");
            ServiceSettings.SaveInstanceSettings(new InstanceSettings
            {
                InstanceName = "Test instance",
                ClientKey = Encryption.Protect("key-7", Key),
                ClusterDetails = new Cluster
                {
                    Authenticationurl = "http://127.0.0.1:" + port + "/connect/token",
                    username = "upload-client",
                    password = Encryption.Protect("secret", Key),
                    ClientAPIName = "UploadClient",
                    ServiceUrl = "http://127.0.0.1:" + port,
                    serviceVirtualDirectory = "/"
                }
            });
            CoreService.instanceSettings = ServiceSettings.LoadInstanceSettings();
            // These are statics. Without the reset, profiles, protected paths, queued transfers or
            // a sign-in left by the previous test would carry into this one.
            CoreService.localClient = null;
            CoreService.localProfiles = null;
            CoreService.systemPaths.Clear();
            UploadFiles.fileTransfers.Clear();
            ServiceSettings.clusterStore.AuthenticationId = null;
        }

        private LocalProfile Profile(int id, string title, string transferType)
        {
            return new LocalProfile
            {
                Id = id, ClientId = 7, Title = title, Enabled = true, TransferType = transferType, PathName = source,
                PathDomain = "", PathUserName = "NONE", PathPassword = "", FileDynamicSubFolder = "None",
                FileExtension = "None", FileNameFilter = "*", WhiteList = "None", BlackList = "None"
            };
        }

        /// <summary>
        /// What the window's checks do: sign in, then the client by its key and its profiles.
        /// </summary>
        protected async Task Connect()
        {
            // Login reports failure by returning "Error", so any other value counts as signed in.
            Assert.NotEqual("Error", await Authenticate.Login(progress, CoreService.instanceSettings));
            CoreService.localClient = await Functions.GetClientByKeyAsync(Encryption.Unprotect(CoreService.instanceSettings.ClientKey, Key));
            CoreService.localProfiles = await Functions.GetProfilesAsync(CoreService.localClient.Id);
        }

        protected string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        protected string Stored(int profileId, string name)
        {
            // This matches the server's storage layout of storage, client id, profile id and then
            // the file name. The client is always 7 here.
            return Path.Combine(root, "storage", "7", profileId.ToString(), name);
        }

        /// <summary>
        /// WaitFor polls up to 100 times at 100 ms, about 10 seconds, and returns quietly on
        /// timeout. The assertions that follow it report the failure.
        /// </summary>
        protected static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }

        public void Dispose()
        {
            // The service is stopped first so it makes no more calls while the server closes. A
            // failed folder delete is ignored so that Dispose never throws.
            CoreService.StopService();
            server.Stop();
            try
            {
                Directory.Delete(root, true);
            }
            catch
            {
            }
        }
    }
}
