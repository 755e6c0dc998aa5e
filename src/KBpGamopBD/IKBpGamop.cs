/*
 * COM-visible interface with a fixed GUID for the bridge methods. Arrays arrive as plain object
 * parameters holding VARIANTs. The implementing class casts them to the object[] arrays the WCF
 * contract expects. Set_Appserver chooses the server endpoint.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpGamopBD
{
    [ComVisible(true)]
    [Guid("F872505E-D200-4302-BF21-ABEBD9385EF8")]
    public interface IKBpGamop
    {
        void Set_Appserver(string pHost, string pPuerto);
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
