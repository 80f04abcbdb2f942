// Stand-in for the application server: hosts AppServerService until its input ends.
// Usage: mono AppServer.exe [port] [service]
using System;
using System.ServiceModel;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            string service = args.Length > 1 ? args[1] : "KNmRDNCCWCF";
            ServiceHost host = AppServerService.Open(port, service);
            Console.WriteLine("Serving " + host.Description.Endpoints[0].Address);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }
    }
}
