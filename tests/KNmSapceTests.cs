/*
 * Runs KNmSapce end to end against AppServerService hosted in this process: each test gets a new
 * host on a free loopback port and a client pointed at it, and Dispose aborts the host. The
 * service records what it receives in static fields, so tests read those fields to check what
 * reached the server. Those fields, the stored packets among them, are never reset between tests,
 * which is why Logins is only compared relatively. Restart reopens the host on the same port,
 * leaving the client with a session the new host does not know; the lost-session tests build on
 * that.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmSapceBD;
using Xunit;

// Drives KNmSapce as a COM client would, against the stand-in's service hosted on a free port.
public class KNmSapceTests : IDisposable
{
    /// <summary>
    /// Tail of the message KNmSapce throws when a lost session hits a call it does not retry.
    /// </summary>
    const string Idle = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly string port;
    ServiceHost host;
    readonly KNmSapce client = new KNmSapce();
    object dataOut;
    string error;

    public KNmSapceTests()
    {
        // Binding port 0 makes the OS pick an unused port; the listener is stopped so the service
        // host can bind that number.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        // Set before Host so CheckProvider accepts dspA and dspB; being static, the list is the
        // same for every test.
        AppServerService.Providers = new[] { "dspA", "dspB" };
        host = AppServerService.Host(port);
        client.Set_Appserver("localhost", port);
    }

    public void Dispose()
    {
        client.Dispose();
        // Abort tears the host down without waiting on the client's open session.
        host.Abort();
    }

    void Restart()
    {
        // A new host on the same port does not know the client's earlier session, so the client's
        // next call fails on its channel and goes through KNmSapce's lost-session handling.
        host.Abort();
        host = AppServerService.Host(port);
    }

    [Fact]
    public void ProgramLogin_AnswersOverTheChannel_AndGivesZeroOnALostSession()
    {
        // A non-empty user gives 0 and echoes the name; an empty one gives 1 with the server's
        // error text.
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin" }, out dataOut, out error));
        Assert.Equal(new object[] { "admin" }, dataOut);
        Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("No user given", error);

        // With the host gone the call cannot reach the server, yet KNmSapce returns 0 and reports
        // the failure only through error.
        host.Abort();
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void Generic_EchoesItsInput_AndSendsDBNullAsOneEmptyString()
    {
        Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out dataOut));
        Assert.Equal(new object[] { "a", 1 }, dataOut);
        // DBNull.Value as input reaches the service as one empty string, so the echo count is 1.
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
    }

    [Fact]
    public void PlainCalls_ReachTheServer()
    {
        // The server's clock is this process's clock, so a one-minute window around now suffices.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        client.ActualizarSalidas("PRG01");
        // Salida is a static on the service in this process, so the test reads what the server
        // stored.
        Assert.Equal("PRG01", AppServerService.Salida);
        client.BuscarPathProgramaArreglo(new object[] { "a", "b" }, "", "U", "1", out dataOut);
        Assert.Equal(new object[] { "a.exe", "b.exe" }, dataOut);
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        client.AsignaEmpresa(new object[] { "E1" });
        Assert.Equal(new object[] { "E1" }, AppServerService.Empresa);
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, dataOut);
    }

    [Fact]
    public void ProviderCalls_AnswerFromWhatTheyWereSent()
    {
        object owner = "own", parameters = "p";
        // Names come back comma-joined in the order the constructor set them.
        Assert.Equal("dspA,dspB", client.AS_GetProviderNames());
        Assert.Equal("a,b", client.AS_DataRequest("dspA", new object[] { "a", "b" }));
        Assert.Equal("own", client.AS_GetParams("dspA", ref owner));
        Assert.Equal("row", client.AS_RowRequest("dspA", "row", 0, ref owner));
        // The server replaces Params with the command text and that reaches the caller's ref;
        // owner, which the server leaves alone, comes back as sent.
        client.AS_Execute("dspB", "update t", ref parameters, ref owner);
        Assert.Equal("update t", parameters);
        Assert.Equal("own", owner);
    }

    [Fact]
    public void AS_ApplyUpdates_ThenAS_GetRecords_RoundTripsThePacket()
    {
        object owner = "own", parameters = new object[] { "x", 2 };
        int count, recsOut;
        // The service returns null here; KNmSapce hands the caller DBNull.Value instead.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("dspA", new byte[] { 1, 2, 3 }, -1, out count, ref owner));
        Assert.Equal(0, count);
        // RecsOut is the packet's length as the service counts it, 3 bytes here.
        Assert.Equal(new byte[] { 1, 2, 3 }, client.AS_GetRecords("dspA", -1, out recsOut, 0, "select", ref parameters, ref owner));
        Assert.Equal(3, recsOut);
        // The server received the two-element array, yet the caller's parameters comes back as an
        // empty string, unlike AS_Execute above.
        Assert.Equal("", parameters);
        Assert.Equal(new object[] { "x", 2 }, AppServerService.Params);
        Assert.Equal("own", owner);
    }

    [Fact]
    public void AS_GetRecords_WrapsParamsThatAreNoArray_AndSendsNullCommandTextAsEmpty()
    {
        object owner = "", parameters = DBNull.Value;
        int recsOut;
        // No test applies a packet to dspB, so the static Packets has none and an empty array
        // comes back; DBNull.Value params arrive as {""} and a null CommandText as "".
        Assert.Equal(new byte[0], client.AS_GetRecords("dspB", -1, out recsOut, 0, null, ref parameters, ref owner));
        Assert.Equal(new object[] { "" }, AppServerService.Params);
        Assert.Equal("", AppServerService.CommandText);
        // A value that is no array, such as 7, is wrapped as a one-element array.
        parameters = 7;
        client.AS_GetRecords("dspB", -1, out recsOut, 0, "c", ref parameters, ref owner);
        Assert.Equal(new object[] { 7 }, AppServerService.Params);
        Assert.Equal("", client.AS_DataRequest("dspB", DBNull.Value));
    }

    [Fact]
    public void AServerFault_ReachesTheClientAsACOMException()
    {
        object owner = "";
        // A FaultException thrown by the service arrives as a COMException with the same message,
        // from CheckProvider and from EjecutarSQL's empty-text check alike.
        Assert.Equal("Unknown provider: none", Assert.Throws<COMException>(() => client.AS_GetParams("none", ref owner)).Message);
        Assert.Equal("Empty SQL text", Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "" }, out dataOut, out error)).Message);
    }

    [Fact]
    public void ALostSession_IsRebuiltAndLoggedInAgain_OnCallsWithARetry()
    {
        client.ProgramLogin(new object[] { "admin" }, out dataOut, out error);
        int logins = AppServerService.Logins;
        // After the restart EjecutarSQL still succeeds, and Logins rising by exactly one shows
        // KNmSapce rebuilt the channel and replayed the earlier login once before retrying.
        Restart();
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 2" }, dataOut);
        Assert.Equal(logins + 1, AppServerService.Logins);
    }

    [Fact]
    public void AReplayedLoginAnsweredOne_ThrowsTheServersError()
    {
        // The login KNmSapce will replay is one the server answered with 1, so after Restart the
        // replay fails and AS_GetRecords throws the server's error text.
        client.ProgramLogin(new object[] { "" }, out dataOut, out error);
        Restart();
        object owner = "", parameters = "";
        int recsOut;
        Assert.Equal("No user given", Assert.Throws<COMException>(() => client.AS_GetRecords("dspA", -1, out recsOut, 0, "", ref parameters, ref owner)).Message);
    }

    [Fact]
    public void ALostSession_OnACallWithNoRetry_ThrowsTheIdleTimeMessage()
    {
        client.ProgramLogin(new object[] { "admin" }, out dataOut, out error);
        Restart();
        // Generic is not retried on a lost session: the message starts with "System." and ends
        // with the Idle text.
        string message = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out dataOut)).Message;
        Assert.StartsWith("System.", message);
        Assert.EndsWith(Idle, message);
    }

    [Fact]
    public void Dispose_ClosesTheChannel_SurvivesALostSession_AndIgnoresNoChannel()
    {
        // A client never given an application server can still be disposed.
        new KNmSapce().Dispose();
        client.Dispose();
        // After Dispose the channel is closed, so any further call raises COMException.
        Assert.Throws<COMException>(() => client.AS_GetProviderNames());

        KNmSapce lost = new KNmSapce();
        lost.Set_Appserver("localhost", port);
        lost.ProgramLogin(new object[] { "admin" }, out dataOut, out error);
        // The second login after the abort leaves this client's session lost; Dispose must still
        // return without throwing.
        host.Abort();
        lost.ProgramLogin(new object[] { "admin" }, out dataOut, out error);
        lost.Dispose();
    }
}
