// Plays a COM client's part: Example.exe HOST PORT USER
using System;
using System.Text;
using KNmSapceBD;

class Example
{
    static void Main(string[] args)
    {
        // Host and port from the command line pick the net.tcp server that every later call on
        // this client goes to.
        KNmSapce client = new KNmSapce();
        client.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        int result = client.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + string.Join(",", (object[])dataOut) + " " + error);
        Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        string providers = (string)client.AS_GetProviderNames();
        Console.WriteLine("AS_GetProviderNames: " + providers);

        // Provider names come back comma-joined, so the first is used; an empty list gives an
        // empty name, which the server rejects with a COMException.
        string provider = providers.Split(',')[0];
        // DBNull.Value as parameters reaches the server as one empty string.
        object ownerData = "", parameters = DBNull.Value;
        int errorCount, recsOut;
        // AppServer keeps the last packet applied to each provider, so AS_GetRecords below returns
        // these bytes and prints "packet of" followed by the user.
        client.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes("packet of " + args[2]), -1, out errorCount, ref ownerData);
        byte[] packet = (byte[])client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords " + provider + ": " + Encoding.UTF8.GetString(packet));

        client.Dispose();
    }
}
