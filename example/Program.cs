// Does the desktop client's part: creates KNmSparg as the client does through COM, points it at the
// application server, logs in and calls each member once.
// Usage: example HOST PORT USER
using System;
using System.Runtime.InteropServices;
using System.Text;
using KNmSpargBD;

static class Program
{
    /// <summary>
    /// Renders an answer for the console: byte arrays as UTF-8 text, object arrays recursively,
    /// DBNull by name. For example, {"a", 1} prints as "{ a, 1 }".
    /// </summary>
    static string Show(object value)
    {
        if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes);
        if (value is object[] array) return "{ " + string.Join(", ", Array.ConvertAll(array, Show)) + " }";
        return value is DBNull ? "DBNull" : Convert.ToString(value);
    }

    static void Main(string[] args)
    {
        // HOST and PORT are required. Without them, args[0] throws IndexOutOfRangeException, which
        // the catch below does not handle, though finally still disposes server.
        string user = args.Length > 2 ? args[2] : "";
        KNmSparg server = new KNmSparg();
        try
        {
            server.Set_Appserver(args[0], args[1]);
            // These locals pass by ref through several calls, so each call sees what earlier ones
            // left in them.
            object dataOut, ownerData = "owner", updatesOwner = "owner", parameters = user, row = Encoding.UTF8.GetBytes("row");
            string error;
            int code = server.ProgramLogin(new object[] { user }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: {0} {1} {2}", code, Show(dataOut), error);
            // The remaining members need a logged-in session, so a nonzero code ends the run. The
            // finally block still disposes server.
            if (code != 0) return;

            // The company is kept for the session and appears in the answers that follow.
            server.AsignaEmpresa(new object[] { "empresa-" + user });
            Console.WriteLine("AsignaEmpresa: done");
            int recsOut, errorCount;
            Console.WriteLine("AS_GetRecords: {0} recs {1}", Show(server.AS_GetRecords("clientes", 10, out recsOut, 0, "select", ref parameters, ref ownerData)), recsOut);
            // The UTF-8 bytes of "row" serve as the delta here and as the row at AS_RowRequest.
            Console.WriteLine("AS_ApplyUpdates: {0} errors {1} owner {2}", Show(server.AS_ApplyUpdates("clientes", row, 0, out errorCount, ref updatesOwner)), errorCount, Show(updatesOwner));
            Console.WriteLine("AS_DataRequest: {0}", Show(server.AS_DataRequest("clientes", new object[] { user, 1 })));
            Console.WriteLine("AS_GetProviderNames: {0}", Show(server.AS_GetProviderNames()));
            Console.WriteLine("AS_GetParams: {0} owner {1}", Show(server.AS_GetParams("clientes", ref ownerData)), Show(ownerData));
            Console.WriteLine("AS_RowRequest: {0}", Show(server.AS_RowRequest("clientes", row, 1, ref ownerData)));
            // AS_GetRecords leaves parameters changed, so it is set back to the user before
            // AS_Execute.
            parameters = user;
            server.AS_Execute("clientes", "update", ref parameters, ref ownerData);
            Console.WriteLine("AS_Execute: params {0}", Show(parameters));
            Console.WriteLine("Generic: {0} {1}", server.Generic(new object[] { user, 2 }, out dataOut), Show(dataOut));
            Console.WriteLine("BuscarFechaServidor: {0}", server.BuscarFechaServidor());
            server.ActualizarSalidas("PROG-" + user);
            Console.WriteLine("ActualizarSalidas: done");
            server.BuscarPathProgramaArreglo(new object[] { "PROG-" + user }, "params", "A", user, out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: {0}", Show(dataOut));
            Console.WriteLine("GenerarRMT: {0}", server.GenerarRMT(new object[] { user, 3, "rmt" }));
            code = server.EjecutarSQL(new object[] { "select 1", user }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: {0} {1} {2}", code, Show(dataOut), error);
        }
        catch (COMException e)
        {
            Console.WriteLine("COMException: " + e.Message);
        }
        finally
        {
            // Dispose runs here so the session closes after a COMException or the early return
            // too.
            server.Dispose();
        }
    }
}
