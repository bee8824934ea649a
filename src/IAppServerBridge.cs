/*
 * Declares a COM-visible interface with a fixed GUID that COM clients use to set the two
 * connection values and call the service operations.
 */
using System.Runtime.InteropServices;

namespace KNmRcnmcBD
{
    [ComVisible(true)]
    [Guid("0D0F19B3-FA88-4F02-A053-4080C212B6D4")]
    public interface IAppServerBridge
    {
        /*Get/Let*/
        void Set_Appserver(string valueA, string valueB);

        /*Funcion*/
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Parameters typed object arrive from COM as variants. The implementing class casts most
        /// of them to object[] before calling the service.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
