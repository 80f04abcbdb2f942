/*
 * Runs a console client against an application server. It creates KNmRDNCC, points it at a server
 * and service, logs in, and only after a successful login makes a series of calls, printing each
 * answer through Show. A refused login ends the run early. A COMException from any call is printed
 * and skips the calls after it. The finally block disposes the client on every path, including the
 * early return.
 */
using System;
using System.Runtime.InteropServices;
using KNmRDNCCBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client's part: creates KNmRDNCC, logs in and makes a few calls.
    /// Usage: mono Example.exe [server] [service] [user] [password]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Each missing argument takes its default. For example, a run given only a server
            // still uses service KNmRDNCCWCF and user and password demo.
            string server = args.Length > 0 ? args[0] : "localhost:8523";
            string service = args.Length > 1 ? args[1] : "KNmRDNCCWCF";
            string user = args.Length > 2 ? args[2] : "demo";
            string password = args.Length > 3 ? args[3] : "demo";

            KNmRDNCC client = new KNmRDNCC();
            try
            {
                client.Set_Appserver(server, service);
                object data;
                string error;
                int code = client.ProgramLogin(new object[] { user, password }, out data, out error);
                // Only a nonzero code stops the run. The tests show that a login with the server
                // gone still returns 0 and puts the problem in error instead.
                if (code != 0)
                {
                    Console.WriteLine("ProgramLogin refused: " + code + " " + error);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + Show(data));

                client.AsignaEmpresa(new object[] { "01" });
                int errorCount;
                object ownerData = "";
                object result = client.AS_ApplyUpdates("Clients", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Show(result) + ", ErrorCount " + errorCount);
                int recsOut;
                object parameters = DBNull.Value;
                // The tests show KNmRDNCC normalises a null command text to an empty string and
                // DBNull parameters to an array holding one empty string before sending.
                result = client.AS_GetRecords("Clients", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Show(result) + ", RecsOut " + recsOut);
                Console.WriteLine("AS_GetProviderNames: " + Show(client.AS_GetProviderNames()));
                code = client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
                Console.WriteLine("EjecutarSQL: " + code + " " + Show(data) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Bytes print as hyphen-separated hex such as 01-02-03, and object arrays print as
        /// bracketed, comma-separated items. Anything else goes through Convert.ToString, which
        /// gives an empty string for null.
        /// </summary>
        private static string Show(object value)
        {
            if (value is byte[])
                return BitConverter.ToString((byte[])value);
            if (value is object[])
                return "[" + string.Join(", ", (object[])value) + "]";
            return Convert.ToString(value);
        }
    }
}
