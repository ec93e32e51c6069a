using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmNovttBD;
using KNmNovttWCF;
using Xunit;

// Each test starts the application server's stand-in on a free port and reaches it through KNmNovtt as the Delphi client does.
public class KNmNovttTests : IDisposable
{
    /// <summary>
    /// Chosen once as a field initializer, before the constructor runs, so the restart tests can
    /// start a new Server on the same port the bridge already points at.
    /// </summary>
    readonly int port = FreePort();
    /// <summary>
    /// Not readonly because two tests replace it with a restarted server, and Dispose must stop
    /// whichever one is current.
    /// </summary>
    Server server;
    readonly KNmNovtt bridge = new KNmNovtt();
    /// <summary>
    /// Passed by ref as OwnerData to every provider call; the tests never set it themselves.
    /// </summary>
    object owner;

    public KNmNovttTests()
    {
        server = Server.Start(port);
        bridge.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        server.Stop();
    }

    static int FreePort()
    {
        // Binding port 0 lets the operating system pick an unused port, which is read back and
        // released for the caller to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    int Login(string user, string password, out object dataOut, out string error)
    {
        return bridge.ProgramLogin(new object[] { user, password }, out dataOut, out error);
    }

    object[] Sql(string sql)
    {
        // A failing statement makes the test fail here instead of yielding an empty result; each
        // element of the answer is one row as an object[].
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { sql }, out object rows, out string error));
        return (object[])rows;
    }

    [Fact]
    public void LoginWithoutServerReturnsTheConnectionError()
    {
        // Nothing listens on this port, so the bridge's connection attempt fails.
        int freePort = FreePort();
        var unreachable = new KNmNovtt();
        unreachable.Set_Appserver("localhost", freePort.ToString());

        int result = unreachable.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error);

        Assert.Equal(0, result);
        Assert.Contains("net.tcp://localhost:" + freePort + "/KNmNovttWCF", error);
    }

    [Fact]
    public void LoginIsAcceptedOrRefused()
    {
        Assert.Equal(0, Login("ana", "clave", out object dataOut, out string error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        Assert.Equal("", error);

        Assert.Equal(1, Login("ana", "", out dataOut, out error));
        Assert.Empty((object[])dataOut);
        Assert.Equal("Usuario o clave no válidos", error);
    }

    [Fact]
    public void SavedNoveltiesAreReadBack()
    {
        Login("ana", "clave", out _, out _);
        bridge.AsignaEmpresa(new object[] { "01" });
        // GrabarNoved answers GenerarRMT's count of NOVEDADES rows for the chosen company: 1 after
        // this insert, 2 after the next. The saved row is the company, the three inputs and the
        // logged-in user.
        Assert.Equal(1, bridge.GrabarNoved(new object[] { "E1", "C100", 1500.5 }, out object saved));
        Assert.Equal(new object[] { "01", "E1", "C100", 1500.5, "ana" }, (object[])saved);
        // 20L because SQLite hands integers back as 64-bit values, so the row read back below
        // compares equal only to a long.
        Assert.Equal(2, bridge.GrabarNoved(new object[] { "E2", "C200", 20L }, out _));

        object parameters = DBNull.Value;
        var rows = (object[])bridge.AS_GetRecords("NOVEDADES", -1, out int recsOut, 0, null, ref parameters, ref owner);

        Assert.Equal(2, recsOut);
        Assert.Equal(new object[] { "01", "E2", "C200", 20L, "ana" }, (object[])rows[1]);
        Assert.Equal("", parameters);
        // Counting is per company: both rows belong to "01", none to "02".
        Assert.Equal(2, bridge.GenerarRMT(new object[] { "01" }));
        Assert.Equal(0, bridge.GenerarRMT(new object[] { "02" }));
    }

    [Fact]
    public void ProviderDataComesFromTheTables()
    {
        object delta = new object[] { new object[] { "01", "E1", "C1", 10L, "ana" }, new object[] { "01", "E2", "C2", 20L, "ana" } };
        Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("NOVEDADES", delta, 0, out int errorCount, ref owner));
        Assert.Equal(0, errorCount);

        Assert.Equal("NOVEDADES,SALIDAS", bridge.AS_GetProviderNames());
        Assert.Equal(new object[] { "PROGRAMA", "USUARIO", "FECHA" }, (object[])bridge.AS_GetParams("SALIDAS", ref owner));
        // Row 2 is the rowid of the second row inserted into the fresh table.
        Assert.Equal(new object[] { "01", "E2", "C2", 20L, "ana" }, (object[])bridge.AS_RowRequest("NOVEDADES", 2, 0, ref owner));
        // count(*) comes back from SQLite as a long, hence 2L.
        Assert.Equal(2L, bridge.AS_DataRequest("NOVEDADES", DBNull.Value));
    }

    [Fact]
    public void SqlIsExecuted()
    {
        object parameters = null;
        bridge.AS_Execute("NOVEDADES", "insert into NOVEDADES (EMPLEADO) values ('E9')", ref parameters, ref owner);
        Assert.Equal(new object[] { "E9", null }, (object[])Sql("select EMPLEADO, EMPRESA from NOVEDADES")[0]);

        Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select * from NADA" }, out object rows, out string error));
        Assert.Empty((object[])rows);
        Assert.Contains("no such table: NADA", error);
    }

    [Fact]
    public void ServerFaultBecomesComException()
    {
        object parameters = DBNull.Value;
        var e = Assert.Throws<COMException>(() => bridge.AS_GetRecords("NOVEDADES", -1, out _, 0, "select * from NADA", ref parameters, ref owner));
        Assert.Contains("no such table: NADA", e.Message);
    }

    [Fact]
    public void ExitsAndServerDateAreRecorded()
    {
        Login("ana", "clave", out _, out _);
        bridge.ActualizarSalidas("KNMNOVTT");

        var exit = (object[])Sql("select PROGRAMA, USUARIO from SALIDAS")[0];
        Assert.Equal(new object[] { "KNMNOVTT", "ana" }, exit);
        Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ProgramPathsAndGenericAnswer()
    {
        bridge.BuscarPathProgramaArreglo(new object[] { "KNMNOVTT", "KNMLIQUI" }, "/e:01", "A", "ana", out object paths);
        Assert.Equal(new object[] { "KNMNOVTT.exe /e:01", "KNMLIQUI.exe /e:01" }, (object[])paths);

        Assert.Equal(1, bridge.Generic(DBNull.Value, out object dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
    }

    [Fact]
    public void DroppedConnectionLogsInAgain()
    {
        Login("ana", "clave", out _, out _);
        server.Stop();
        // The new Server has a new empty database and a new service with no user.
        server = Server.Start(port);

        Assert.Empty(Sql("select * from NOVEDADES"));
        bridge.ActualizarSalidas("KNMNOVTT");
        Assert.Equal("ana", ((object[])Sql("select USUARIO from SALIDAS")[0])[0]);
    }

    [Fact]
    public void DroppedConnectionWithRefusedLoginThrows()
    {
        Login("", "", out _, out _);
        server.Stop();
        server = Server.Start(port);

        // The bridge's renewed login is refused too, and the call is expected to fail with the
        // refusal message.
        var e = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "select 1" }, out _, out _));
        Assert.Equal("Usuario o clave no válidos", e.Message);
    }

    // Lets the bridge's calls time out while the server is still busy with them.
    void ShortenTimeout()
    {
        // Reads the bridge's private field "com" by name; renaming that field breaks the tests
        // that use this helper.
        var channel = (IContextChannel)typeof(KNmNovtt).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
        channel.OperationTimeout = TimeSpan.FromMilliseconds(200);
    }

    [Fact]
    public void TimedOutChangesAreNotSentAgain()
    {
        Login("ana", "clave", out _, out _);
        ShortenTimeout();
        // The recursive CTE counts to ten million so the statement outlasts the 200 ms timeout;
        // count(*) yields one row, so exactly one 'E1' row is inserted.
        string slowInsert = "insert into NOVEDADES (EMPLEADO) select 'E1' from (with recursive c(x) as (select 1 union all select x + 1 from c where x < 10000000) select count(*) from c)";
        Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { slowInsert }, out _, out _));

        // The server is still running the insert, so the update waits behind it and times out too.
        bridge.Set_Appserver("localhost", port.ToString());
        // Repeated so the channel the bridge holds after Set_Appserver also gets the 200 ms
        // timeout.
        ShortenTimeout();
        object delta = new object[] { new object[] { "01", "E2", "C2", 20L, "ana" } };
        Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("NOVEDADES", delta, 0, out _, ref owner));

        // A single 'E1' row shows the timed-out insert ran only once, not again after the bridge
        // reconnected.
        Assert.Single(Sql("select * from NOVEDADES where EMPLEADO = 'E1'"));
    }

    [Fact]
    public void CallAfterDisposeThrows()
    {
        Login("ana", "clave", out _, out _);
        // After Dispose, any further call is expected to fail as a COMException rather than
        // reconnect.
        bridge.Dispose();

        Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "select 1" }, out _, out _));
    }
}
