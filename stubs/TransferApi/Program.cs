// Stand-in for the transfer server: starts TransferServer on a prefix with data.json and a storage folder.
using System;
using System.IO;
using System.Threading;

namespace TransferApi
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [prefix] [data.json] [storage folder].
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            string storage = args.Length > 2 ? args[2] : "storage";

            var server = new TransferServer(ServerData.Load(dataFile), storage);
            server.Start(prefix);
            Console.WriteLine("Transfer server stand-in listening on " + prefix);
            new ManualResetEvent(false).WaitOne();
        }
    }
}
