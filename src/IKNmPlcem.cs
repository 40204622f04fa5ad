/*
 * Declares the COM-visible operations that KNmPlcem offers alongside those of IAppServer.
 * Set_Appserver must be called first because it creates the service channel. ProgramLogin then
 * logs in, and the remaining methods forward arrays, strings and codes to the remote service.
 */
using Midas;
using System.Runtime.InteropServices;

namespace KNmPlcemBD
{
    [ComVisible(true)]
    [Guid("76790476-4ADF-406D-9F8C-5905EEBA740E")]
    public interface IKNmPlcem
    {
        void Set_Appserver(string hostPort, string serviceName);

        // Methods_Connect
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

#region Generated Result Set Wrappers()
       int Generic(object pDataIN, out object pDataOUT);
#endregion

       System.DateTime BuscarFechaServidor();
      void ActualizarSalidas(string pStCodProg);
      void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
      int GenerarRMT(object pDataIN);
      void AsignaEmpresa(object pDataIN);
      int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError);
    }
}
