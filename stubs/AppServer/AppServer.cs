// Stand-in for the application server, a host program that can't be had here: it implements the
// library's contract IAppServerService on net.tcp://localhost:PORT/ and answers from what it is sent.
// Usage: AppServer.exe PORT PROVIDER...
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KNmSapceBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        // What the service was sent, kept where a caller in the same process can read it.
        public static string[] Providers = new string[0];
        public static int Logins;
        public static string Salida, CommandText;
        public static object[] Empresa, Params;
        static readonly Dictionary<string, byte[]> Packets = new Dictionary<string, byte[]>();

        static void CheckProvider(string ProviderName)
        {
            if (Array.IndexOf(Providers, ProviderName) < 0)
                throw new FaultException("Unknown provider: " + ProviderName);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            lock (Packets) Packets[ProviderName] = (byte[])Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            AppServerService.CommandText = CommandText;
            AppServerService.Params = Params;
            byte[] packet;
            lock (Packets)
                if (!Packets.TryGetValue(ProviderName, out packet)) packet = new byte[0];
            RecsOut = packet.Length;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckProvider(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            AppServerService.CommandText = CommandText;
            Params = CommandText;
            Console.WriteLine("AS_Execute " + ProviderName + ": " + CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Interlocked.Increment(ref Logins);
            string user = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "No user given";
                return 1;
            }
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("Empty program code");
            Salida = pStCodProg;
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)(p + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN;
            Console.WriteLine("AsignaEmpresa: " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql)) throw new FaultException("Empty SQL text");
            pDataOUT = new object[] { sql };
            pStError = "";
            return 0;
        }

        public static ServiceHost Host(string port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Providers = new string[args.Length - 1];
            Array.Copy(args, 1, Providers, 0, Providers.Length);
            ServiceHost host = Host(args[0]);
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/");
            // With no console to read from (started in the background), run until killed.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            host.Close();
        }
    }
}
