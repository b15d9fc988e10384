// Stand-in for the application server behind IKNmPlcecWCF, which can't be had here. It hosts the
// library's own contract over net.tcp with one service instance per session and answers each call
// from what the call sends and what the session or the server holds. Start: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPlcecBD.ServiceReference;

namespace AppServer
{
    // Mono hands a FaultException's text to the client only with exception detail included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmPlcecWCF
    {
        // Kept by the server for every session: each provider's packet, and its last command's params.
        static readonly Dictionary<string, object> Packets = new Dictionary<string, object>();
        static readonly Dictionary<string, object> CommandParams = new Dictionary<string, object>();

        string user;
        string company = "";

        static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmPlcecWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKNmPlcecWCF");
            host.Open();
            Console.WriteLine("Stand-in app server listening on port " + args[0]);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        void LoggedIn()
        {
            if (user == null) throw new FaultException("Session is not logged in");
        }

        static object Kept(Dictionary<string, object> kept, string providerName)
        {
            lock (kept)
            {
                object value;
                if (!kept.TryGetValue(providerName, out value))
                    throw new FaultException("Provider " + providerName + " has nothing kept");
                return value;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            pStError = "";
            if (name == "")
            {
                pStError = "A user is required to log in";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            lock (Packets) Packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object packet = Kept(Packets, ProviderName);
            RecsOut = 1;
            OwnerData = string.Format("command {0}, {1} param(s): {2}",
                CommandText == null ? "(none)" : "'" + CommandText + "'", Params.Length, string.Join(",", Params));
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return ProviderName + ": " + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (Packets) return string.Join(",", Packets.Keys.OrderBy(k => k));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return Kept(CommandParams, ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            Kept(Packets, ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            lock (CommandParams) CommandParams[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            string sql = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            pStError = "";
            if (sql == "")
            {
                pStError = "No SQL text to run";
                return 1;
            }
            pDataOUT = new object[] { company, sql };
            return 0;
        }
    }
}
