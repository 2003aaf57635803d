/*
 * Exercises KBpProto against the stub BD-KSrv opened in this process on a fixed local port. xUnit
 * builds a new instance of the class for each test, so every test opens its own host through the
 * field initializer and aborts it in Dispose. Each instance of the stub's service class keeps only
 * one session's state. Its provider packets are static, so they outlive a host restart, and each
 * test uses its own provider name to keep the counts predictable.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpProtoBD;
using Xunit;

namespace KBpProtoBD.Tests
{
    /********************
     * 
     * Observación:                  Pruebas de KBpProto contra el
     *                               sustituto del BD-KSrv abierto en este proceso.
     * 
     ********************/
    public class KBpProtoTests : IDisposable
    {
        private const string Servidor = "127.0.0.1:18290";
        private const string Servicio = "KBpProto";

        /// <summary>
        /// The port is fixed, so this open only succeeds once the previous test's host has been
        /// aborted.
        /// </summary>
        private ServiceHost host = BDKSrv.Program.Abrir(Servidor, Servicio);

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// The login result is ignored, so an empty user still yields a client whose login was
        /// rejected. The lost-session test relies on this.
        /// </summary>
        private static KBpProto Conectar(string usuario)
        {
            KBpProto bd = new KBpProto();
            bd.Set_Appserver(Servidor, Servicio);

            object datos;
            string error;
            bd.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
            return bd;
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidor_OElRechazo()
        {
            KBpProto bd = new KBpProto();
            bd.Set_Appserver(Servidor, Servicio);
            object datos;
            string error;

            Assert.Equal(0, bd.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal(1, bd.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no válido: el usuario está vacío", error);
        }

        [Fact]
        public void Midas_LeeLosDatosDelProveedor()
        {
            KBpProto bd = Conectar("ana");
            int errores;
            int registros;
            object owner = null;
            object parametros = DBNull.Value;
            // Two deltas, {1,2} and {3}, give two stored packets. GetRecords joins them as {1,2,3}
            // with registros 2, and row 1 is the second packet, {3}.
            bd.AS_ApplyUpdates("Leer", new byte[] { 1, 2 }, 0, out errores, ref owner);
            bd.AS_ApplyUpdates("Leer", new byte[] { 3 }, 0, out errores, ref owner);

            Assert.Contains("Leer", ((string)bd.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, bd.AS_GetParams("Leer", ref owner));
            Assert.Equal(new byte[] { 1, 2, 3 }, bd.AS_GetRecords("Leer", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Equal("", parametros);
            Assert.Equal(new byte[] { 3 }, bd.AS_RowRequest("Leer", 1, 0, ref owner));
            // The reply is the provider name with nothing joined after the separator.
            Assert.Equal("Leer: ", bd.AS_DataRequest("Leer", DBNull.Value));
        }

        [Fact]
        public void Midas_EscribeLosDatosDelProveedor()
        {
            KBpProto bd = Conectar("ana");
            int errores;
            object owner = null;
            object parametros = null;

            // The stub returns null, and the test expects DBNull.Value at the client.
            Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("Escribir", new byte[] { 7 }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // The statement text is not run; parametros comes back as the provider's packet count,
            // 1.
            bd.AS_Execute("Escribir", "DELETE FROM ESCRIBIR", ref parametros, ref owner);
            Assert.Equal(1, parametros);
        }

        [Fact]
        public void ServiciosDeLaSesion()
        {
            KBpProto bd = Conectar("ana");
            object datos;
            bd.AsignaEmpresa(new object[] { "EMP01" });
            bd.ActualizarSalidas("NOM001");

            Assert.Equal(1, bd.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "ana", "EMP01", "NOM001", "" }, (object[])datos);
            // The stub returns its own DateTime.Now from the same machine, so a one-minute window
            // is enough.
            Assert.InRange(bd.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            bd.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "/p", "A", "ana", out datos);
            Assert.Equal(new object[] { "EMP01\\A\\ana\\NOM001 /p" }, (object[])datos);
        }

        [Fact]
        public void SQLYProcesosEnElServidor()
        {
            KBpProto bd = Conectar("ana");
            object datos;
            string error;

            Assert.Equal(0, bd.EjecutarSQL(new object[] { "SELECT 1", "SELECT 2" }, out datos, out error));
            // The company is empty because AsignaEmpresa was not called in this session.
            Assert.Equal(new object[] { "ana", "", 2 }, (object[])datos);
            Assert.Equal(0, bd.Procesar(new object[] { "NOMINA" }, out datos, out error));
            // Procesar's output {1} is passed straight in as the process number for Progreso.
            Assert.Equal(0, bd.Progreso(datos, out datos, out error));
            Assert.Equal(new object[] { 1, "NOMINA", 100 }, (object[])datos);
            Assert.Equal(3, bd.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void SesionPerdida_SeRecuperaConElUltimoLogin_OSeInformaAlCliente()
        {
            // Four sessions are opened, and then the host is replaced, which loses each session's
            // user on the server.
            KBpProto bd = Conectar("luis");
            KBpProto rechazado = Conectar("");
            KBpProto inactivo = Conectar("ana");
            KBpProto procesando = Conectar("ana");
            host.Abort();
            host = BDKSrv.Program.Abrir(Servidor, Servicio);
            object datos;
            string error;

            // After the restart, the test expects the client to recover with its last login,
            // "luis".
            Assert.Equal(0, bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("luis", ((object[])datos)[0]);
            // The last login here was rejected, so replaying it is expected to surface the
            // rejection as a COMException.
            Assert.Equal("Usuario no válido: el usuario está vacío", Assert.Throws<COMException>(() => rechazado.Progreso(new object[] { 1 }, out datos, out error)).Message);
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => inactivo.Generic(DBNull.Value, out datos)).Message);
            // The call is expected to succeed and also leave a notice in error.
            Assert.Equal(0, procesando.Procesar(new object[] { "NOMINA" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            KBpProto bd = Conectar("ana");
            int registros;
            object owner = null;
            object parametros = "";

            // The stub's FaultException text for an unknown provider is expected to arrive
            // unchanged as the COMException message.
            Assert.Equal("El proveedor NoExiste no existe", Assert.Throws<COMException>(() => bd.AS_GetRecords("NoExiste", -1, out registros, 0, "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            KBpProto bd = Conectar("ana");
            object datos;
            bd.Dispose();

            Assert.Throws<COMException>(() => bd.Generic(DBNull.Value, out datos));
        }
    }
}
