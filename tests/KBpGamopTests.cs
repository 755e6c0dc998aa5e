/*
 * Tests KBpGamop end to end against the ServidorAplicacion service, hosted in the same process.
 * The constructor opens a host on a free loopback port that serves the providers Clientes and
 * Empleados, and points the client at it. Dispose closes that host. Most tests log in first,
 * because the server refuses every call from a session that has not logged in, and then check the
 * value the server computes from the arguments. ReiniciarHost drops all sessions, so the later
 * tests can check how the client reports a lost connection or recovers from it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KBpGamopBD.Tests
{
    /// <summary>
    /// Drives a real KBpGamop against the stand-in server, opened in-process on a free loopback port.
    /// </summary>
    public class KBpGamopTests : IDisposable
    {
        #region "Preparación"

        /// <summary>
        /// Text the tests expect in the COMException raised when a call fails on a session the
        /// server has dropped.
        /// </summary>
        private const string INACTIVIDAD = "El tiempo de inactividad ha sido superado";
        private readonly int g_Puerto;
        private ServiceHost g_Host;
        private readonly KBpGamop g_Servidor = new KBpGamop();
        /// <summary>
        /// Shared out targets for the data and error text of the calls; each test reads them right
        /// after the call that set them.
        /// </summary>
        private object g_Datos;
        private string g_TxtError;

        public KBpGamopTests()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so the host can bind that port.
            TcpListener lEscucha = new TcpListener(IPAddress.Loopback, 0);
            lEscucha.Start();
            g_Puerto = ((IPEndPoint)lEscucha.LocalEndpoint).Port;
            lEscucha.Stop();
            g_Host = ServidorAplicacion.AbrirHost(g_Puerto, new string[] { "Clientes", "Empleados" });
            g_Servidor.Set_Appserver("localhost", g_Puerto.ToString());
        }

        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets
        /// its own host and port.
        /// </summary>
        public void Dispose()
        {
            g_Host.Close();
        }

        private int Ingresar(string pUsuario)
        {
            return g_Servidor.ProgramLogin(new object[] { pUsuario }, out g_Datos, out g_TxtError);
        }

        /// <summary>
        /// Drops every session: closes the host and opens a new one on the same port.
        /// </summary>
        private void ReiniciarHost()
        {
            // Closing the host ends every open session, so the client's channel is left on a
            // session the new host does not know; the new host starts with no logged-in user.
            g_Host.Close();
            g_Host = ServidorAplicacion.AbrirHost(g_Puerto, new string[] { "Clientes", "Empleados" });
        }

        #endregion

        #region "Una prueba por operación"

        [Fact]
        public void ProgramLogin_acepta_y_rechaza_con_su_motivo()
        {
            // The server answers a login with the user as the only item of the data.
            Assert.Equal(0, Ingresar("ana"));
            Assert.Equal(new object[] { "ana" }, g_Datos);

            // An empty user gets code 1 and the reason in the error text, and the server keeps no
            // user for the session.
            Assert.Equal(1, Ingresar(""));
            Assert.Contains("Usuario vacío", g_TxtError);
        }

        [Fact]
        public void Generic()
        {
            Ingresar("ana");
            Assert.Equal(0, g_Servidor.Generic(new object[] { "x" }, out g_Datos));
            // The server puts the session's user ahead of the items it got, so {"x"} comes back as
            // {"ana", "x"}.
            Assert.Equal(new object[] { "ana", "x" }, g_Datos);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Ingresar("ana");
            // Server and test run on the same machine, so a minute either side allows for the
            // call's delay.
            Assert.InRange(g_Servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_llegan_al_servidor()
        {
            Ingresar("ana");
            // Both calls return nothing, so the test checks what the in-process server printed;
            // Console.Out is swapped for a StringWriter and restored in finally so that a failure
            // does not leave later output captured.
            TextWriter lSalida = Console.Out;
            StringWriter lImpreso = new StringWriter();
            Console.SetOut(lImpreso);
            try
            {
                g_Servidor.ActualizarSalidas("P01");
                g_Servidor.AsignaEmpresa(new object[] { "E7" });
            }
            finally
            {
                Console.SetOut(lSalida);
            }
            Assert.Contains("ActualizarSalidas(P01)", lImpreso.ToString());
            // The array argument is printed in braces, so {"E7"} shows as {E7}.
            Assert.Contains("AsignaEmpresa({E7})", lImpreso.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Ingresar("ana");
            g_Servidor.BuscarPathProgramaArreglo(new object[] { "prog" }, "par", "tipo", "cod", out g_Datos);
            // Expected data: the user, then the program array's items, then the three strings.
            Assert.Equal(new object[] { "ana", "prog", "par", "tipo", "cod" }, g_Datos);
        }

        [Fact]
        public void GenerarRMT()
        {
            Ingresar("ana");
            // The server answers with the number of items, here 3.
            Assert.Equal(3, g_Servidor.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Ingresar("ana");
            Assert.Equal(0, g_Servidor.EjecutarSQL(new object[] { "select 1" }, out g_Datos, out g_TxtError));
            Assert.Equal(new object[] { "ana", "select 1" }, g_Datos);
        }

        [Fact]
        public void AS_GetRecords_envia_el_arreglo_y_devuelve_Params_vacio()
        {
            Ingresar("ana");
            int lRegistros;
            object lParams = new object[] { "a", 2 };
            object lDatos = null;
            // The server answers CommandText, a space and Params in braces, and sets RecsOut to
            // the item count, 2.
            Assert.Equal("cmd {a, 2}", g_Servidor.AS_GetRecords("Clientes", -1, out lRegistros, 0, "cmd", ref lParams, ref lDatos));
            Assert.Equal(2, lRegistros);
            // The server leaves Params untouched, yet the test expects it back as an empty string
            // rather than the array sent.
            Assert.Equal("", lParams);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_DBNull_por_null()
        {
            Ingresar("ana");
            int lErrores;
            object lDatos = "previo";
            // The server returns null and sets OwnerData to Delta; the test expects DBNull.Value
            // in place of null, no errors and "delta" in OwnerData.
            Assert.Equal(DBNull.Value, g_Servidor.AS_ApplyUpdates("Clientes", "delta", 0, out lErrores, ref lDatos));
            Assert.Equal(0, lErrores);
            Assert.Equal("delta", lDatos);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Ingresar("ana");
            // The server joins the items of Data with commas.
            Assert.Equal("a,b", g_Servidor.AS_DataRequest("Clientes", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Ingresar("ana");
            // These are the names given to AbrirHost in the constructor, joined with commas.
            Assert.Equal("Clientes,Empleados", g_Servidor.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Ingresar("ana");
            object lDatos = "dueño";
            // The server returns OwnerData unchanged.
            Assert.Equal("dueño", g_Servidor.AS_GetParams("Clientes", ref lDatos));
        }

        [Fact]
        public void AS_RowRequest()
        {
            Ingresar("ana");
            object lDatos = null;
            // The server returns Row unchanged; Empleados is used here, the other served provider.
            Assert.Equal("fila", g_Servidor.AS_RowRequest("Empleados", "fila", 1, ref lDatos));
        }

        [Fact]
        public void AS_Execute()
        {
            Ingresar("ana");
            object lParams = "p";
            object lDatos = null;
            g_Servidor.AS_Execute("Clientes", "update", ref lParams, ref lDatos);
            // The server copies CommandText into OwnerData, which is how this void call shows that
            // it arrived.
            Assert.Equal("update", lDatos);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Ingresar("ana");
            g_Servidor.Dispose();
            // After Dispose, a call fails with COMException instead of reaching the server.
            Assert.Throws<COMException>(() => g_Servidor.Generic(new object[] { "x" }, out g_Datos));
        }

        #endregion

        #region "Reglas y errores"

        [Fact]
        public void Los_errores_llegan_como_COMException()
        {
            Ingresar("ana");
            object lDatos = null;
            // Nadie is not a served provider, so the server faults with Proveedor no servido; the
            // test expects that text inside a COMException.
            COMException lError = Assert.Throws<COMException>(() => g_Servidor.AS_GetParams("Nadie", ref lDatos));
            Assert.Contains("Proveedor no servido: Nadie", lError.Message);

            // A client on which Set_Appserver was never called also fails with COMException.
            Assert.Throws<COMException>(() => new KBpGamop().Generic(new object[] { "x" }, out g_Datos));
        }

        [Fact]
        public void DBNull_y_valores_sueltos_viajan_como_arreglo()
        {
            Ingresar("ana");
            int lRegistros;
            object lDatos = null;
            object lParams = DBNull.Value;
            // DBNull.Value sent as Params reaches the server as a one-item array whose item prints
            // as empty, giving "cmd {}" and RecsOut 1.
            Assert.Equal("cmd {}", g_Servidor.AS_GetRecords("Clientes", -1, out lRegistros, 0, "cmd", ref lParams, ref lDatos));
            Assert.Equal(1, lRegistros);
            lParams = "v";
            // A single value arrives as a one-item array, so "v" prints as {v}.
            Assert.Equal("cmd {v}", g_Servidor.AS_GetRecords("Clientes", -1, out lRegistros, 0, "cmd", ref lParams, ref lDatos));

            // Joining one empty item gives the empty string.
            Assert.Equal("", g_Servidor.AS_DataRequest("Clientes", DBNull.Value));
            g_Servidor.Generic(DBNull.Value, out g_Datos);
            // The DBNull item comes back as an empty string after the user.
            Assert.Equal(new object[] { "ana", "" }, g_Datos);
        }

        [Fact]
        public void Tras_perder_la_conexion_reingresa_y_reintenta()
        {
            Ingresar("ana");
            ReiniciarHost();
            int lRegistros;
            object lParams = "v";
            object lDatos = null;
            // The server refuses calls from a session without a login, so success here means the
            // client logged in again on the new host and sent the call a second time.
            Assert.Equal("cmd {v}", g_Servidor.AS_GetRecords("Clientes", -1, out lRegistros, 0, "cmd", ref lParams, ref lDatos));
        }

        /// <summary>
        /// Under Mono a dropped session first fails with TimeoutException. A change is not sent again,
        /// since the server may already have applied it, but the session is renewed for the next call.
        /// </summary>
        [Fact]
        public void Tras_un_tiempo_agotado_no_reenvia_cambios()
        {
            Ingresar("ana");
            ReiniciarHost();
            // The first call after the restart fails with the inactivity text.
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => g_Servidor.EjecutarSQL(new object[] { "insert" }, out g_Datos, out g_TxtError)).Message);
            // The next call succeeds, so the failed call left a new logged-in session behind.
            Assert.Equal(0, g_Servidor.EjecutarSQL(new object[] { "select 1" }, out g_Datos, out g_TxtError));

            ReiniciarHost();
            int lErrores;
            object lDatos = null;
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => g_Servidor.AS_ApplyUpdates("Clientes", "delta", 0, out lErrores, ref lDatos)).Message);
            // The same case for AS_ApplyUpdates: the first call fails, and the second gets the
            // usual DBNull.Value answer.
            Assert.Equal(DBNull.Value, g_Servidor.AS_ApplyUpdates("Clientes", "delta", 0, out lErrores, ref lDatos));
        }

        /// <summary>
        /// Under Mono a dropped session first fails with TimeoutException, which these calls do not retry.
        /// </summary>
        [Fact]
        public void Tras_perder_la_conexion_sin_reintento()
        {
            Ingresar("ana");
            ReiniciarHost();
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => g_Servidor.Generic(new object[] { "x" }, out g_Datos)).Message);

            // Set_Appserver and a new login start each case from a live session on the current
            // host.
            g_Servidor.Set_Appserver("localhost", g_Puerto.ToString());
            Ingresar("ana");
            ReiniciarHost();
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => g_Servidor.AS_GetProviderNames()).Message);

            g_Servidor.Set_Appserver("localhost", g_Puerto.ToString());
            Ingresar("ana");
            ReiniciarHost();
            object lParams = "p";
            object lDatos = null;
            // Only the exception type is checked here, not its text.
            Assert.Throws<COMException>(() => g_Servidor.AS_Execute("Clientes", "update", ref lParams, ref lDatos));
        }

        [Fact]
        public void Tras_un_ingreso_rechazado_la_reconexion_da_el_motivo()
        {
            Ingresar("");
            ReiniciarHost();
            // Usuario vacío is the text ProgramLogin gives an empty user, so the test expects that
            // refusal to reach the caller rather than the server's fault for a session without a
            // login.
            COMException lError = Assert.Throws<COMException>(() => g_Servidor.EjecutarSQL(new object[] { "x" }, out g_Datos, out g_TxtError));
            Assert.Contains("Usuario vacío", lError.Message);
        }

        #endregion
    }
}
