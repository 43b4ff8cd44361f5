/*
 * Runs KSoInfac against a KSoInfacServer host opened in-process on a free loopback port. xUnit
 * makes a new instance for each test, so each test gets its own host and client, and Dispose tears
 * both down. The server faults any call but ProgramLogin from a session without a user, so most
 * tests log in first. Its call log and provider store are static and outlive each host, so the
 * tests use distinct provider names. Reabrir drops the client's session, and Demorada makes a call
 * outlast its timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KSoInfacBD;
using Xunit;

namespace KSoInfacBD.Tests
{
    public class KSoInfacTests : IDisposable
    {
        readonly int puerto = PuertoLibre();
        ServiceHost host;
        readonly KSoInfac kactus = new KSoInfac();

        public KSoInfacTests()
        {
            host = KSoInfacServer.KSoInfacServer.Abrir(puerto);
            kactus.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            kactus.Dispose();
            // Abort closes the host at once instead of waiting on open sessions as Close would.
            host.Abort();
        }

        static int PuertoLibre()
        {
            // Port 0 makes the OS pick a free port, and stopping the listener frees it for the
            // host.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        int Login(string usuario, string clave, out object datos, out string error)
        {
            return kactus.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", "clave", out datos, out error));
        }

        /// <summary>
        /// A new host on the same port drops the client's session, and the new server instance has
        /// no user until the client logs in again.
        /// </summary>
        void Reabrir()
        {
            host.Abort();
            host = KSoInfacServer.KSoInfacServer.Abrir(puerto);
        }

        // The server holds the call past the channel's timeout (1 s here), and processes it afterwards.
        void Demorada(Action llamada)
        {
            // Reads KSoInfac's private field com by name to cut the channel's OperationTimeout to
            // 1 s.
            IContextChannel canal = (IContextChannel)typeof(KSoInfac).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            ManualResetEvent tomado = new ManualResetEvent(false);
            // The task holds the lock that every server call's Anotar needs for 3 s. WaitOne makes
            // sure the lock is held before llamada runs, so the call outlasts the timeout.
            Task bloqueo = Task.Run(() =>
            {
                lock (KSoInfacServer.KSoInfacServer.Llamadas)
                {
                    tomado.Set();
                    Thread.Sleep(3000);
                }
            });
            tomado.WaitOne();
            try
            {
                llamada();
            }
            finally
            {
                bloqueo.Wait();
            }
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            object datos;
            string error;
            Assert.Equal(1, Login("ana", "", out datos, out error));
            Assert.Equal("Falta la clave", error);

            Assert.Equal(0, Login("ana", "clave", out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);

            // With the host gone, the client returns 1, sets datos to 0 and fills error instead of
            // throwing.
            host.Abort();
            Assert.Equal(1, Login("ana", "clave", out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AS_ApplyUpdates_Y_AS_GetRecords()
        {
            Login();
            int errores;
            object dueno = "";
            // The server's null arrives as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("CARGOS", "1;Jefe", 0, out errores, ref dueno));
            kactus.AS_ApplyUpdates("CARGOS", "2;Auxiliar", 0, out errores, ref dueno);
            Assert.Equal(0, errores);

            int leidos;
            object parametros = DBNull.Value;
            // Count 1 takes the first delta. Params comes back as an empty string whether
            // DBNull.Value or an array went in.
            Assert.Equal("1;Jefe", kactus.AS_GetRecords("CARGOS", 1, out leidos, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, leidos);
            Assert.Equal("", parametros);

            parametros = new object[] { "p" };
            // Count -1 returns every delta of the provider, joined with newlines.
            Assert.Equal("1;Jefe\n2;Auxiliar", kactus.AS_GetRecords("CARGOS", -1, out leidos, 0, "", ref parametros, ref dueno));
            Assert.Equal(2, leidos);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void OtrasLlamadasDelProveedor()
        {
            Login();
            int errores;
            object dueno = "";
            kactus.AS_ApplyUpdates("SEDES", "Norte", 0, out errores, ref dueno);
            kactus.AS_ApplyUpdates("SEDES", "Sur", 0, out errores, ref dueno);
            // The provider store is shared by all tests, so only the presence of SEDES is checked.
            Assert.Contains("SEDES", ((string)kactus.AS_GetProviderNames()).Split(','));
            // Row is a zero-based index, so 1 gives the second delta, Sur.
            Assert.Equal("Sur", kactus.AS_RowRequest("SEDES", 1, 0, ref dueno));

            object parametros = "ciudad=Cali";
            kactus.AS_Execute("SEDES", "UPDATE", ref parametros, ref dueno);
            Assert.Equal("ciudad=Cali", kactus.AS_GetParams("SEDES", ref dueno));

            Assert.Equal("a,b", kactus.AS_DataRequest("SEDES", new object[] { "a", "b" }));
            // DBNull.Value reaches the server as a one-element array holding an empty string, as
            // Generic shows, so the join is empty.
            Assert.Equal("", kactus.AS_DataRequest("SEDES", DBNull.Value));
        }

        [Fact]
        public void LlamadasDeKactus()
        {
            Login();
            object datos;
            Assert.Equal(2, kactus.Generic(new object[] { "x", 5 }, out datos));
            Assert.Equal(new object[] { "x", 5 }, (object[])datos);
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);

            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));

            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.False(string.IsNullOrEmpty(error));

            kactus.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOM01.exe", "NOM02.exe" }, (object[])datos);

            kactus.ActualizarSalidas("NOM01");
            kactus.AsignaEmpresa(new object[] { "EMP7" });
            // An object[] argument fills Anotar's params array directly, so EMP7 is logged without
            // brackets.
            Assert.Contains("ActualizarSalidas ana NOM01", KSoInfacServer.KSoInfacServer.Llamadas);
            Assert.Contains("AsignaEmpresa ana EMP7", KSoInfacServer.KSoInfacServer.Llamadas);
        }

        [Fact]
        public void ConexionCaida_EntraDeNuevoYReintenta()
        {
            Login();
            object dueno = "";
            int errores;
            object datos;
            string error;
            // The client reports the timed-out call as a COMException with this message.
            COMException agotado = Assert.Throws<COMException>(() => Demorada(() => kactus.AS_ApplyUpdates("PAGOS", "1;100", 0, out errores, ref dueno)));
            Assert.Contains("El tiempo de inactividad ha sido superado", agotado.Message);
            agotado = Assert.Throws<COMException>(() => Demorada(() => kactus.EjecutarSQL(new object[] { "DELETE FROM PAGOS" }, out datos, out error)));
            Assert.Contains("El tiempo de inactividad ha sido superado", agotado.Message);
            // After both timeouts, a plain call goes through again.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])datos);

            Reabrir();
            int leidos;
            object parametros = DBNull.Value;
            // VACIO has no deltas. The call succeeds only because the client logged in again on
            // the new session.
            Assert.Equal("", kactus.AS_GetRecords("VACIO", -1, out leidos, 0, "", ref parametros, ref dueno));

            Reabrir();
            // After a second restart, the test expects the timeout message instead.
            COMException caida = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", caida.Message);
        }

        [Fact]
        public void ErroresLleganComoCOMException()
        {
            // The server's fault for a call without login arrives as a COMException carrying its
            // text.
            COMException falla = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("La sesion no ha hecho ProgramLogin", falla.Message);

            Login();
            // Once disposed, the client throws COMException on further calls.
            kactus.Dispose();
            object datos;
            Assert.Throws<COMException>(() => kactus.Generic(new object[] { "x" }, out datos));
        }
    }
}
