using System;
using System.Runtime.InteropServices;

namespace KBpProtoBD
{
    /********************
     * 
     * Observación:                  Este Programa es el Interfaz entre
     *                               el Cliente y el BD-KSrv.
     * 
     ********************/
    [
        ComVisible(true),
        Guid("DB37E235-BB04-4EFA-B81B-3F0ABFE28906")
    ]
    public interface IKBpProto
    {
        /// <summary>
        /// Inicializa la comunicación entre el Cliente y el BD-KSrv.
        /// </summary>
        void Set_Appserver(string servidor, string servicio);

        /// <summary>
        /// Comunicación con BD-KSrv: Programa Login que nos indica si el permiso está Validado o no. Nos define el Permiso.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        /// <summary>
        /// Data crosses COM as untyped variants. The implementation expects an object array, or
        /// DBNull for an empty request.
        /// </summary>
        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        /// <summary>
        /// Each returns a status code with output data and error text. On a connection failure
        /// Procesar returns 0 instead of throwing.
        /// </summary>
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
