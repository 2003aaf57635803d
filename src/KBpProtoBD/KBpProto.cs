/*
 * Exposes to COM clients a bridge that forwards the MIDAS app-server operations and the
 * ProtocoloBD operations to the same-named operations of a WCF session channel. Variant arguments
 * are turned into the object arrays the service contract expects. Set_Appserver must run first: it
 * stores the server and service names and opens the channel held in com. ProgramLogin records its
 * input so that InicializaServer can later reopen the channel and replay that login. Some methods
 * reconnect and retry once on a connection loss or timeout, while others report it; faults and
 * other errors reach the client as COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KBpProtoBD.ServiceReference;

namespace KBpProtoBD
{
    /********************
     * 
     * Observación:                  Este Programa es el "Puente" de comunicación
     *                               entre el Cliente y el BD-KSrv, determina el
     *                               Método de comunicación.
     * 
     ********************/
    [
        ComVisible(true),
        ClassInterfaceAttribute(ClassInterfaceType.AutoDual),
        Guid("9D2795B2-E9EF-4FA4-BE25-3C2A5CB3A372"),
        ProgId("KBpProtoBD.KBpProto")
    ]
    public class KBpProto : IKBpProto, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The WCF session channel that the forwarding methods call. It stays null until
        /// Set_Appserver runs, and each reconnect replaces it with a new channel.
        /// </summary>
        private IKBpProtoWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so that InicializaServer can repeat
        /// that login on a fresh channel after a connection failure.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output and error text of a replayed login. Only g_Txterror is read
        /// afterwards, as the text of the COMException thrown when the replay returns 1.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Server and service names from the last Set_Appserver call, reused by InicializaServer to
        /// reopen the same endpoint.
        /// </summary>
        private String g_servidor;
        private String g_servicio;

        /// <summary>
        /// Appended after the exception type name when a connection loss or timeout is reported to
        /// the client. It tells the user the inactivity time was exceeded and asks them to log in
        /// again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Constructor de KBpProto.
        /// </summary>
        /// <remarks>KBpProto()</remarks>
        public KBpProto()
        {
        }

        /// <summary>
        /// Método de Inicialización del Servidor al cual se conecto el cliente.
        /// </summary>
        private void InicializaServer()
        {
            // Reopens the channel to the endpoint stored by the last Set_Appserver. This must come
            // before the login, because the login is sent over the new channel.
            Set_Appserver(g_servidor, g_servicio);

            // Replays the last login with its stored input, and only a result of 1 counts as
            // rejection. If the replay itself hits a communication error or timeout, ProgramLogin
            // returns 0, so nothing is thrown here and the caller's retry then runs on the new
            // channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Define la comunicacion con el Servidor indicado y se conecta por NET con el Server.
        /// </summary>
        public void Set_Appserver(String servidor, String servicio)
        {
            // Stored before connecting so that a later InicializaServer can rebuild the channel
            // with the same names.
            g_servidor = servidor;
            g_servicio = servicio;

            // Conectamos por NET
            com = (new ServiceWrapper<IKBpProtoWCF>(servidor, servicio)).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Liberar el proxy al realizar un Dispose del objeto, no llama a GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            // Lets Dispose run without error when Set_Appserver was never called.
            if (com != null)
            {
                // A faulted WCF channel throws if it is closed, so it is aborted instead;
                // otherwise Close ends the session gracefully. The cast assumes the channel object
                // also implements IClientChannel.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #region ***** MIDAS *****

        /// <summary>
        /// Los dataset enviados desde Delphi por el método AS_ApplyUpdates, llegan con los datos siguientes:
        /// Data Packet Header - Magic 'PD' Data Format 2
        /// Count Paquetes/Records/Registros/Filas
        /// RecordSize   "how many bytes of data are contained in each packet read"
        /// CharSetID ID Character Set
        /// VariantType 
        /// 0-userdata
        /// 1-DELTAXMLDOC
        /// 2-Tipo de información del Delta        
        /// </summary>
        /// <remarks>BD.AS_ApplyUpdates(string ProviderName, Variant Delta...)</remarks>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object itemResult;

            // FaultException derives from CommunicationException, so its handler must stay before
            // the CommunicationException one. The handler passes the server's fault text to the
            // client unchanged.
            try
            {
                itemResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result from the service is returned as DBNull.Value, which COM interop
                // hands to the client as a Null Variant.
                if (itemResult == null)
                {
                    return DBNull.Value;
                }

                return itemResult;

            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // After a connection loss, the channel is rebuilt, the login is replayed and the
                // update is sent once more. The retry runs inside the catch block, so an exception
                // it raises leaves the method as it is, not as a COMException.
                InicializaServer();
                itemResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (itemResult == null)
                {
                    return DBNull.Value;
                }

                return itemResult;
            }
            catch (TimeoutException)
            {
                // A timeout is handled like a connection loss: reconnect, replay the login and
                // retry once.
                InicializaServer();
                itemResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (itemResult == null)
                {
                    return DBNull.Value;
                }

                return itemResult;
            }
            catch (Exception exep)
            {
                // No separator is inserted between type name and message. For example, an
                // InvalidOperationException with message "X" reaches the client as
                // "System.InvalidOperationExceptionX".
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_GetRecords(string ProviderName, integer Count, out integer RecsOut...)</remarks>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object Result;

            // The service receives an empty string instead of a null command text.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A Null Variant from the client becomes an empty string, which the next step wraps
            // into a one-element array.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] arrParams;

            // The contract takes Params as object[]. For example, an array {1, "a"} is passed as
            // it is, a single value 5 becomes {5}, and a Null Variant becomes {""}.
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params always comes back as an empty string; any values the service
                // returns through arrParams are not copied back.
                Params = "";

                return Result;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, replays the login and retries once with the same prepared arguments.
                // An exception from the retry is not converted.
                InicializaServer();

                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return Result;
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_DataRequest(string ProviderName, OleVariant Data..)</remarks>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrItemResult;
            // Any non-Null Data must already be an object array. The cast sits outside the try, so
            // a failed cast escapes the handlers below instead of becoming a COMException.
            if (!(Data is DBNull))
            {
                arrItemResult = (object[])Data;
            }
            else
            {
                // A Null Variant is sent as a one-element array holding an empty string.
                arrItemResult = new object[1];
                arrItemResult[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrItemResult);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Only a connection loss triggers a reconnect and a single retry. A timeout here
                // is reported to the client with the inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrItemResult);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_GetProviderNames()</remarks>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Follows the same path as AS_DataRequest: a connection loss is retried once after
                // reconnecting, and a timeout is reported.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_GetParams(string ProviderName..)</remarks>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once on a connection loss; a timeout is reported with the
                // inactivity message.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_RowRequest(string ProviderName, Variant Row...)</remarks>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, replays the login and retries once on a connection loss; a timeout
                // is reported, not retried.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.AS_Execute(string ProviderName, string CommandText, ref OleVariant Params..)</remarks>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This operation is never retried: connection losses and timeouts are both
                // reported to the client.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                // Unlike most operations, a connection loss here reports the exception's own
                // message, not the inactivity message.
                throw new COMException(excepCommu.Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }
        #endregion

        #region ***** Implementación de funcionalidades de ProtocoloBD en .NET *****
        /// <remarks>BD.ProgramLogin(Data: OleVariant; out Data: OleVariant; out Txtlog : WideString)</remarks>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            object[] Aux_DataIn;

            try
            {
                // Saved before the cast and the call, so even a login that fails leaves this input
                // available for InicializaServer to replay.
                g_data_in = p_data_in;
                // The login payload must be an object array; a failed cast ends in the last
                // handler.
                Aux_DataIn = (object[])p_data_in;

                object[] Aux_DataOut;
                // The service's integer result is returned unchanged. InicializaServer treats 1 as
                // a rejected login.
                int Aux_retorno = com.ProgramLogin(Aux_DataIn, out Aux_DataOut, out p_txtError);
                p_data_out = Aux_DataOut;
                return Aux_retorno;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                // Connection failures and timeouts are not raised. The result is 0, the output is
                // a boxed 0 and the error text is the exception message, so the client must
                // inspect the text.
                p_data_out = 0;
                p_txtError = excepCommu.Message;
                return 0;
            }
            catch (TimeoutException excepTime)
            {
                p_data_out = 0;
                p_txtError = excepTime.Message;
                return 0;
            }
            catch (Exception exep)
            {
                // Only the message is passed here, without the exception type name that the other
                // methods prepend.
                throw new COMException(exep.Message);
            }
        }

        /// <remarks>BD.Generic(Data: OleVariant; out Data: OleVariant)</remarks>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_Aux;
            // A Null Variant is sent as {""}, and any other value must be an object array. This
            // cast also lies outside the try.
            if (pDataIN is DBNull)
            {
                pDataIN_Aux = new object[1];
                pDataIN_Aux[0] = "";
            }
            else
            {
                pDataIN_Aux = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT_AUX;
                int Result = com.Generic(pDataIN_Aux, out pDataOUT_AUX);
                pDataOUT = pDataOUT_AUX;
                return Result;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                // There is no retry: a connection loss is reported as the type name followed
                // directly by the inactivity message.
                throw new COMException(excepCommu.GetType().FullName + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + exep.Message);
            }
        }

        /// <remarks>BD.BuscarFechaServidor()</remarks>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time, not the client's clock.
                return com.BuscarFechaServidor();
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                // These messages put two spaces between the type name and the text, so a
                // connection loss reads as the exception type name, two spaces, then the
                // inactivity message.
                throw new COMException(excepCommu.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + "  " + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        /// <remarks>BD.ActualizarSalidas(string pStCodProg)</remarks>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                throw new COMException(excepCommu.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + "  " + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        /// <remarks>BD.BuscarPathProgramaArreglo(Data: OleVariant; Params: WideString; TipoUsuario: WideString; CodUsuario: WideString; var Data: OleVariant)</remarks>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast sits inside the try, so a non-array argument reaches the client as a
                // COMException naming System.InvalidCastException.
                object[] pDataIN_Aux = (object[])pArrPrograma;
                object[] pDataOUT_AUX;
                com.BuscarPathProgramaArreglo(pDataIN_Aux, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_AUX);
                pDataOUT = pDataOUT_AUX;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                throw new COMException(excepCommu.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + "  " + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        /// <remarks>BD.GenerarRMT(Data: OleVariant)</remarks>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported as a COMException
                // with the cast error's type name.
                object[] pDataIN_Aux = (object[])pDataIN;
                return com.GenerarRMT(pDataIN_Aux);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                throw new COMException(excepCommu.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + "  " + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        /// <remarks>BD.AsignaEmpresa(Data: OleVariant)</remarks>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported as a COMException
                // instead of escaping.
                object[] pDataIN_Aux = (object[])pDataIN;
                com.AsignaEmpresa(pDataIN_Aux);
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                throw new COMException(excepCommu.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException excepTime)
            {
                throw new COMException(excepTime.GetType().FullName + "  " + Message);
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataIN_Aux;
            object[] pDataOUT_Aux;
            int pResult;

            try
            {
                // On success, the result, output array and error text of the first call are
                // returned directly.
                pDataIN_Aux = (object[])pDataIN;
                pResult = com.EjecutarSQL(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOUT = pDataOUT_Aux;
                return pResult;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, replays the login and runs the statement once more; the timeout
                // handler below does the same. An exception from this retry is not converted.
                InicializaServer();

                pDataIN_Aux = (object[])pDataIN;
                pResult = com.EjecutarSQL(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOUT = pDataOUT_Aux;
                return pResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                pDataIN_Aux = (object[])pDataIN;
                pResult = com.EjecutarSQL(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOUT = pDataOUT_Aux;
                return pResult;
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported as a COMException
                // naming the cast error.
                object[] pDataIN_Aux = (object[])pDataIn;
                object[] pDataOUT_AUX;
                int pResult = com.Procesar(pDataIN_Aux, out pDataOUT_AUX, out pStError);
                pDataOut = pDataOUT_AUX;
                return pResult;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException excepCommu)
            {
                // Like ProgramLogin, communication failures and timeouts return 0 with a boxed 0
                // as output and the exception message as error text, and there is no retry.
                pDataOut = 0;
                pStError = excepCommu.Message;
                return 0;
            }
            catch (TimeoutException excepTime)
            {
                pDataOut = 0;
                pStError = excepTime.Message;
                return 0;
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] pDataIN_Aux;
            object[] pDataOUT_Aux;
            int pResult;

            try
            {
                pDataIN_Aux = (object[])pDataIn;
                pResult = com.Progreso(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOut = pDataOUT_Aux;
                return pResult;
            }
            catch (FaultException excepFault)
            {
                throw new COMException(excepFault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, replays the login and asks for progress once more; timeouts follow
                // the same path below. An exception from the retry is not converted.
                InicializaServer();

                pDataIN_Aux = (object[])pDataIn;
                pResult = com.Progreso(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOut = pDataOUT_Aux;
                return pResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                pDataIN_Aux = (object[])pDataIn;
                pResult = com.Progreso(pDataIN_Aux, out pDataOUT_Aux, out pStError);
                pDataOut = pDataOUT_Aux;
                return pResult;
            }
            catch (Exception exep)
            {
                throw new COMException(exep.GetType().FullName + "  " + exep.Message);
            }
        }

        #endregion

    }
}
