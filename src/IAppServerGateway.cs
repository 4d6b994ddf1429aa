/*
 * Declares the COM-visible gateway operations that KNmDocrl implements. Set_Appserver has to run
 * first so that the other calls have a channel. The object-typed parameters carry variant arrays
 * that KNmDocrl casts to object[] before forwarding them to the service.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmDocrlBD
{
    [ComVisible(true)]
    [Guid("41A88D03-025D-431E-A8BA-3522151B6CA1")]
    public interface IAppServerGateway
    {
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
    }
}
