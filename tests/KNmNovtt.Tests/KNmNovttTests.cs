using System.Net;
using System.Net.Sockets;
using KNmNovttBD;
using Xunit;

public class KNmNovttTests
{
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void LoginWithoutServerReturnsTheConnectionError()
    {
        int port = FreePort();
        var bridge = new KNmNovtt();
        bridge.Set_Appserver("localhost", port.ToString());

        int result = bridge.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error);

        Assert.Equal(0, result);
        Assert.Contains("net.tcp://localhost:" + port + "/KNmNovttWCF", error);
    }
}
