/*
 * Declares the COM interface, fixed by its Guid, for the calls outside the AS_ family: channel
 * setup, login, and the generic, SQL and program-lookup operations. Arrays are passed as plain
 * object variants, and the implementation casts them.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRDNCCBD
{
    /// <summary>
    /// COM clients bind to this Guid, so changing it breaks clients already built against the
    /// interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("67DD4FF4-FDD1-4EEA-A763-D7413E3FFE14")]
    public interface IAppServerBridge
    {
        void Set_Appserver(string server, string service);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int GenericMethod(object pDataIn, out object pDataOut, out string pStError);

    }
}
