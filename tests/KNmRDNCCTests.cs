/*
 * Runs KNmRDNCC against AppServerService hosted in this same process. xUnit builds a new instance
 * for every test, so the constructor gives each test its own free port, its own host and a client
 * already pointed at it, and Dispose closes whatever host is still open. Served captures the lines
 * the in-process server prints, so a test can check what actually reached the server and with
 * which values. Provider data in the service is static and outlives host restarts. Tests therefore
 * close and reopen the host on the same port to lose the session while keeping stored deltas.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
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
        /// <summary>
        /// Kept for the whole test so a replacement host can be opened on the same address the
        /// client already uses.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Not readonly because tests close this host and assign a new one.
        /// </summary>
        private ServiceHost host;
        private readonly KNmRDNCC client = new KNmRDNCC();

        public KNmRDNCCTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped before the host
            // opens so the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerService.Open(port, Service);
            client.Set_Appserver("localhost:" + port, Service);
        }

        public void Dispose()
        {
            // Tests that close the host themselves leave it closed, so only a host that is still
            // open is closed here.
            if (host.State == CommunicationState.Opened)
                host.Close();
        }

        /// <summary>
        /// What the stand-in prints while the call runs.
        /// </summary>
        private static string Served(Action call)
        {
            // The server logs to Console.Out in this process, so swapping the writer captures its
            // lines. The finally block restores the console even when call throws, for instance
            // from a failed Assert inside it.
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

        /// <summary>
        /// Returns only the server's code. The password is fixed because the service checks only
        /// that the user is a non-empty string.
        /// </summary>
        private int Login(string user)
        {
            object data;
            string error;
            return client.ProgramLogin(new object[] { user, "secret" }, out data, out error);
        }

        [Fact]
        public void Connect_UsesTheServerAndServiceNamed()
        {
            // Reopening under another name and pointing the client there shows the service name is
            // part of the address used. A login to the old name would have no endpoint.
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
            // The service refuses an empty user with code 1 and this error text, and the client
            // passes both through.
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secret" }, out data, out error));
            Assert.Equal("No user given", error);
        }

        [Fact]
        public void ProgramLogin_WithServerGone_ReturnsZeroAndErrorText()
        {
            Login("ana");
            host.Close();
            object data;
            string error;
            // With the host closed the login does not throw; it gives 0 and leaves a non-empty
            // error text.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AS_ApplyUpdates_ThenGetRecords_RoundTripsTheDelta()
        {
            int errorCount, recsOut;
            object owner = "o", parameters = "p";
            // The service answers null, which reaches the caller as DBNull.Value. OwnerData comes
            // back unchanged as "o".
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Updates", new byte[] { 1, 2 }, 0, out errorCount, ref owner));
            Assert.Equal(0, errorCount);
            Assert.Equal("o", owner);
            // The service stored the delta under "Updates" and AS_GetRecords returns it with
            // RecsOut fixed at 1. The ref parameters, passed in as "p", comes back as an empty
            // string.
            Assert.Equal(new byte[] { 1, 2 }, client.AS_GetRecords("Updates", -1, out recsOut, 0, "", ref parameters, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ComInputs_AreNormalisedBeforeTheCall()
        {
            int errorCount, recsOut;
            object owner = "", dbNull = DBNull.Value, scalar = 5, data;
            client.AS_ApplyUpdates("Inputs", new byte[] { 1 }, 0, out errorCount, ref owner);
            // Shows what the server received. A null CommandText arrives as "" and DBNull
            // parameters as [""], and the scalar 5 below arrives wrapped as [5].
            Assert.Contains("AS_GetRecords \"Inputs\" \"\" [\"\"]",
                Served(() => client.AS_GetRecords("Inputs", -1, out recsOut, 0, null, ref dbNull, ref owner)));
            Assert.Contains("AS_GetRecords \"Inputs\" \"\" [5]",
                Served(() => client.AS_GetRecords("Inputs", -1, out recsOut, 0, "", ref scalar, ref owner)));
            Assert.Contains("AS_DataRequest \"Inputs\" [\"\"]", Served(() => client.AS_DataRequest("Inputs", DBNull.Value)));
            // The service echoes its input, so the [""] returned proves DBNull was turned into a
            // one-item array on the way out.
            Assert.Equal(0, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void AS_Execute_ReachesServer_AndDescribesTheProvider()
        {
            object parameters = "p", owner = "o";
            // The service prints each value it received, so this line checks that provider,
            // command text and both ref values reached it.
            Assert.Contains("AS_Execute \"Orders\" \"SELECT 1\" \"p\" \"o\"",
                Served(() => client.AS_Execute("Orders", "SELECT 1", ref parameters, ref owner)));
            Assert.Equal("p", parameters);
            Assert.Equal("o", owner);
            // Provider names come back as one comma-separated string joining the data and command
            // providers.
            Assert.Contains("Orders", ((string)client.AS_GetProviderNames()).Split(','));
            // Returns the command text that AS_Execute stored for "Orders".
            Assert.Equal("SELECT 1", client.AS_GetParams("Orders", ref owner));
        }

        [Fact]
        public void RowAndDataRequests_ReturnTheServerAnswer()
        {
            object owner = "";
            Assert.Contains("AS_RowRequest \"Rows\" \"row\"", Served(() => Assert.Equal("row", client.AS_RowRequest("Rows", "row", 0, ref owner))));
            // The service answers with the number of items, here 2.
            Assert.Equal(2, client.AS_DataRequest("Rows", new object[] { "a", "b" }));
        }

        [Fact]
        public void GenericCalls_ReturnCodeAndData()
        {
            object data;
            string error;
            Assert.Equal(0, client.Generic(new object[] { "x" }, out data));
            Assert.Equal(new object[] { "x" }, data);
            Assert.Equal(0, client.GenericMethod(new object[] { "y" }, out data, out error));
            Assert.Equal(new object[] { "y" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            // Client and server share this machine's clock, so one minute either side is enough.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheCode()
        {
            Assert.Contains("ActualizarSalidas \"P01\"", Served(() => client.ActualizarSalidas("P01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersEachProgram()
        {
            object data;
            client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "1", out data);
            // The service maps each program code to "programs/<code>.exe", in order.
            Assert.Equal(new object[] { "programs/NM001.exe", "programs/NM002.exe" }, data);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerCode()
        {
            // The service answers with the item count, 3.
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_AnswersWithSessionUserAndCompany()
        {
            object data;
            string error;
            // User and company are kept per session, so the login and AsignaEmpresa must come
            // first on the same session for EjecutarSQL to echo them.
            Login("ana");
            client.AsignaEmpresa(new object[] { "01" });
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "ana", "01", "SELECT 1" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void LostConnection_RetryingMemberReplaysLogin_OtherRaisesSessionExpired()
        {
            int errorCount, recsOut;
            object data, owner = "", parameters = "";
            Login("ana");
            // The stored delta survives the restart below because provider data is static.
            client.AS_ApplyUpdates("Lost", new byte[] { 1 }, 0, out errorCount, ref owner);
            host.Close();
            host = AppServerService.Open(port, Service);
            // After the restart the old session is gone. AS_GetRecords is retried, the new host
            // prints the replayed login for "ana", and the call then returns the stored delta.
            Assert.Contains("ProgramLogin \"ana\"",
                Served(() => Assert.Equal(new byte[] { 1 }, client.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref owner))));
            host.Close();
            // Generic is not retried after a lost connection and fails with the session-expired
            // message instead.
            COMException ex = Assert.Throws<COMException>(() => client.Generic(new object[] { "x" }, out data));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void TimedOutWrite_IsNotSentAgain()
        {
            int errorCount;
            object data, owner = "";
            string error;
            Action[] writes =
            {
                () => client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error),
                () => client.AS_ApplyUpdates("Lost", new byte[] { 1 }, 0, out errorCount, ref owner)
            };
            foreach (Action write in writes)
            {
                Login("ana");
                host.Close();
                host = AppServerService.Open(port, Service);
                // Under Mono the lost session times out; the server may already have run a timed-out write.
                Assert.Equal("", Served(() => Assert.Contains("El tiempo de inactividad ha sido superado",
                    Assert.Throws<COMException>(write).Message)));
                // Called again before the next write logs in, so that write starts from a newly
                // set server, as the constructor does.
                client.Set_Appserver("localhost:" + port, Service);
            }
        }

        [Fact]
        public void ServerFault_ArrivesAsComExceptionWithItsMessage()
        {
            int recsOut;
            object parameters = "", owner = "";
            // Nothing was stored under "Missing", so the service raises a fault, and the client
            // turns it into a COMException carrying the fault's text.
            COMException ex = Assert.Throws<COMException>(() => client.AS_GetRecords("Missing", -1, out recsOut, 0, "", ref parameters, ref owner));
            Assert.Contains("Unknown provider: Missing", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            object data;
            // Dispose of the test class closes only the host, so the client is disposed here
            // explicitly. Any later call then raises COMException.
            client.Dispose();
            Assert.Throws<COMException>(() => client.Generic(new object[] { "x" }, out data));
        }
    }
}
