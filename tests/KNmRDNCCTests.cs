using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmRDNCCBD;
using Xunit;

namespace KNmRDNCCBD.Tests
{
    /// <summary>
    /// Each test creates KNmRDNCC as the COM client does, against the stand-in's service hosted
    /// here on a free localhost port.
    /// </summary>
    public class KNmRDNCCTests : IDisposable
    {
        private const string Service = "KNmRDNCCWCF";
        private readonly int port;
        private ServiceHost host;
        private readonly KNmRDNCC client = new KNmRDNCC();

        public KNmRDNCCTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerService.Open(port, Service);
            client.Set_Appserver("localhost:" + port, Service);
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// What the stand-in prints while the call runs.
        /// </summary>
        private static string Served(Action call)
        {
            TextWriter console = Console.Out;
            StringWriter served = new StringWriter();
            Console.SetOut(served);
            try
            {
                call();
            }
            finally
            {
                Console.SetOut(console);
            }
            return served.ToString();
        }

        private int Login(string user)
        {
            object data;
            string error;
            return client.ProgramLogin(new object[] { user, "secret" }, out data, out error);
        }

        [Fact]
        public void Connect_UsesTheServerAndServiceNamed()
        {
            host.Close();
            host = AppServerService.Open(port, "Other");
            client.Set_Appserver("localhost:" + port, "Other");
            Assert.Equal(0, Login("ana"));
        }

        [Fact]
        public void ProgramLogin_ReturnsServerCodeDataAndError()
        {
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secret" }, out data, out error));
            Assert.Equal("No user given", error);
        }

        [Fact]
        public void ProgramLogin_WithServerGone_ReturnsZeroAndErrorText()
        {
            host.Close();
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.NotEmpty(error);
            host = AppServerService.Open(port, Service);
        }
    }
}
