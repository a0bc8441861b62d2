/*
 * Exposes a WCF service to COM clients through the KNmSapce class, which forwards each call to the
 * channel held in com and turns WCF exceptions into COMException. Set_Appserver has to run first:
 * it stores the two connection values and builds the channel, and until then com is null.
 * ProgramLogin keeps its input in g_data_in so that InicializaServer can rebuild the channel from
 * the stored values and replay that login. Several methods react to a CommunicationException, and
 * some also to a TimeoutException, by calling InicializaServer and retrying the call once. Others
 * report the failure with the session-expiry text in Message. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;

using KactusDiscovery;

namespace KNmSapceBD
{
    /// <summary>
    /// AutoDual gives COM clients a dual class interface with early and late binding, and the
    /// ProgId lets script and late-bound callers create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BD1C8B5B-C032-4F4A-AD6A-BDB37494EF1F")]
    [ComVisible(true), ProgId("KNmSapceBD.KNmSapce")]
    public class KNmSapce : KNmSapceBD.IKNmSapce, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, and each reconnect replaces it. The contract
        /// requires a session, so a replacement channel opens a new session, which is why
        /// InicializaServer replays the login on it.
        /// </summary>
        private KNmSapceBD.ServiceReference.IAppServerService com = null;
        /// <summary>
        /// g_data_in holds the last input given to ProgramLogin. g_data_out receives the output of
        /// the replayed login, and InicializaServer inspects it.
        /// </summary>
        private object g_data_in, g_data_out = null;
        private string g_Txterror = "";

        /// <summary>
        /// Set_Appserver keeps both values so that InicializaServer can rebuild the channel with
        /// the same settings.
        /// </summary>
        private string g_valueA = "";
        private string g_valueB = "";

        /// <summary>
        /// Sent in place of the exception's own message, after its type name, when a call is not
        /// retried and asks the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel. A call made before Set_Appserver meets a null com, and the
        /// NullReferenceException reaches the method's general catch as a COMException.
        /// </summary>
        public KNmSapce()
        {
        }

        /// <summary>
        /// Rebuilds the channel and replays the stored login. If it fails, the exception leaves
        /// through the caller's catch block, so that caller makes no retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin can also throw a COMException itself, for a server fault or a bad cast,
            // and that exception propagates unchanged from here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // A result of 1 is a refused login. A communication or timeout failure during the
                // re-login makes ProgramLogin return 0 with an int 0 as its output, so it fails
                // the reconnect too instead of letting the caller retry on a channel with no login.
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // The old channel is aborted before the new one replaces com. This is also the path
            // InicializaServer takes on every reconnect.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<KNmSapceBD.ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }

        /// <summary>
        /// When the channel fails or times out, it reconnects and calls again once. The retry is
        /// not inside a try, so if it fails a second time the raw WCF exception reaches the COM
        /// caller, not a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent back as DBNull.Value, which COM interop marshals as a Null
                // variant rather than Empty.
                if (value == null) return DBNull.Value;
                else return value;
            }
            catch (FaultException ex)
            {
                // This catch must stay ahead of the CommunicationException catch. FaultException
                // derives from CommunicationException, so moving it lower would send server faults
                // down the reconnect path.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null) return DBNull.Value;
                else return value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null) return DBNull.Value;
                else return value;
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract wants a string and an object array, so COM Null and missing values are
            // normalized first.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] parametros;
            if ((Params is object[]) & !(Params is DBNull))
                parametros = (object[])Params;
            else
            {
                // Any value that is not an array is wrapped. For example, Params = 5 becomes { 5
                // }, DBNull becomes { "" } and null becomes { null }, while an object[] is passed
                // as it is.
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                object results = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is declared ref, but the client gets "" back whatever the server put into
                // parametros, so any values returned through it are dropped.
                Params = "";
                return results;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The same parametros array is sent again, so whatever the first attempt left in
                // it through ref is what goes to the server.
                object results = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return results;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object results = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return results;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _data;
            // Any Data that is not DBNull is cast to object[]. The cast runs before the try, so a
            // non-array value reaches the caller as an InvalidCastException and not as a
            // COMException, and a null Data passes through as a null array.
            if (!(Data is DBNull))
                _data = (object[])Data;
            else
            {
                _data = new object[1];
                _data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _data);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here is not retried. The caller gets a text
                // such as the exception's full type name followed directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a channel failure triggers the reconnect and the single retry. AS_GetParams
                // and AS_RowRequest below follow the same pattern.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A channel failure comes back with its own message, and Params and
        /// OwnerData go to the server by ref without any normalization.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region IKNmSapce Members

        /// <summary>
        /// The only method that reports transport failures through its return value and out
        /// parameters instead of throwing. InicializaServer relies on this when it replays the
        /// login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a later reconnect replays exactly what the caller
                // passed, even if the cast here fails.
                g_data_in = p_data_in;
                // A non-array input raises InvalidCastException, which the last catch turns into a
                // COMException carrying only the message.
                object[] _in = (object[])p_data_in;
                object[] _out;
                int result = com.ProgramLogin(_in, out _out, out p_txtError);
                p_data_out = _out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Both out parameters must be assigned before returning, and p_txtError carries
                // the transport error text back to the caller.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _in;
            // A COM Null is sent as { "" }. The cast for other inputs runs before the try, so a
            // non-array input escapes as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                _in = new object[1];
                _in[0] = "";
            }
            else
                _in = (object[])pDataIN;

            // No reconnect here: both channel failures and timeouts become a COMException built
            // from the type name and Message.
            try
            {
                object[] _out;
                int result = com.Generic(_in, out _out);
                pDataOUT = _out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From this method on, the type name and the text are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input comes back as a COMException
                // naming InvalidCastException.
                object[] _in = (object[])pArrPrograma;
                object[] _out;
                com.BuscarPathProgramaArreglo(_in, pStParams, pStTipUsua, pStCodUsua, out _out);
                pDataOUT = _out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same conversion to an array as BuscarPathProgramaArreglo, and failures never
                // reconnect. AsignaEmpresa below works the same way.
                object[] _in = (object[])pDataIN;
                return com.GenerarRMT(_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _in = (object[])pDataIN;
                com.AsignaEmpresa(_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on both a channel failure and a timeout, like
        /// AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _in = (object[])pDataIN;
                object[] _out;
                int result = com.EjecutarSQL(_in, out _out, out pStError);
                pDataOUT = _out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The array is cast again because the _in declared inside the try is out of scope
                // in this catch. The retry also assigns pStError, which the failed call left
                // unset.
                object[] _in = (object[])pDataIN;
                object[] _out;
                int result = com.EjecutarSQL(_in, out _out, out pStError);
                pDataOUT = _out;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] _in = (object[])pDataIN;
                object[] _out;
                int result = com.EjecutarSQL(_in, out _out, out pStError);
                pDataOUT = _out;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because WCF throws if Close is called on it. Neither path
        /// sets com back to null.
        /// </summary>
        public void Dispose()
        {
            if (com == null)
                return;
            else
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((ICommunicationObject)com).Close();
            }
        }
        #endregion
    }

    /// <summary>
    /// The COM-visible interface for the non-AS_ operations; the AS_ methods of KNmSapce implement
    /// Midas.IAppServer.
    /// </summary>
    [ComVisible(true), Guid("29E34BCD-9D95-4C9D-AB4F-79A1792DADB2")]
    public interface IKNmSapce
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
