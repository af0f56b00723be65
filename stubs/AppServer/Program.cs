// Stand-in for the application server behind IAppServerService: it hosts the contract on
// net.tcp://localhost:PORT/KNmSpargWCF (bound to 127.0.0.1 only), one service instance per session,
// and builds every answer from the session's user and company, the operation's name and the values
// it received. Usage: AppServer PORT; it runs until stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmSpargBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        string user;
        string company = "";
        readonly List<string> providers = new List<string>();

        static void Main(string[] args)
        {
            string address = "net.tcp://127.0.0.1:" + (args.Length > 0 ? args[0] : "8523") + "/KNmSpargWCF";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Text(object value)
        {
            if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes);
            if (value is object[] array) return string.Join(",", array.Select(Text));
            return value == null || value is DBNull ? "" : Convert.ToString(value);
        }

        // Checks the login, prints the call and returns its answer text.
        string Answer(string operation, params object[] values)
        {
            if (user == null) throw new FaultException("No ha iniciado sesion: " + operation);
            if (operation.StartsWith("AS_") && values.Length > 0 && !providers.Contains((string)values[0]))
                providers.Add((string)values[0]);
            string text = string.Join("|", new[] { user, company, operation }.Concat(values.Select(Text)));
            Console.WriteLine(text);
            return text;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = pDataIN != null && pDataIN.Length > 0 ? Text(pDataIN[0]) : "";
            pDataOUT = new object[] { login };
            if (login == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            user = login;
            pStError = "";
            Console.WriteLine(user + "|ProgramLogin");
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Answer("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Count;
            return Encoding.UTF8.GetBytes(Answer("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Answer("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            Answer("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Answer("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Answer("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Answer("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Answer("Generic", (object)pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Answer("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Answer("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Answer("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Answer("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Answer("AsignaEmpresa", (object)pDataIN);
            company = Text(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Answer("EjecutarSQL", (object)pDataIN) };
            pStError = "";
            return 0;
        }
    }
}
