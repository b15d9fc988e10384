/*
 * Declares the COM-visible interface, with a fixed GUID, that KNmPlcec implements: an endpoint
 * setter, a login, and calls taking untyped object arguments that the class casts to object
 * arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPlcecBD
{
    [ComVisible(true)]
    [Guid("BBE8E62D-9C73-4D30-A26F-3FF24B7DD646")]
    public interface IKNmPlcec
    {
        /// <summary>
        /// Must be called before the other members.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
