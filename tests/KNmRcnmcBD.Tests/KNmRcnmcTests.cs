/*
 * Tests KNmRcnmc end to end against an AppServer Servidor running in the same process. xUnit
 * builds a new instance for each test, so every test gets its own free port, server and bridge,
 * and Dispose stops that server, closing its connections. Each connection has its own Servicio,
 * which refuses every call but ProgramLogin until a login on that connection, so most tests call
 * Login first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmRcnmcBD.Tests
{
    public class KNmRcnmcTests : IDisposable
    {
        readonly int puerto = PuertoLibre();
        readonly KNmRcnmc bridge = new KNmRcnmc();
        Servidor servidor;

        public KNmRcnmcTests()
        {
            servidor = new Servidor(puerto);
            servidor.Start();
            bridge.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            servidor.Stop();
        }

        /// <summary>
        /// Binds port 0 so the system picks a free port, then releases it for the Servidor, or for
        /// a bridge that should find nothing listening there.
        /// </summary>
        static int PuertoLibre()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Login()
        {
            // Servicio answers 0 and records the session only when the first element is a
            // non-empty user; the second element is not checked.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "usuario", "clave" }, out _, out _));
        }

        void ReiniciarServidor()
        {
            // Stop closes every open connection, which drops the bridge's channel, and the new
            // Servidor gives each new connection a fresh Servicio with no user yet.
            servidor.Stop();
            servidor = new Servidor(puerto);
            servidor.Start();
        }

        void AgotarTiempo()
        {
            // Reads the bridge's private field com by reflection and cuts its operation timeout to
            // one tick, so the next call through that channel times out.
            var canal = (IContextChannel)typeof(KNmRcnmc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
            canal.OperationTimeout = TimeSpan.FromTicks(1);
        }

        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroYElError()
        {
            var sinServidor = new KNmRcnmc();
            sinServidor.Set_Appserver("localhost", PuertoLibre().ToString());

            var val = sinServidor.ProgramLogin(new object[] { "usuario", "clave" }, out var data, out var error);

            // With nothing listening the bridge still returns 0 and sets data to the integer 0, so
            // only the non-empty error shows the failure.
            Assert.Equal(0, val);
            Assert.Equal(0, data);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ProgramLogin()
        {
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out _, out var error));
            Assert.Equal("Usuario no válido", error);

            Assert.Equal(0, bridge.ProgramLogin(new object[] { "usuario", "clave" }, out var data, out error));
            Assert.Equal(new object[] { "usuario", "clave" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void LecturaPorProveedor()
        {
            Login();
            object paramsIn = 5, owner = "dueño";

            // A single value sent as Params arrives as a one-element array, so Params.Length gives
            // recs 1; the ref Params comes back as an empty string while OwnerData is echoed
            // unchanged.
            Assert.Equal(new object[] { 5 }, bridge.AS_GetRecords("Clientes", -1, out var recs, 0, null, ref paramsIn, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("", paramsIn);
            Assert.Equal("dueño", owner);
            paramsIn = DBNull.Value;
            // DBNull.Value is sent as one empty string, here as in AS_DataRequest and Generic.
            Assert.Equal(new object[] { "" }, bridge.AS_GetRecords("Clientes", -1, out recs, 0, "", ref paramsIn, ref owner));
            paramsIn = new object[] { "a", 2 };
            Assert.Equal(new object[] { "a", 2 }, bridge.AS_GetRecords("Clientes", -1, out recs, 0, "", ref paramsIn, ref owner));
            Assert.Equal(2, recs);

            Assert.Equal("dueño", bridge.AS_GetParams("Facturas", ref owner));
            Assert.Equal("fila", bridge.AS_RowRequest("Facturas", "fila", 1, ref owner));
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("Pedidos", DBNull.Value));
            // Sesion adds a provider name only on its first use, so Clientes used three times and
            // Facturas twice each appear once, in order of first use; AS_GetProviderNames passes
            // no name and adds none.
            Assert.Equal(new object[] { "Clientes", "Facturas", "Pedidos" }, bridge.AS_GetProviderNames());
        }

        [Fact]
        public void EscrituraPorProveedor()
        {
            Login();
            object paramsIn = new object[] { 1 }, owner = "dueño";

            // Servicio returns null here, which the bridge hands back as DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Clientes", new object[] { "delta" }, 0, out var errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal("dueño", owner);

            bridge.AS_Execute("Clientes", "borrar", ref paramsIn, ref owner);
            Assert.Equal(new object[] { 1 }, paramsIn);
            Assert.Equal("dueño", owner);

            AgotarTiempo();
            var e = Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("Clientes", new object[] { "delta" }, 0, out _, ref owner));
            // A timeout surfaces as a COMException whose message starts with the exception's type
            // name.
            Assert.StartsWith("System.TimeoutException", e.Message);
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();

            Assert.Equal(2, bridge.EjecutarSQL(new object[] { "select 1", 7 }, out var data, out var error));
            Assert.Equal(new object[] { "select 1", 7 }, data);
            Assert.Equal("", error);

            AgotarTiempo();
            var e = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "select 1" }, out _, out _));
            Assert.StartsWith("System.TimeoutException", e.Message);
        }

        [Fact]
        public void Generic()
        {
            Login();

            Assert.Equal(1, bridge.Generic(DBNull.Value, out var data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Login();

            // The server answers with its own DateTime.Now on this same machine, so a minute
            // either way is enough.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramasYEmpresa()
        {
            Login();

            bridge.BuscarPathProgramaArreglo(new object[] { "prog" }, "", "A", "usuario", out var data);
            Assert.Equal(new object[] { "prog" }, data);
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            bridge.ActualizarSalidas("prog");
            bridge.AsignaEmpresa(new object[] { "empresa" });
        }

        [Fact]
        public void ConexionCaidaSeReconectaSoloDondeSeReintenta()
        {
            Login();
            ReiniciarServidor();
            object paramsIn = "a", owner = "dueño";

            // After the restart Generic and AS_Execute fail, while AS_GetRecords succeeds; that
            // needs the call to reach a new connection whose Servicio has seen a login, because
            // Sesion refuses every call before one.
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out _));
            Assert.Throws<COMException>(() => bridge.AS_Execute("Clientes", "", ref paramsIn, ref owner));
            Assert.Equal(new object[] { "a" }, bridge.AS_GetRecords("Clientes", -1, out _, 0, "", ref paramsIn, ref owner));

            ReiniciarServidor();
            // 1 is the length of the one-element array that EjecutarSQL echoes after a second
            // restart.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select 1" }, out _, out _));
        }

        [Fact]
        public void LlamadaSinLoginLlevaElErrorDelServidor()
        {
            var e = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            // The FaultException text from the session check arrives unchanged as the COMException
            // message.
            Assert.Equal("No hay una sesión abierta", e.Message);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            Login();

            bridge.Dispose();

            var e = Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 }));
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }
}
