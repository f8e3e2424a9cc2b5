/*
 * Tests how instance settings are saved and loaded, and how signing in to the transfer service
 * works. Each test uses the Key, server, progress and work members inherited from ServerTest. The
 * first test reads settings from disk, then deletes the file. The others log in through
 * Authenticate and query the service through Functions and Upload.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TransferClass.Helpers;
using TransferClass.Models;
using TransferClass.Service;
using Xunit;

namespace TransferClass.Tests
{
    public class SettingsTests : ServerTest
    {
        [Fact]
        public void SavedSettingsLoadBackWithTheKeyProtected()
        {
            // LoadInstanceSettings returns the settings and also caches them in the static
            // instanceSettings field, as the Assert.Same check confirms.
            var loaded = ServiceSettings.LoadInstanceSettings();

            Assert.Same(ServiceSettings.instanceSettings, loaded);
            Assert.Equal("Test instance", loaded.InstanceName);
            Assert.Equal("upload-client", loaded.ClusterDetails.username);
            // ClientKey is kept protected, so its stored value differs from the plain key and only
            // Unprotect with the same Key gives it back.
            Assert.NotEqual("key-7", loaded.ClientKey);
            Assert.Equal("key-7", Encryption.Unprotect(loaded.ClientKey, Key));
            Assert.Equal("secret", Encryption.Unprotect(loaded.ClusterDetails.password, Key));

            // Once the settings file is deleted, loading still returns an object but with null
            // ClusterDetails.
            File.Delete(ServiceSettings.settingsFile);
            Assert.Null(ServiceSettings.LoadInstanceSettings().ClusterDetails);
        }

        [Fact]
        public async Task ConnectSignsInLoadsTheClientAndTheWaitingTransfers()
        {
            // Of these three rows, only Id 1 belongs to client 7 and is Waiting, so the status
            // query should return just a.txt.
            server.Data.Transfers.Add(new TransferLocal { Id = 1, ClientId = 7, ProfileId = 1, FileName = "a.txt", Status = "Waiting" });
            server.Data.Transfers.Add(new TransferLocal { Id = 2, ClientId = 7, ProfileId = 1, FileName = "b.txt", Status = "Completed" });
            server.Data.Transfers.Add(new TransferLocal { Id = 3, ClientId = 8, ProfileId = 1, FileName = "c.txt", Status = "Waiting" });

            // Login returns "Error" on failure; on success it returns a token that is also stored
            // in clusterStore.AuthenticationId.
            var token = await Authenticate.Login(progress, CoreService.instanceSettings);
            Assert.NotEqual("Error", token);
            Assert.Equal(token, ServiceSettings.clusterStore.AuthenticationId);
            var client = await Functions.GetClientByKeyAsync(Encryption.Unprotect(ServiceSettings.instanceSettings.ClientKey, Key));
            Assert.Equal("Test client", client.Name);
            Assert.Equal("Success", ServiceSettings.CreateWorkingDirectory(client.WorkingDirectory));
            Assert.True(Directory.Exists(work));
            var waiting = await Upload.GetTransferLocalByStatusAsync(client.Id, -1, "Waiting");
            Assert.Equal(new[] { "a.txt" }, waiting.Select(x => x.FileName));
            Assert.Equal(new[] { 1, 2 }, (await Functions.GetProfilesAsync(client.Id)).Select(x => x.Id));
            // An unknown key gives null rather than an exception.
            Assert.Null(await Functions.GetClientByKeyAsync("unknown"));
        }

        [Fact]
        public async Task LoginRefusesAWrongSecretAndCallsNeedTheToken()
        {
            // No login has happened yet, so this call is expected to throw.
            await Assert.ThrowsAnyAsync<System.Exception>(() => Functions.GetProfilesAsync(7));

            // The password stays protected but holds a wrong secret, so login fails and no token
            // is stored.
            CoreService.instanceSettings.ClusterDetails.password = Encryption.Protect("wrong", Key);
            Assert.Equal("Error", await Authenticate.Login(progress, CoreService.instanceSettings));
            Assert.Null(ServiceSettings.clusterStore.AuthenticationId);
        }

        [Fact]
        public async Task BounceAnswersFromTheService()
        {
            Assert.StartsWith("Bounce from transfer server", await Authenticate.Bounce(progress));
        }
    }
}
