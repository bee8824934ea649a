using System.Net;
using System.Net.Sockets;
using Xunit;

namespace KNmRcnmcBD.Tests
{
    public class KNmRcnmcTests
    {
        static int PuertoLibre()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroYElError()
        {
            var bridge = new KNmRcnmc();
            bridge.Set_Appserver("localhost", PuertoLibre().ToString());

            var val = bridge.ProgramLogin(new object[] { "usuario", "clave" }, out var data, out var error);

            Assert.Equal(0, val);
            Assert.Equal(0, data);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
