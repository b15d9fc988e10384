/*
 * Exposes a COM client that forwards each call to a WCF session channel and turns its failures
 * into COMException. Set_Appserver opens the channel and must run first; ProgramLogin then records
 * the login data, so InicializaServer can reopen the channel and replay that login when a call
 * hits a communication failure. Arguments arrive from COM as object and are cast to, or wrapped
 * into, the object[] the service contract expects, with DBNull usually sent as a one-element array
 * holding an empty string. Only some methods reconnect and retry once; the others just report the
 * failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPlcecBD;
using KNmPlcecBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmPlcecBD
{
    [ComVisible(true)]
    [ProgId("KNmPlcecBD.KNmPlcec")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2308EAB2-96DC-4537-9A88-79B54E3FA59F")]
    public class KNmPlcec : IKNmPlcec, IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel used by every forwarded call and by Dispose; null until Set_Appserver runs,
        /// and replaced on each later call to it.
        /// </summary>
        private IKNmPlcecWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can send the same login again after
        /// reconnecting.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Receives the replayed login's error text, which becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer.
        /// </summary>
        string g_host;
        string g_port;
       
        
        /// <summary>
        /// User-facing inactivity notice appended after the exception type name for timeouts and,
        /// in several methods, communication failures; some methods put two spaces before it,
        /// others none.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// COM creation through the ProgId needs this public parameterless constructor; it opens no
        /// channel, so Set_Appserver must be called before anything else.
        /// </summary>
        public KNmPlcec()
        {
           
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login. Only a login
        /// result of 1 throws; any other result, including the 0 that ProgramLogin returns when its
        /// own call loses the connection or times out, lets the caller continue. ProgramLogin must
        /// have run at least once so g_data_in holds the login array.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host,g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
               throw new COMException(g_Txterror);
        }
        #region IKNmPlcec Members

        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built so a later reconnect targets the same endpoint.
            g_host = host;
            g_port = port;
            // A new channel replaces the old one, which is aborted, faulted or not.
            if (com != null) ((IClientChannel)com).Abort();
            // The channel is also cast to IClientChannel here and in Dispose, so the object
            // ServiceWrapper returns must implement both interfaces.
            com = new ServiceWrapper<IKNmPlcecWCF>(host, port).Channel;
        }

        #endregion

        #region IAppServer Members

        /// <summary>
        /// A communication failure triggers one reconnect and one retry. An exception thrown by the
        /// retry is not caught by the sibling handlers, so it reaches COM as a raw exception. A
        /// timeout reconnects without a retry, as the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object R = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent back as DBNull.Value, so the COM client gets a Null
                // variant instead of Empty.
                if (R == null) return DBNull.Value; 
                return R;
            }
             catch(FaultException E)
            {
                // FaultException derives from CommunicationException, so this handler has to
                // precede the communication handler; it passes on the server's message with no
                // type name.
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {InicializaServer();
            object R = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (R == null) return DBNull.Value;
            return R;
            }
            catch (TimeoutException E)
            {InicializaServer();
            throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E)
            {
                // Any other exception reaches COM as its type name directly followed by its
                // message.
                throw new COMException(E.GetType().FullName + E.Message);
            }
            
        }



        /// <summary>
        /// Normalizes the COM arguments before the call: a null CommandText is sent as an empty
        /// string and Params always travels as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull is first turned into an empty string so the branch below wraps it: DBNull
            // gives {""}, a boxed 7 gives {7}, and an object[] is passed unchanged.
            if (Params is DBNull) Params = "";
            object[] myParams;
            if (Params is object[] && !(Params is DBNull))
                myParams = (object[])Params;
            else
            {
                myParams = new Object[1];
                myParams[0] = Params;
            }
            try
            {
                object RC =com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                // The caller's Params always comes back as an empty string, whatever the server
                // wrote into myParams.
                Params = "";
                return RC;
            }
             catch(FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {InicializaServer();
            object RC = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
            Params = "";
            return RC;
            }
            catch (TimeoutException)
            {InicializaServer();
            // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read once; an
            // exception from either retry is not wrapped in a COMException.
            object RC = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
            Params = "";
            return RC;
            }
            catch (Exception E)
            {
                throw new COMException(E.GetType().FullName + E.Message);
            }
        
         
        }

        public object AS_DataRequest(string ProviderName,object Data)
        {
            object[] myParams;
            // Any Data other than DBNull must be an object[]; the cast runs before the try, so a
            // wrong type reaches COM as an unwrapped InvalidCastException.
            if ((!(Data is DBNull)))
                myParams = (object[])Data;
            else
            {
                // DBNull is sent as a single empty-string element.
                myParams = new Object[1];
                myParams[0] = "";
            }
            try { return com.AS_DataRequest(ProviderName, myParams); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once; a failure of the retry is not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, myParams);
            }
            catch (TimeoutException E)
            {
                // A timeout neither reconnects nor retries.
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
        }

        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry-once pattern as AS_DataRequest, with the same timeout
                // handling; AS_GetParams and AS_RowRequest follow it too.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
          
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {InicializaServer();
            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
        }

        /// <summary>
        /// Never reconnects: a communication failure is reported with its own message rather than
        /// the inactivity notice.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
        }

        #endregion

        #region IKNmPlcec Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer replays this input even if this
                // login fails.
                g_data_in = p_data_in;
       
                // The cast runs inside the try, so input that is not an object[] becomes a
                // COMException carrying only the exception message.
                object[] myParams = (object[])p_data_in;
                object[] myDataOut;
                int ret=com.ProgramLogin(myParams, out myDataOut, out p_txtError);
                p_data_out = myDataOut;
                return ret;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }

            catch (CommunicationException E)
            {
                // A lost connection or timeout does not throw: the method returns 0 with the
                // exception message in p_txtError and a boxed 0 in p_data_out.
                p_data_out = 0;
                p_txtError = E.Message;
                return 0;
            }
            catch (TimeoutException E)
            {
                p_data_out = 0;
                p_txtError = E.Message;
                return 0;
            }
           
            
            catch (Exception E) {throw new COMException(E.Message); }
           
           
           
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] myParams;
            // DBNull is sent as {""}; any other input must be an object[], and the cast, outside
            // the try, throws unwrapped otherwise.
            if (pDataIN is DBNull)
            {
                myParams = new Object[1];
                myParams[0] = "";
            }
            else myParams = (object[])pDataIN;
            try
            {
                object[] myDataOut;
                int ret = com.Generic(myParams, out myDataOut);
                pDataOUT = myDataOut;
                return ret;
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                // No reconnect: connection loss and timeout both report the inactivity notice
                // after the type name.
                throw new COMException(E.GetType().FullName + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + Message);
            }
          
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + E.Message); }
           
            
        }

        /// <summary>
        /// Wraps failures like Generic without reconnecting; in this method and the four after it,
        /// two spaces separate the type name from the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try { return com.BuscarFechaServidor(); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
           
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out object pDataOUT)
        {
            try 
            {
                // Inside the try, so a wrong argument type is wrapped as a COMException.
                object[] myParams = (object[])pArrPrograma;
                object[] myDataOut;
                com.BuscarPathProgramaArreglo(myParams, pStParams, pStTipUsua, pStCodUsua, out myDataOut);
                pDataOUT = myDataOut; 
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
           
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
        
        }

        public int GenerarRMT(object pDataIN)
        {
            try 
            {
                // Same no-reconnect wrapping as BuscarFechaServidor; the cast sits inside the try.
                object[] myParams = (object[])pDataIN;
                return com.GenerarRMT(myParams);
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
      
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
           
          
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try 
            {
                // Like GenerarRMT, one object[] argument and no reconnect on failure.
                object[] myParams = (object[])pDataIN;
                
                com.AsignaEmpresa(myParams);
                
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + Message);
            }
           
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
           
           
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects and retries once on a communication failure, and
        /// reconnects without a retry on a timeout, as the server may already have run the statement.
        /// A failure in the retry is not wrapped in a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] myParams = (object[])pDataIN;
                object[] mydataout;
                int RC;
                RC = com.EjecutarSQL(myParams, out mydataout,out pStError);
                pDataOUT = mydataout;
                return RC;
                
            }
            catch (FaultException E)
            {
                throw new COMException(E.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The array is cast again because the try block's myParams is out of scope in this
                // handler.
                object[] myParams = (object[])pDataIN;
                object[] mydataout;
                int RC;
                RC = com.EjecutarSQL(myParams, out mydataout, out pStError);
                pDataOUT = mydataout;
                return RC;
            }
            catch (TimeoutException E)
            {
                // Reconnecting here also replays the login, so the next call uses the fresh
                // channel.
                InicializaServer();
                throw new COMException(E.GetType().FullName + Message);
            }
       
            
            catch (Exception E) { throw new COMException(E.GetType().FullName + "  " + E.Message); }
           
        }

        /// <summary>
        /// A faulted channel cannot be closed, so it is aborted. Close on an open channel may
        /// itself throw on a network error; the channel is then aborted and the error passed on.
        /// </summary>
        public void Dispose()
        {
           
            // com is null when Set_Appserver never ran, leaving nothing to close.
            if (com != null)
            {

                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {

                    try { ((IClientChannel)com).Close(); }
                    catch (Exception) { ((IClientChannel)com).Abort(); throw; }
                }
            }


        }

     

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

       
        #region IDisposable Members


        #endregion
    }


}
