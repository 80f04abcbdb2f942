/*
 * Adapts a WCF session channel to COM. COM clients create the class by ProgId, call Set_Appserver
 * to build the channel and ProgramLogin to open a session, and then make data calls. Those calls
 * go to the service with their variant arguments cast to object arrays. The forwarding methods
 * catch service faults, timeouts and other exceptions and rethrow them as COMException text. The
 * server, service and login payload are kept in fields so that InicializaServer can rebuild the
 * channel and replay the login when the connection is lost. The AS_ methods other than AS_Execute,
 * and EjecutarSQL, then retry once, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmRDNCCBD
{
    /// <summary>
    /// ComVisible with AutoDual exposes the public methods to COM callers, and registered clients
    /// create the class through the fixed Guid and ProgId, so changing them breaks those clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("CCD8B4F4-736C-401B-94A0-C9E17797865A")]
    [ProgId("KNmRDNCCBD.KNmRDNCC")]
    public class KNmRDNCC : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Used in place of the exception's own message when a timeout is reported, and when the
        /// non-AS_ methods report a lost connection.
        /// </summary>
        private string SessionExpiredMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel; it is null until Set_Appserver runs and is replaced on every reconnect.
        /// </summary>
        private ServiceReference.IKNmRDNCCWCF com;
        /// <summary>
        /// g_data_in holds the last login payload so InicializaServer can replay it; g_data_out
        /// only receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror receives the replayed login's error text; g_server and g_service are the
        /// endpoint values used to rebuild the channel.
        /// </summary>
        private string g_Txterror, g_server, g_service;

        /// <summary>
        /// Leaves com null, so a forwarding call made before Set_Appserver throws
        /// NullReferenceException, which the catch-all turns into a COMException.
        /// </summary>
        public KNmRDNCC()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login, because the
        /// contract requires a session and a new channel starts a new one.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            // A login result of 1 counts as failure and stops the caller's retry. If the replayed
            // login itself loses the connection, ProgramLogin returns 0 instead of throwing, so
            // the retry still runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Because this is thrown from inside the caller's catch block, the caller's
                // sibling catch clauses do not handle it, and it reaches the COM client directly.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores both values so a later reconnect can build the same channel again. Any earlier
        /// channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server    = server;
            g_service   = service;
            // Abort is used rather than Close because Close on a faulted channel throws.
            if (com != null)
                ((IClientChannel)com).Abort();
            com         =  new ServiceWrapper<ServiceReference.IKNmRDNCCWCF>(server, service).Channel; 
        }


        /// <summary>
        /// Connection loss triggers one reconnect and one retry. An exception thrown by the retry
        /// leaves this method unhandled, so it is not wrapped as a COM error. A timeout is not
        /// retried, since the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is returned as DBNull.Value, which interop marshals as a Null
                // variant rather than an Empty one.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above the reconnect clause, or server faults would trigger a reconnect and a
                // resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and replays the login, then resends the same delta and OwnerData on
                // the new session.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException ex)
            {
                // The type name and the message are joined with no separator, so the text reads
                // "System.TimeoutException" followed directly by the message.
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            
            // A null CommandText and a DBNull Params are both replaced by empty strings before
            // sending.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params =  "";

            // The contract takes object[], so a single value is wrapped: DBNull gives {""}, 5
            // gives {5}, and an object[] passes through unchanged.
            object[] wParams;
            if (Params is object[])
                wParams = (object[])Params;
            else
            {
                wParams = new object[1];
                wParams[0] = Params;
            }

            try
            {
                
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wParams, ref OwnerData);
                // On every return path Params goes back as an empty string, so whatever the
                // service wrote into wParams does not reach the COM caller.
                Params = "";
                
                return data;

            }
            
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (System.TimeoutException ex)
            {
                // Unlike the other forwarding methods, this one handles a timeout the same way as
                // a lost connection: it reconnects and retries once.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wParams, ref OwnerData);
                Params = "";
                return data;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            // Data must be DBNull or an object[]. DBNull becomes {""}, and because the cast sits
            // outside the try, any other type reaches the caller as InvalidCastException rather
            // than COMException.
            object[] wData;

            if (!(Data is System.DBNull))
                wData = (object[])Data;
            else
            {
                wData = new object[1];
                wData[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, wData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                // Retries once with the same wData; an exception thrown by this retry is not
                // converted to a COMException.
                return com.AS_DataRequest(ProviderName, wData);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();   
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                // Takes no arguments, so after the reconnect the request is simply sent again.
                return com.AS_GetProviderNames();
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                // The retry passes the same OwnerData reference again on the new session.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                // Row and RequestType are resent unchanged after the reconnect.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // No reconnect here: a lost connection is rethrown with only the exception's
                // message, and the channel is left as it is.
                throw new COMException(ex.Message);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a rejected payload becomes the one
                // that InicializaServer replays later.
                g_data_in = p_data_in;
            
                // The payload must be an object[]; any other type throws InvalidCastException,
                // which the catch-all rethrows with its message only.
                object[] pDataIN        = (object[])p_data_in;
                object[] pDataOUT;
                int pintError           = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out              = pDataOUT;
                return pintError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // Connection loss and timeouts are not thrown. The method returns 0, a boxed
                // integer 0 as output and the exception message as error text.
                p_data_out    = 0;
                p_txtError    = ex.Message;
                return        0;
            }

            catch (System.TimeoutException ex)
            {
                p_data_out    = 0;
                p_txtError    = ex.Message;
                return        0;
            }

            catch (Exception ex)
            {
                // Unlike the other catch-all clauses, this one omits the exception type name.
                throw new COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] wData;
            // DBNull input is sent as {""}. Any other value is cast outside the try, so a
            // non-array reaches the caller as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                wData = new object[1];
                wData[0] = "";
            }
            else
                wData = (object[])pDataIN;


            try
            {
                object[] xDataOUT;
                int xintError   = com.Generic(wData, out xDataOUT);
                pDataOUT        = xDataOUT;
                return xintError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // Generic does not reconnect: a lost connection is reported as an expired session,
                // the same way as a timeout.
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // From here on, errors are formatted as the type name, two spaces and then the
                // text, as in "System.TimeoutException" followed by two spaces and the session
                // message.
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

        
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] xDataOUT;
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException naming System.InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out xDataOUT);
                pDataOUT            = xDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
            

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vDataIN= (object[])pDataIN;
                  // The service's integer result is passed back unchanged; this wrapper does not
                  // interpret it.
                  int xintError   = com.GenerarRMT(vDataIN);
                return xintError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }
            

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vDataIN= (object[])pDataIN;
                    // The payload is sent with no result, and a lost connection is reported rather
                    // than retried.
                    com.AsignaEmpresa(vDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// EjecutarSQL is the only method outside the AS_ family that reconnects and retries on
        /// connection loss. A timeout is not retried, since the server may already have run the
        /// statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
             // These are declared outside the try so the reconnect branch can reuse them; the
             // retry casts pDataIN again and assigns both out parameters through the second call.
             object[] pData;
             object[] xDataOUT;
            try
            {
                 pData = (object[])pDataIN;
                  int intError = com.EjecutarSQL(pData, out xDataOUT, out pStError);
                pDataOUT = xDataOUT;
                return intError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);   
            }
            catch (CommunicationException)
            {
                 // If the relogin fails, InicializaServer throws a COMException and the statement
                 // is not resent.
                 InicializaServer();
                 pData = (object[])pDataIN;
                 int intError = com.EjecutarSQL(pData, out xDataOUT, out pStError);
                 pDataOUT = xDataOUT;
                 return intError;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public int GenericMethod(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                // Follows the same shape as EjecutarSQL, except that a lost connection is reported
                // as an expired session instead of being retried.
                object[] lArrDataIn = (object[])pDataIn;
                object[] lArrDataOut;
                int intError = com.GenericMethod(lArrDataIn, out lArrDataOut, out pStError);
                pDataOut = lArrDataOut;
                return intError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }


        public void Dispose()
        {
            // The else pairs with the inner if, so a null channel is skipped. A faulted channel is
            // aborted because Close would throw on it, and any other channel is closed, which ends
            // its session.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();

            return;
        }


        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

    }
}
