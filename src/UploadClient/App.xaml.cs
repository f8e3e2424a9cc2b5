using System;
using System.Linq;
using Serilog;
using TransferClass;
using TransferClass.Service;

namespace UploadClient
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public string FileName { get; set; }
        public string FileData { get; set; }
        public string Debug { get; set; }

        /// <summary>
        /// With arguments, the app uploads one file and exits without showing a window. Without
        /// arguments, it sets up logging and opens the main window.
        /// </summary>
        protected override async void OnStartup(System.Windows.StartupEventArgs e)
        {
            if (e.Args.Any())
            {
                try
                {
                    FileName = e.Args[0];
                    // At least two arguments are needed. With only one, this throws into the catch
                    // while Debug is still null, so the process exits with code 1.
                    FileData = e.Args[1];
                    Debug = e.Args.Length > 2 ? e.Args[2] : null; // debug is if the app should show - this way we can pass it as null and not worry about the typical way that array of args work
                    var returnString = await CoreService.DirectUpload(new Progress<TransferClass.Models.LogEntry>(msg => Console.WriteLine(msg.Message)), FileName, FileData);
                    // Only a third argument of "DEBUG", in any letter case, shows the result in a
                    // window. Anything else ends the process: exit code 0 when the transfer
                    // completed, 1 when it did not.
                    if (String.Equals(Debug, "DEBUG", StringComparison.OrdinalIgnoreCase))
                    {
                        var secondWindow = new MainWindow();
                        secondWindow.lbMessage.Text = "Success: " + FileName + " - " + returnString;
                        secondWindow.Show();
                    }
                    else Environment.Exit(returnString == "Completed" ? 0 : 1);
                }
                catch (Exception ex)
                {
                    if (String.Equals(Debug, "DEBUG", StringComparison.OrdinalIgnoreCase))
                    {
                        var secondWindow = new MainWindow();
                        secondWindow.lbMessage.Text = "Error: " + ex.Message;
                        secondWindow.Show();
                    }
                    else
                    {
                        Console.WriteLine("Error: " + ex.Message);
                        Environment.Exit(1);
                    }
                }
            }
            else
            {
                // The Serilog logger is configured only for interactive starts; the argument path
                // reports progress to the console.
                Helper.Logger = new LoggerConfiguration().ReadFrom.AppSettings().CreateLogger();
                Helper.Logger.Information("Log file initialised");

                var mainWindow = new MainWindow();
                mainWindow.Show();
            }


            // This runs after the awaited upload, so on the argument path it is reached only when
            // no Environment.Exit call has happened first.
            base.OnStartup(e);
        }
    }
}
