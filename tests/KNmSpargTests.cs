/*
 * End-to-end xUnit tests that drive KNmSparg against the AppServer executable from the test's
 * output folder. xUnit builds one instance per test, so each test gets its own server process on
 * its own port, and every line the server prints is collected in printed. LoggedIn gives a client
 * whose session already passed the server's login check. The server answers with
 * user|company|operation|values text, so most tests compare that text directly. Freeze and the
 * StopServer/StartServer pair reproduce timed-out calls and lost sessions on a live client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Text;
using KNmSpargBD;
using Xunit;

// Each test creates KNmSparg as the desktop client does and points it at the application server's
// stand-in, run as its own process on a free loopback port.
public class KNmSpargTests : IDisposable
{
    /// <summary>
    /// The message ends with this text in the timeout and failure tests. Some members put it
    /// straight after the exception type name and others put it after two spaces, as 380 and 485
    /// show.
    /// </summary>
    const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly string port;
    readonly StringBuilder printed = new StringBuilder();
    Process host;

    public KNmSpargTests()
    {
        // Port 0 makes the OS pick an unused loopback port. The listener is stopped at once so
        // AppServer can bind the same number.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        StartServer();
    }

    public void Dispose()
    {
        StopServer();
    }

    void StartServer()
    {
        ManualResetEvent listening = new ManualResetEvent(false);
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
        // UseShellExecute must be false for RedirectStandardOutput to work. The port is the
        // server's only argument.
        host = new Process { StartInfo = new ProcessStartInfo(exe, port) { UseShellExecute = false, RedirectStandardOutput = true } };
        host.OutputDataReceived += (sender, e) =>
        {
            // The callback runs on a pool thread, so printed is locked here and wherever a test
            // reads it.
            lock (printed) printed.AppendLine(e.Data);
            // The server prints its first line only after host.Open, so any received line means
            // the endpoint is accepting calls.
            listening.Set();
        };
        host.Start();
        host.BeginOutputReadLine();
        // This waits up to 20 seconds for that first line and fails the test otherwise.
        Assert.True(listening.WaitOne(20000), "the application server did not start");
    }

    void StopServer()
    {
        // StopServer can run twice, once inside a test and again from Dispose, so Kill is skipped
        // when the process is already gone.
        if (!host.HasExited) host.Kill();
        // Waiting for exit frees the port before StartServer reuses it in
        // Lost_session_reconnects_and_replays_the_login.
        host.WaitForExit();
    }

    KNmSparg Connect()
    {
        KNmSparg server = new KNmSparg();
        server.Set_Appserver("localhost", port);
        return server;
    }

    KNmSparg LoggedIn(string user)
    {
        KNmSparg server = Connect();
        object dataOut;
        string error;
        // A session needs a login first, or the server faults every call with its not-logged-in
        // message.
        Assert.Equal(0, server.ProgramLogin(new object[] { user }, out dataOut, out error));
        return server;
    }

    // Freezes the server for three seconds and gives the client's next call one second, so that the
    // call times out with its request sent and the server runs it once it resumes.
    void Freeze(KNmSparg server)
    {
        ((IContextChannel)typeof(KNmSparg).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
        // This runs the system kill command, so it needs a Unix-like environment. SIGSTOP suspends
        // the server without closing its socket.
        Process.Start("kill", "-STOP " + host.Id).WaitForExit();
        // Resuming happens on a pool thread and is not awaited, so the calling test goes on while
        // the server is still stopped.
        ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(3000); Process.Start("kill", "-CONT " + host.Id); });
    }

    static string Text(object packet)
    {
        // AS_GetRecords answers with the UTF-8 bytes of the server's text.
        return Encoding.UTF8.GetString((byte[])packet);
    }

    [Fact]
    public void ProgramLogin_reaches_the_server_set_by_Set_Appserver()
    {
        object dataOut;
        string error;
        Assert.Equal(0, Connect().ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        // The server sends back the login it received as the only element of dataOut.
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void ProgramLogin_refused_returns_the_server_code_and_error()
    {
        object dataOut;
        string error;
        // An empty user makes the server refuse with code 1, and that code and message reach the
        // caller unchanged.
        Assert.Equal(1, Connect().ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Usuario no informado", error);
    }

    [Fact]
    public void AS_GetRecords_sends_params_as_an_array_and_clears_them()
    {
        KNmSparg server = LoggedIn("ana");
        int recsOut;
        object ownerData = "od", dbNull = DBNull.Value, single = 5, array = new object[] { "a", 7 };
        // The company is still empty, hence "ana||". The DBNull params become an empty field
        // between select and od. After the call, the ref argument holds "".
        Assert.Equal("ana||AS_GetRecords|clientes|10|2|select||od", Text(server.AS_GetRecords("clientes", 10, out recsOut, 2, "select", ref dbNull, ref ownerData)));
        Assert.Equal(10, recsOut);
        Assert.Equal("", dbNull);
        // A null CommandText shows as an empty field earlier in the text. The single value 5 is
        // sent as the field 5.
        Assert.EndsWith("|5|od", Text(server.AS_GetRecords("clientes", 1, out recsOut, 0, null, ref single, ref ownerData)));
        Assert.Equal("", single);
        // The array {"a", 7} is joined with commas by the server into a,7.
        Assert.EndsWith("|a,7|od", Text(server.AS_GetRecords("clientes", 1, out recsOut, 0, "", ref array, ref ownerData)));
        Assert.Equal("", array);
    }

    [Fact]
    public void AS_ApplyUpdates_returns_DBNull_for_a_null_result_with_errors_and_owner_data()
    {
        KNmSparg server = LoggedIn("ana");
        int errorCount;
        object ownerData = "od";
        // The server returns null, and the client turns it into DBNull.Value. The server also
        // writes its answer text into OwnerData, which comes back through the ref argument.
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("delta"), 3, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        Assert.Equal("ana||AS_ApplyUpdates|clientes|delta|3|od", ownerData);
        // A delta whose call timed out is not applied again.
        Freeze(server);
        Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("delta"), 3, out errorCount, ref ownerData)).Message);
    }

    [Fact]
    public void AS_DataRequest_sends_the_data_and_DBNull_as_an_empty_element()
    {
        KNmSparg server = LoggedIn("ana");
        Assert.Equal("ana||AS_DataRequest|clientes|x,1", server.AS_DataRequest("clientes", new object[] { "x", 1 }));
        // DBNull as Data leaves the field after the provider name empty.
        Assert.Equal("ana||AS_DataRequest|clientes|", server.AS_DataRequest("clientes", DBNull.Value));
    }

    [Fact]
    public void AS_GetProviderNames_returns_the_server_list()
    {
        KNmSparg server = LoggedIn("ana");
        object ownerData = "";
        // The server session records each AS_ provider name the first time it sees it, in call
        // order.
        server.AS_GetParams("clientes", ref ownerData);
        server.AS_GetParams("pedidos", ref ownerData);
        Assert.Equal("clientes,pedidos", server.AS_GetProviderNames());
    }

    [Fact]
    public void AS_GetParams_returns_the_answer_and_owner_data()
    {
        object ownerData = "od";
        Assert.Equal("ana||AS_GetParams|clientes|od", LoggedIn("ana").AS_GetParams("clientes", ref ownerData));
        // The server's AS_GetParams never assigns OwnerData, so the caller's value comes back
        // unchanged.
        Assert.Equal("od", ownerData);
    }

    [Fact]
    public void AS_RowRequest_sends_the_row_and_request_type()
    {
        object ownerData = "od";
        Assert.Equal("ana||AS_RowRequest|clientes|fila|4|od", LoggedIn("ana").AS_RowRequest("clientes", Encoding.UTF8.GetBytes("fila"), 4, ref ownerData));
    }

    [Fact]
    public void AS_Execute_returns_params_and_owner_data()
    {
        object parameters = "p", ownerData = "od";
        LoggedIn("ana").AS_Execute("clientes", "update", ref parameters, ref ownerData);
        // AS_Execute replaces Params with the answer text and leaves OwnerData as it was.
        Assert.Equal("ana||AS_Execute|clientes|update|p|od", parameters);
        Assert.Equal("od", ownerData);
    }

    [Fact]
    public void Generic_sends_the_array_and_DBNull_as_an_empty_element()
    {
        KNmSparg server = LoggedIn("ana");
        object dataOut;
        Assert.Equal(2, server.Generic(new object[] { "x", 1 }, out dataOut));
        Assert.Equal(new object[] { "ana||Generic|x,1" }, (object[])dataOut);
        // The server returns the length of the array it received, so 1 means DBNull was sent as a
        // one-element array whose element prints empty.
        Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "ana||Generic|" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_returns_the_server_clock()
    {
        // The server's DateTime.Now is read on the same machine, so a one-minute margin either way
        // is enough.
        Assert.InRange(LoggedIn("ana").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_sends_the_program_code()
    {
        LoggedIn("ana").ActualizarSalidas("PROG1");
        // The server's output is read asynchronously, so its line may arrive after the reply.
        Assert.True(SpinWait.SpinUntil(() => { lock (printed) return printed.ToString().Contains("ana||ActualizarSalidas|PROG1"); }, 10000));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_sends_programs_params_and_user()
    {
        object dataOut;
        LoggedIn("ana").BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "prm", "A", "U1", out dataOut);
        Assert.Equal(new object[] { "ana||BuscarPathProgramaArreglo|P1,P2|prm|A|U1" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_returns_the_server_code()
    {
        // The server returns the element count of the array, here 3.
        Assert.Equal(3, LoggedIn("ana").GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa_holds_for_the_session()
    {
        KNmSparg server = LoggedIn("ana");
        object dataOut;
        // The server sets the company only after printing, so only calls made after AsignaEmpresa
        // carry EMP1 in the second field.
        server.AsignaEmpresa(new object[] { "EMP1" });
        server.Generic(new object[] { "x" }, out dataOut);
        Assert.Equal(new object[] { "ana|EMP1|Generic|x" }, (object[])dataOut);
    }

    [Fact]
    public void EjecutarSQL_returns_code_output_and_error()
    {
        KNmSparg server = LoggedIn("ana");
        object dataOut;
        string error;
        Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana||EjecutarSQL|select 1" }, (object[])dataOut);
        Assert.Equal("", error);
        // A statement whose call timed out is not run again.
        Freeze(server);
        // Here the type name and the text are separated by two spaces, unlike in AS_ApplyUpdates.
        Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "insert" }, out dataOut, out error)).Message);
    }

    [Fact]
    public void Lost_session_reconnects_and_replays_the_login()
    {
        KNmSparg server = LoggedIn("ana");
        object parameters = "p", ownerData = "od";
        int recsOut;
        StopServer();
        StartServer();
        // The restarted process has no session, so the "ana" prefix shows that the client logged
        // in again before the call. The null CommandText gives the empty field before p.
        Assert.Equal("ana||AS_GetRecords|clientes|1|0||p|od", Text(server.AS_GetRecords("clientes", 1, out recsOut, 0, null, ref parameters, ref ownerData)));
    }

    [Fact]
    public void Failures_reach_the_client_as_COMException()
    {
        object dataOut;
        string error;
        KNmSparg notLoggedIn = Connect(), login = Connect(), generic = Connect(), fecha = Connect();
        // The server's fault message arrives as the COMException message, word for word.
        Assert.Equal("No ha iniciado sesion: GenerarRMT", Assert.Throws<COMException>(() => notLoggedIn.GenerarRMT(new object[] { "a" })).Message);

        StopServer();
        // With the server stopped, ProgramLogin does not throw. It returns 0, sets dataOut to the
        // integer 0 and puts a non-empty text in error.
        Assert.Equal(0, login.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
        // The pattern accepts any System exception type name, followed directly by the Inactividad
        // text.
        Assert.Matches(@"^System\.[\w.]+Exception" + Inactividad + "$", Assert.Throws<COMException>(() => generic.Generic(new object[] { "x" }, out dataOut)).Message);
        Assert.Matches(@"^System\.[\w.]+Exception  " + Inactividad + "$", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void Dispose_closes_the_session()
    {
        KNmSparg server = LoggedIn("ana");
        server.Dispose();
        // After Dispose, a call fails with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
    }
}
