using Serilog;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TransferAPI.Helpers;
using TransferClass.Models;
using TransferClass.Service;

namespace TransferClass
{
    public static class Helper
    {
        /// <summary>
        /// Silent until the window sets it from App.config on an interactive start.
        /// </summary>
        public static ILogger Logger = Serilog.Log.Logger;

        public enum ErrorType { Info, ServerInfo }

        /// <summary>
        /// Replaces each {format} token with today's date in that format, e.g. "D:\\Logs\\{yyyy}"
        /// gives "D:\\Logs\\2026".
        /// </summary>
        public static string Transform(string path)
        {
            return Regex.Replace(path, @"\{([^{}]+)\}", match => DateTime.Now.ToString(match.Groups[1].Value));
        }

        /// <summary>
        /// Writes the message to the log and sends it to the server; it never throws.
        /// </summary>
        public static async Task Log(string message, ErrorType errorType, ErrorCodes errorCode, int clientId, int profileId)
        {
            try
            {
                Logger.Information(message);
                await ApiClient.PostAsync<TransferHealthMessage>("api/log", new TransferHealthMessage
                {
                    ClientId = clientId,
                    Code = (int)errorCode,
                    ProfileId = profileId,
                    Message = message,
                    MessageDate = DateTime.UtcNow,
                    Results = "None",
                    Status = errorType.ToString()
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to send the log message");
            }
        }
    }
}
