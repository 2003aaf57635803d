using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBpProtoBD.ServiceReference;

namespace BDKSrv
{
    /********************
     * 
     * Observación:                  Sustituto (stub) del BD-KSrv: una instancia
     *                               por sesión. Todo vive en memoria, no hay base
     *                               de datos: no ejecuta SQL, ni comandos MIDAS,
     *                               ni procesos, ni genera RMT; responde con lo
     *                               recibido, la sesión y los paquetes guardados.
     *                               El servidor WCF de Mono no envía object[] en
     *                               un valor object: ahí responde byte[], texto o número.
     * 
     ********************/
    // Sin IncludeExceptionDetailInFaults, el WCF de Mono no envía el mensaje de un FaultException.
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KBpProtoWCF : IKBpProtoWCF
    {
        // Paquetes de datos por proveedor, comunes a todas las sesiones (hace de base de datos).
        private static readonly Dictionary<string, List<byte[]>> proveedores = new Dictionary<string, List<byte[]>>();

        private string usuario = "";
        private string empresa = "";
        private readonly List<string> salidas = new List<string>();
        private readonly List<string> procesos = new List<string>();

        /// <summary>
        /// Paquetes guardados del proveedor; un proveedor que no existe es un FaultException.
        /// </summary>
        private static List<byte[]> Paquetes(string ProviderName)
        {
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    throw new FaultException("El proveedor " + ProviderName + " no existe");
                }

                return proveedores[ProviderName].ToList();
            }
        }

        #region ***** MIDAS *****

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    proveedores[ProviderName] = new List<byte[]>();
                }

                proveedores[ProviderName].Add((byte[])Delta);
            }

            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<byte[]> paquetes = Paquetes(ProviderName);
            if (Count != -1)
            {
                paquetes = paquetes.Take(Count).ToList();
            }

            RecsOut = paquetes.Count;
            return paquetes.SelectMany(p => p).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderName + ": " + string.Join(", ", Data);
        }

        public object AS_GetProviderNames()
        {
            lock (proveedores)
            {
                return string.Join(",", proveedores.Keys);
            }
        }

        /// <summary>
        /// Los parámetros del proveedor: aquí, cuántos paquetes guarda.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquetes(ProviderName).Count;
        }

        /// <summary>
        /// Row es el número del paquete que se pide.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquetes(ProviderName)[Convert.ToInt32(Row)];
        }

        /// <summary>
        /// No ejecuta CommandText: devuelve en Params cuántos paquetes guarda el proveedor.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Paquetes(ProviderName).Count;
        }

        #endregion

        #region ***** Servicios de la sesión *****

        /// <summary>
        /// pDataIN[0] es el usuario y [1] la clave (no se valida). Un usuario vacío es rechazado.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no válido: el usuario está vacío";
                return 1;
            }

            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// Devuelve la sesión (usuario, empresa, salidas) y lo recibido; el resultado es cuántos datos llegaron.
        /// </summary>
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa, string.Join(",", salidas), string.Join(",", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "\\" + pStTipUsua + "\\" + pStCodUsua + "\\" + p + " " + pStParams)).ToArray();
        }

        /// <summary>
        /// No genera el RMT: devuelve cuántos datos recibió.
        /// </summary>
        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        /// <summary>
        /// No ejecuta SQL: devuelve el usuario y la empresa de la sesión y cuántas sentencias recibió.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { usuario, empresa, pDataIN.Length };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// No ejecuta el proceso: lo registra en la sesión y devuelve su número.
        /// </summary>
        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            procesos.Add(string.Join(",", pDataIn));
            pDataOut = new object[] { procesos.Count };
            pStError = "";
            return 0;
        }

        /// <summary>
        /// pDataIn[0] es el número de un proceso de la sesión, que se da por terminado.
        /// </summary>
        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            int numero = Convert.ToInt32(pDataIn[0]);
            if (numero < 1 || numero > procesos.Count)
            {
                pDataOut = new object[0];
                pStError = "El proceso " + numero + " no existe en la sesión";
                return 1;
            }

            pDataOut = new object[] { numero, procesos[numero - 1], 100 };
            pStError = "";
            return 0;
        }

        #endregion
    }
}
