// Stand-in for the application server that implements IKNmRDNCCWCF: a plain service that
// computes each answer from the call's input or the state it keeps, and prints one line per
// call. It is not the real server's logic.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRDNCCBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session keeps the logged-in user and the company; each provider's data
    /// and last command are kept for all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmRDNCCWCF
    {
        private static readonly Dictionary<string, object> ProviderData = new Dictionary<string, object>();
        private static readonly Dictionary<string, string> ProviderCommands = new Dictionary<string, string>();
        private object user, company;

        /// <summary>
        /// Opens a host for this service at net.tcp://localhost:{port}/{service}.
        /// </summary>
        public static ServiceHost Open(int port, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmRDNCCWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + service);
            host.Open();
            return host;
        }

        /// <summary>
        /// Prints the call's name and its values: null, "text", [items] or the value itself.
        /// </summary>
        private static void Log(string call, params object[] values)
        {
            Console.WriteLine(call + " " + string.Join(" ", values.Select(Show)));
        }

        private static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "\"" + value + "\"";
            if (value is object[])
                return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return value.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, OwnerData);
            lock (ProviderData)
                ProviderData[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, CommandText, Params);
            object data;
            lock (ProviderData)
                if (!ProviderData.TryGetValue(ProviderName, out data))
                    throw new FaultException("Unknown provider: " + ProviderName);
            RecsOut = 1;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (ProviderData)
                return string.Join(",", ProviderData.Keys.Union(ProviderCommands.Keys));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            string command;
            lock (ProviderData)
                if (!ProviderCommands.TryGetValue(ProviderName, out command))
                    throw new FaultException("Unknown provider: " + ProviderName);
            return command;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (ProviderData)
                ProviderCommands[ProviderName] = CommandText;
        }

        /// <summary>
        /// pDataIN is [user, password]; a missing or empty user is refused with 1.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] : null;
            Log("ProgramLogin", name);
            if (string.IsNullOrEmpty(name as string))
            {
                pDataOUT = new object[0];
                pStError = "No user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)("programs/" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        /// <summary>
        /// Runs nothing: answers with the session's user and company and the statement.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            pDataOUT = new object[] { user, company, pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int GenericMethod(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Log("GenericMethod", (object)pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }
}
