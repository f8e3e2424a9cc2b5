/*
 * Runs the upload client's main window. When the window is built, and again when asked, it checks
 * setup in stages, and its buttons start or stop the background service, poll the server, send
 * uploads, ping the endpoint and import a license. The checks in testSystem run in a fixed order:
 * load instance settings, authenticate, load the client record, then create its working directory.
 * Each stage runs only when the one before it succeeded, and each success turns one status image
 * from error to tick. State is shared through static members of CoreService, ServiceSettings and
 * UploadFiles, so later handlers such as polling rely on the client record that testSystem stored,
 * while progress messages from the service layer are copied into the window's log control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using TransferClass;
using TransferClass.Helpers;
using TransferClass.Maintenance;
using TransferClass.Models;
using TransferClass.Service;
using UploadClient.Model;
using Encryption = TransferClass.Helpers.Encryption;
using Exception = System.Exception;
using LogEntry = UploadClient.Controls.LogEntry;
namespace UploadClient
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True while the service started through btStart_Click is running. It decides whether the
        /// next click on that button starts or stops the service.
        /// </summary>
        public bool timerStatus = false;
        /// <summary>
        /// True while the window is in its taller layout. Only btAdv_Click reads or flips it.
        /// </summary>
        private bool advanced;
        public MainWindow()
        {
            InitializeComponent();
            // testSystem writes to named controls, so it must run after InitializeComponent has
            // created them. App also builds this window to show a command-line result, so that
            // path runs the same checks before its message is set.
            testSystem();

        }

        /// <summary>
        /// Repeats every check from scratch each time it is called, as BtConnect_Click and
        /// btLicense_Click do. A failed stage sets lbMessage to name where it stopped and leaves
        /// the later images on the error icon.
        /// </summary>
        private void testSystem()
        {
            // All four images are reset to errors first, so a rerun never keeps ticks from an
            // earlier pass.
            imAuthorised.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/error.png", UriKind.Relative));
            imLocal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/error.png", UriKind.Relative));
            imSettings.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/error.png", UriKind.Relative));
            imService.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/error.png", UriKind.Relative));

            try
            {
                // loadInstanceSettings stores the result in CoreService.instanceSettings. It
                // returns true only when ClusterDetails is present, and CheckSettings reads
                // ClusterDetails next.
                if (loadInstanceSettings())
                {
                    // Shows the instance name for now. If the client record loads further down,
                    // this label is overwritten with the client's name.
                    lbClientName.Content = TransferClass.Service.CoreService.instanceSettings.InstanceName;
                    imSettings.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/tick.png", UriKind.Relative));

                    // Task.Run puts the async check on the thread pool, and GetResult blocks until
                    // it finishes, so the constructor returns with the outcome already applied. An
                    // exception thrown inside surfaces here and falls to the outer catch.
                    if (Task.Run(() => CheckSettings()).GetAwaiter().GetResult())
                    {
                        imAuthorised.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/tick.png", UriKind.Relative));

                        // Runs only after authentication succeeded. On success,
                        // CoreService.localClient holds the client record that the working
                        // directory, the queue lookup and btPoll_Click all use.
                        if (Task.Run(() => loadClientSettings()).GetAwaiter().GetResult())
                        {
                            lbWorking.Content = TransferClass.Service.CoreService.localClient.WorkingDirectory;
                            lbClientName.Content = TransferClass.Service.CoreService.localClient.Name;
                            imService.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/tick.png", UriKind.Relative));

                            // Only the exact string "Success" counts as a usable directory. Any
                            // other returned text leaves imLocal on the error icon.
                            var workResult = ServiceSettings.CreateWorkingDirectory(TransferClass.Service.CoreService.localClient.WorkingDirectory);

                            if (workResult == "Success")
                            {
                                imLocal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/tick.png", UriKind.Relative));
                                lbMessage.Text = "Service correctly setup.";
                                //get files marked as waiting
                                var files = Task.Run(() => Upload.GetTransferLocalByStatusAsync(TransferClass.Service.CoreService.localClient.Id, -1, "Waiting")).GetAwaiter().GetResult();
                                // The lookup asks the server for this client's transfers with
                                // status "Waiting". A non-empty result replaces
                                // UploadFiles.fileTransfers as the queue; an empty one leaves that
                                // list unchanged.
                                if (files.Any())
                                {
                                    UploadFiles.fileTransfers = files;
                                    logOut.AddLog(new LogEntry
                                    {
                                        DateTime = DateTime.Now,
                                        Index = 1,
                                        Message = "Server queue count " + UploadFiles.fileTransfers.Count,
                                        level = 1
                                    });
                                    // Transfers already in a finished state (Saved, Failed,
                                    // Completed, Cancelled or Delete) keep their status. Every
                                    // other one is set to "Waiting" in memory and logged with its
                                    // profile and file name.
                                    foreach (var file in UploadFiles.fileTransfers.Where(x => x.Status != "Saved" && x.Status != "Failed" && x.Status != "Completed" && x.Status != "Cancelled" && x.Status != "Delete"))
                                    {
                                        file.Status = "Waiting";
                                        logOut.AddLog(new LogEntry
                                        {
                                            DateTime = DateTime.Now,
                                            Index = 1,
                                            Message = "Profile: " + file.ProfileId + " Name: " + file.FileName,
                                            level = 1
                                        });
                                    }
                                }
                                else
                                {
                                    // Only the log records this case; no queue is assigned.
                                    logOut.AddLog(new LogEntry
                                    {
                                        DateTime = DateTime.Now,
                                        Index = 1,
                                        Message = "No files queued at the server.",
                                        level = 1
                                    });
                                }

                                // Nine Windows, program files, system and application data folders
                                // are appended to CoreService.systemPaths. Any exception here is
                                // swallowed, so the setup is still reported as correct.
                                try
                                {
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));
                                    CoreService.systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.System));
                                }
                                catch
                                {
                                    //ignore
                                }
                                
                            }
                            else
                            {
                                // Reached when CreateWorkingDirectory returns anything other than
                                // "Success". By this point the client name and working directory
                                // labels are already filled in.
                                lbMessage.Text = "Unable to access working directory. ";
                            }
                        }
                        else
                        {
                            // Reached when the client lookup returned null rather than throwing.
                            lbMessage.Text = "Problem loading client settings.";
                        }
                    }
                    else
                    {
                        // Reached when the authentication URL was missing or invalid, or when
                        // Login returned "Error".
                        lbMessage.Text = "Problem authorising.";
                    }
                }
                else
                {
                    // Reached when the loaded settings have no ClusterDetails.
                    lbMessage.Text = "No settings configured.";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the stages ends here, including those rethrown by the helpers
                // below. Images already ticked stay ticked, so the first error image marks the
                // stage that threw. The message goes straight into LogEntries rather than through
                // AddLog.
                lbServiceStatus.Content = "Failed testing the current configuration.";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }

        /// <summary>
        /// Copies the service URL and virtual directory from CoreService's settings into
        /// ServiceSettings' settings. It then looks up the client by its stored key and returns
        /// true only when a client comes back.
        /// </summary>
        private static async Task<bool> loadClientSettings()
        {
            try
            {
                //initialise lite settings
                ServiceSettings.instanceSettings.ClusterDetails.ServiceUrl = TransferClass.Service.CoreService.instanceSettings.ClusterDetails.ServiceUrl;
                ServiceSettings.instanceSettings.ClusterDetails.serviceVirtualDirectory = TransferClass.Service.CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory;
                // The client key is read from ServiceSettings.instanceSettings, not from
                // CoreService's copy. It is unprotected with the same key string that
                // btLicense_Click passes to Protect when saving it.
                TransferClass.Service.CoreService.localClient = await Functions.GetClientByKeyAsync(Encryption.Unprotect(ServiceSettings.instanceSettings.ClientKey, "ENCRYPTION_KEY_PLACEHOLDER"));

                if (TransferClass.Service.CoreService.localClient != null)
                {
                    return true;
                }
            }
            catch
            {
                // Rethrows unchanged, so testSystem's handler reports the failure and its message.
                throw;
            }

            return false;
        }
        /// <summary>
        /// Loads the saved instance settings into CoreService.instanceSettings. It returns true
        /// only when ClusterDetails is set.
        /// </summary>
        private static bool loadInstanceSettings()
        {
            try
            {
                TransferClass.Service.CoreService.instanceSettings = ServiceSettings.LoadInstanceSettings();
                // A null ClusterDetails returns false, which testSystem reports as no settings
                // configured.
                if (TransferClass.Service.CoreService.instanceSettings.ClusterDetails != null)
                {
                    //all loaded ok
                    return true;
                }
            }
            catch
            {
                // Rethrows unchanged, so each caller decides how to report a failed load.
                throw;
            }

            return false;
        }

        /// <summary>
        /// Logs in with the instance settings and stores the returned authentication id. It returns
        /// true only when a login was attempted and did not return "Error".
        /// </summary>
        private async Task<bool> CheckSettings()
        {
            try
            {
                // The authentication URL must be non-empty and parse as an absolute URI. Otherwise
                // Login is never called and the method returns false.
                if (!string.IsNullOrEmpty(TransferClass.Service.CoreService.instanceSettings.ClusterDetails.Authenticationurl) && Uri.TryCreate(TransferClass.Service.CoreService.instanceSettings.ClusterDetails.Authenticationurl, UriKind.Absolute, out _))
                {
                    //test authentication
                    var authentication = await TransferClass.Service.Authenticate.Login(new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = msg.Index,
                        Message = msg.Message,
                        level = msg.level
                    })), TransferClass.Service.CoreService.instanceSettings);

                    // Login signals failure with the string "Error". Any other value is kept as
                    // the authentication id in ServiceSettings.clusterStore.
                    if (authentication != "Error")
                    {
                        ServiceSettings.clusterStore.AuthenticationId = authentication;
                        return true;
                    }
                }
            }
            catch
            {
                throw;
            }

            return false;
        }
        
        /// <summary>
        /// Reruns the full staged check, for example after the settings dialog has changed stored
        /// values.
        /// </summary>
        private async void BtConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                testSystem();
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error trying to connect";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        private void btSetting_Click(object sender, RoutedEventArgs e)
        {
            //test if we have settings first
            try
            {
                // The returned flag is ignored; the call only refreshes
                // CoreService.instanceSettings from storage. A failure here is logged, and the
                // dialog below still opens.
                loadInstanceSettings();
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Unable to show settings";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }

            try
            {
                // A fixed-size, borderless window hosting the Settings control, centred on the
                // screen.
                var setupwindows = new Window
                {
                    Content = new UploadClient.Controls.Settings(),
                    Height = 390,
                    Width = 560,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                // ShowDialog blocks this handler until the settings window closes.
                setupwindows.ShowDialog();
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Unable to show settings";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        private void btLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only files with the .dml extension are offered, starting from the desktop.
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Filter = "dml files (*.dml)|*.dml"
                };
                if (dialog.ShowDialog() == true)
                {
                    // The file is parsed as JSON into a License. A malformed file throws and is
                    // reported as an import error.
                    var license = JsonConvert.DeserializeObject<License>(File.ReadAllText(dialog.FileName));

                    // When loadInstanceSettings found no ClusterDetails, an empty Cluster is
                    // created here so the license fields have somewhere to go.
                    if (TransferClass.Service.CoreService.instanceSettings.ClusterDetails == null)
                    {
                        TransferClass.Service.CoreService.instanceSettings.ClusterDetails = new Cluster();
                    }

                    TransferClass.Service.CoreService.instanceSettings.ClusterDetails.Authenticationurl = license.AuthorisationUrl;
                    TransferClass.Service.CoreService.instanceSettings.ClusterDetails.username = license.AuthorisationName;
                    // The secret is stored protected. It is written into the password field, not
                    // kept as plain text.
                    TransferClass.Service.CoreService.instanceSettings.ClusterDetails.password = Encryption.Protect(license.AuthorisationSecret, "ENCRYPTION_KEY_PLACEHOLDER");
                    //set to type of connection
                    TransferClass.Service.CoreService.instanceSettings.ClusterDetails.ClientAPIName = "SOLDANEXAuthenticate";
                    if (Uri.TryCreate(license.ServiceUrl, UriKind.Absolute,
                        out var serviceUri))
                    {
                        TransferClass.Service.CoreService.instanceSettings.ClusterDetails.ServiceUrl = serviceUri.Scheme + "://" + serviceUri.Authority;
                        TransferClass.Service.CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory = serviceUri.LocalPath;
                    }
                    else
                    {
                        // A URL that does not parse as absolute is kept whole, with an empty
                        // virtual directory.
                        TransferClass.Service.CoreService.instanceSettings.ClusterDetails.ServiceUrl = license.ServiceUrl;
                        TransferClass.Service.CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory = ""; // maintain only the Url and no virtual directory
                    }
                    //save the customer key
                    TransferClass.Service.CoreService.instanceSettings.ClientKey = Encryption.Protect(license.ServiceKey, "ENCRYPTION_KEY_PLACEHOLDER");
                    // Saving before testSystem lets the rerun's loadInstanceSettings read the new
                    // values back from storage.
                    ServiceSettings.SaveInstanceSettings(TransferClass.Service.CoreService.instanceSettings);
                    lbServiceStatus.Content = "License file imported successfully";
                    //test again
                    testSystem();
                }
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error importing the license file";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        /// <summary>
        /// Toggles the background service. timerStatus flips before the awaited call; a start or
        /// stop that throws clears it, so the next click starts the service again.
        /// </summary>
        private async void btStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click starts with an empty log.
                logOut.LogEntries.Clear();

                if (!timerStatus)
                {
                    timerStatus = true;
                    // Progress<T> captures the current SynchronizationContext when it is created.
                    // Because it is built here on the UI thread, its reports update logOut on that
                    // thread even though the service runs inside Task.Run.
                    var progress = new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = msg.Index,
                        Message = msg.Message,
                        level = msg.level
                    }));

                    // The labels and button below change only after InitialiseUploadService
                    // returns. If it throws, the catch shows the error instead.
                    await Task.Run(async () => await TransferClass.Service.CoreService.InitialiseUploadService(progress, true));

                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Service Started - Timer set to"
                    });
                    lbServiceStatus.Content = "Service Started at " + DateTime.Now;
                    btStartText.Text = "Stop";
                    btStartImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/block.png", UriKind.Relative));
                }
                else
                {
                    // Cleared before the stop is awaited, so the next click tries to start the
                    // service even if stopping fails.
                    timerStatus = false;
                    await Task.Run(() => TransferClass.Service.CoreService.StopService());
                    lbServiceStatus.Content = "Service Stopped";
                    btStartText.Text = "Start";
                    btStartImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Image/next.png", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
                timerStatus = false;
                lbServiceStatus.Content = "Error actioning the service";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        /// <summary>
        /// Logs in again, reloads this client's settings and profiles, then polls the server once.
        /// </summary>
        private async void btPoll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                logOut.LogEntries.Clear();

                var progress = new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = msg.Index,
                    Message = msg.Message,
                    level = msg.level
                }));

                //get client details
                var authentication = await TransferClass.Service.Authenticate.Login(progress, TransferClass.Service.CoreService.instanceSettings);

                // A returned "Error" skips polling and logs the client's URL.
                if (authentication != "Error")
                {
                    // Depends on CoreService.localClient, which testSystem sets. When it is null,
                    // this throws and is reported as "Error polling."
                    var localId = TransferClass.Service.CoreService.localClient.Id;

                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Settings loaded for " + TransferClass.Service.CoreService.localClient.Name
                    });
                    // Each step is awaited before the next. The client's settings load first, then
                    // its profiles are stored in CoreService.localProfiles, and only then is
                    // PollServer called.
                    await Task.Run(async () => await TransferClass.Service.CoreService.loadSettings(localId));

                    TransferClass.Service.CoreService.localProfiles = await Functions.GetProfilesAsync(localId);

                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Poll Server"
                    });
                    await Task.Run(async () => await TransferClass.Service.CoreService.PollServer(progress, localId));
                    lbServiceStatus.Content = "Polling Service Completed";
                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Completed"
                    });
                }
                else
                {
                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Unable to authenticate " + TransferClass.Service.CoreService.localClient.Url
                    });
                }
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error polling.";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        /// <summary>
        /// Runs one upload pass and lists the status of each transfer it returns. Unlike the other
        /// handlers, it adds to the existing log instead of clearing it.
        /// </summary>
        private async void btUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Upload Send"
                });
                var progress = new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = msg.Index,
                    Message = msg.Message,
                    level = msg.level
                }));

                var uploads = new List<TransferLocal>();
                // The result is assigned to the captured variable inside the lambda, and read only
                // after the await has finished.
                await Task.Run(async () => uploads = await UploadFiles.UploadSendAsync(progress, 5, 10));

                // Writes one log line per returned transfer, in the form status, colon, file name.
                uploads.ForEach(upload =>
                {
                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = upload.Status + ": " + upload.FileName
                    });
                });
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Upload Send Completed"
                });
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error Uploading.";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }
        /// <summary>
        /// Reloads the instance settings, then calls Authenticate.Bounce and shows its returned
        /// text in the log.
        /// </summary>
        private async void btBounce_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                logOut.LogEntries.Clear();

                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Initialising Settings"
                });

                // The flag is ignored; this only refreshes CoreService.instanceSettings before
                // Bounce runs.
                loadInstanceSettings();
                var progress = new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = msg.Index,
                    Message = msg.Message,
                    level = msg.level
                }));

                var bounceBack = "No Bounce";
                // "No Bounce" is replaced by Bounce's return value once the call completes.
                await Task.Run(async () => bounceBack = await TransferClass.Service.Authenticate.Bounce(progress));

                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Results: " + bounceBack
                });
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error trying to ping api endpoint";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
                // Only the first inner exception's message is added; deeper ones are not walked.
                if (ex.InnerException != null)
                {
                    logOut.LogEntries.Add(new LogEntry
                    {
                        DateTime = DateTime.Now,
                        Index = 1,
                        Message = "Inner Exception " + ex.InnerException.Message
                    });
                }
            }
        }

        /// <summary>
        /// Switches between a 650-pixel tall advanced layout and a 300-pixel simple one. The button
        /// text names the layout that the next click will switch to.
        /// </summary>
        private void btAdv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!advanced)
                {
                    Height = 650;
                    textAdv.Text = "Simple";
                    advanced = true;
                }
                else
                {
                    Height = 300;
                    textAdv.Text = "Advanced";
                    advanced = false;
                }
            }
            catch (Exception ex)
            {
                lbServiceStatus.Content = "Error showing advanced properties.";
                logOut.LogEntries.Add(new LogEntry
                {
                    DateTime = DateTime.Now,
                    Index = 1,
                    Message = "Error Message " + ex.Message
                });
            }
        }

        /// <summary>
        /// Double-clicking sends a fixed file path and target name through
        /// CoreService.DirectUpload, the same call App uses for command-line uploads. The returned
        /// text is not shown; only progress messages reach the log.
        /// </summary>
        private async void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var progress = new Progress<TransferClass.Models.LogEntry>(msg => logOut.AddLog(new LogEntry
            {
                DateTime = DateTime.Now,
                Index = msg.Index,
                Message = msg.Message,
                level = msg.level
            }));
            await CoreService.DirectUpload(progress, @"C:\ProgramData\DefaultPrintLocation\test.pdf", "test_(dt)3(_dt)(dg)3(_dg)(loc)21(_loc)(mt)0(_mt).pdf");
        }
    }
}
