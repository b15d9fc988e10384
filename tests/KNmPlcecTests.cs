using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPlcecBD;
using Xunit;

// Every test goes through KNmPlcec as its COM caller does, against a stand-in server process of its
// own on loopback: Mono's listener can't be restarted within one process, and now and then leaves a
// later connection to the same process unanswered.
public class KNmPlcecTests : IDisposable
{
    /// <summary>
    /// This text is expected inside the COMException message when a call meets a server that was
    /// restarted under an open session.
    /// </summary>
    const string Inactivity = "El tiempo de inactividad ha sido superado";
    /// <summary>
    /// The port is picked once per run. Every server, including restarted ones, listens where each
    /// client was told to connect.
    /// </summary>
    static readonly int Port = FreePort();
    /// <summary>
    /// Field initializers run before the constructor. The server is therefore listening before
    /// Set_Appserver.
    /// </summary>
    Process host = StartServer();
    readonly KNmPlcec server = new KNmPlcec();
    object data, owner;
    string error;

    /// <summary>
    /// The constructor only points the client at the server. Tests that need a session call Login
    /// themselves.
    /// </summary>
    public KNmPlcecTests() { server.Set_Appserver("localhost", Port.ToString()); }

    public void Dispose()
    {
        server.Dispose();
        StopServer();
    }

    /// <summary>
    /// Binding port 0 lets the system choose a free loopback port. The listener then gives the port
    /// up so the server can take it.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    void Login()
    {
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
        Assert.Equal("", error);
        server.AsignaEmpresa(new object[] { "01" });
    }

    static Process StartServer()
    {
        var process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + " " + Port)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        process.StandardOutput.ReadLine(); // printed once it listens
        return process;
    }

    void StopServer()
    {
        host.Kill();
        // Waiting for the exit frees the port before the next server binds it.
        host.WaitForExit();
    }

    /// <summary>
    /// The new process holds no sessions and no kept packets. The client's channel still points at
    /// the same port.
    /// </summary>
    void RestartServer()
    {
        StopServer();
        host = StartServer();
    }

    [Fact]
    public void LoginHandsBackTheServiceResultAndText()
    {
        Assert.Equal(1, server.ProgramLogin(new object[] { "", "" }, out data, out error));
        Assert.Equal("A user is required to log in", error);
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
        Assert.Equal(new object[] { "ana" }, data);
    }

    [Fact]
    public void LoginOnALostConnectionReturnsZeroWithTheTransportText()
    {
        Login();
        StopServer();
        try
        {
            // With no server, the result is still 0 and the transport's message arrives in error.
            // The finally block starts a server again so that Dispose has a process to stop.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
        finally { host = StartServer(); }
    }

    [Fact]
    public void FaultsBecomeComExceptionsWithTheFaultMessage()
    {
        Assert.Equal("Session is not logged in", Assert.Throws<COMException>(() => server.ActualizarSalidas("P1")).Message);
        Login();
        int recs;
        object parameters = DBNull.Value;
        Assert.Equal("Provider Nothing has nothing kept",
            Assert.Throws<COMException>(() => server.AS_GetRecords("Nothing", -1, out recs, 0, "", ref parameters, ref owner)).Message);
    }

    [Fact]
    public void AppliedUpdatesComeBackAsRecords()
    {
        Login();
        int errors, recs;
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clients", "packet", -1, out errors, ref owner));
        Assert.Equal(0, errors);
        object parameters = DBNull.Value;
        Assert.Equal("packet", server.AS_GetRecords("Clients", -1, out recs, 0, null, ref parameters, ref owner));
        Assert.Equal(1, recs);
        // The owner text below shows what was sent. DBNull params went out as one empty string,
        // and a null command arrived as '' rather than (none). After the call, parameters reads
        // "".
        Assert.Equal("", parameters);
        Assert.Equal("command '', 1 param(s): ", owner);
        parameters = 7;
        server.AS_GetRecords("Clients", -1, out recs, 0, "all", ref parameters, ref owner);
        // 7 goes out as the single param "7", and parameters again comes back as "".
        Assert.Equal("command 'all', 1 param(s): 7", owner);
        Assert.Equal("", parameters);
    }

    [Fact]
    public void ProviderCallsAnswerFromWhatIsKept()
    {
        Login();
        int errors;
        object parameters = 5;
        server.AS_ApplyUpdates("Orders", "rows", -1, out errors, ref owner);
        server.AS_Execute("Orders", "DELETE", ref parameters, ref owner);
        // AS_Execute kept 5 for Orders, and AS_GetParams returns it unchanged.
        Assert.Equal(5, server.AS_GetParams("Orders", ref owner));
        Assert.Contains("Orders", (string)server.AS_GetProviderNames());
        Assert.Equal("row 3", server.AS_RowRequest("Orders", "row 3", 1, ref owner));
        Assert.Equal("Orders: ", server.AS_DataRequest("Orders", DBNull.Value));
    }

    [Fact]
    public void GenericSendsDbNullAsOneEmptyString()
    {
        Login();
        Assert.Equal(1, server.Generic(DBNull.Value, out data));
        // DBNull.Value goes out as one empty string. The count is therefore 1, and the data is
        // user, company and "".
        Assert.Equal(new object[] { "ana", "01", "" }, data);
        Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out data));
    }

    [Fact]
    public void ProgramCallsReachTheServer()
    {
        Login();
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        server.ActualizarSalidas("P1");
        server.BuscarPathProgramaArreglo(new object[] { "P1" }, "?x", "U", "ana", out data);
        Assert.Equal(new object[] { "U/ana/P1?x" }, data);
        Assert.Equal(2, server.GenerarRMT(new object[] { "a", "b" }));
    }

    [Fact]
    public void EjecutarSqlRunsTheTextAndReportsItsError()
    {
        Login();
        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
        Assert.Equal(new object[] { "01", "SELECT 1" }, data);
        Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out data, out error));
        Assert.Equal("No SQL text to run", error);
    }

    [Fact]
    public void ALostSessionIsRebuiltWithTheSavedLogin()
    {
        Login();
        int errors, recs;
        RestartServer();
        // Mono reports the lost session as a timeout: the update is not sent again.
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Stock", "items", -1, out errors, ref owner)).Message);
        object parameters = DBNull.Value;
        // The fault names the missing packet rather than the missing login. This shows the client
        // logged in again with the saved user after the timeout.
        Assert.Equal("Provider Stock has nothing kept",
            Assert.Throws<COMException>(() => server.AS_GetRecords("Stock", -1, out recs, 0, "", ref parameters, ref owner)).Message);
        RestartServer();
        // The new server keeps nothing yet; its fault reaches the caller raw from the retry.
        Assert.Equal("Provider Stock has nothing kept",
            Assert.ThrowsAny<FaultException>(() => server.AS_GetRecords("Stock", -1, out recs, 0, "", ref parameters, ref owner)).Message);
        RestartServer();
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error)).Message);
        // The failed call left a rebuilt, logged-in session, so the repeat succeeds.
        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error));
        RestartServer();
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out data)).Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        server.Dispose();
        // After Dispose, calls raise a COMException whose message names ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
    }
}
