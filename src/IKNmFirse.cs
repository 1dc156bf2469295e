/*
 * Declares the COM interface, under a fixed GUID, through which COM clients reach the login,
 * generic-request and other service operations. KNmFirse implements it by forwarding each call to
 * the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmFirseBD
{
    [Guid("AFDA88E2-C8BD-4FFB-A84A-A3C4EB359AD0")]
    [ComVisible(true)]
    public interface IKNmFirse
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
