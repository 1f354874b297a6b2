/*
 * Lets COM callers reach a session-based WCF application-server service: a COM-visible class turns
 * the VARIANT-style object arguments into the object[] arrays the service contract expects and
 * forwards each call over one channel. A caller first calls Set_Appserver to build the channel,
 * then ProgramLogin, whose input is kept so that a later reconnect can log in again. Service
 * faults and unexpected errors are rethrown as COMException. Dropped connections and timeouts are
 * handled method by method: some methods rebuild the channel through InicializaServer and repeat
 * the call once, some rebuild it and report the error, and others only report it. Dispose releases
 * whichever channel is current.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace AppServerBridge
{
    /// <summary>
    /// COM clients bind to this contract; parameters typed object arrive as VARIANTs and are cast
    /// to object[] in the implementation before they reach the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("8CCB57B0-D187-47EA-940D-CE329BF8AF24")]
    public interface IAppServerClient
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's login code; on a dropped connection or a timeout it returns 0,
        /// with the integer 0 in p_data_out, instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError );
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes every public method of the class to COM through a generated dual class
    /// interface, including the AS_ methods that IAppServerClient does not declare.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmRirfuBD.KNmRirfu")]
    [Guid("8AC729EC-4F22-4F7F-8417-2826312EB3AB")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerClient : IAppServerClient, IAppServer, IDisposable
    {
        /// <summary>
        /// The current channel to the service. It is null until Set_Appserver runs and is replaced
        /// on each reconnect, so a service call made before Set_Appserver ends in the catch-all
        /// handler as a COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, which InicializaServer replays after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login; InicializaServer reads them to decide
        /// whether reconnecting failed.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The endpoint is kept from the last Set_Appserver call so InicializaServer can rebuild
        /// the channel to the same server.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text that replaces the exception's own message when several methods report a
        /// timeout or, in some of them, a dropped connection.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the object without a channel; COM creation needs a parameterless constructor, and
        /// Set_Appserver must be called before any service method.
        /// </summary>
        public AppServerClient()
        {

        }
        /// <summary>
        /// Rebuilds the channel to the stored endpoint and then logs in with the stored input, in
        /// that order, because the new channel has no session. It relies on ProgramLogin having run
        /// once. Any COMException it throws leaves the calling catch block in place of the
        /// exception that block was handling.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A login result of 1 counts as failure and surfaces the server's error text. So does
            // a second drop during reconnect, which ProgramLogin returns as 0 with 0 in p_data_out.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Each call aborts the old channel, releasing its session and connection, and builds a
            // fresh one. The contract requires a session, so the new channel carries none of the
            // old login state; that is why InicializaServer logs in again.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<IAppServerService>(host, port).Channel;
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException must be caught before CommunicationException, from which it derives;
            // a fault means the server answered, so it is reported by its message alone with no
            // reconnect.
            try
            {
                // A null result is swapped for DBNull.Value, which COM interop marshals as a null
                // VARIANT rather than an empty one.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and logs in again, but does not send the delta again: the server may
                // have applied it before the connection dropped, so the client gets the error.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is handled the same way as a dropped connection here.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other error gets its type name put directly before its message, with no
                // separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Null command text becomes an empty string, and a DBNull parameter list becomes ""
            // before it is wrapped. For example, DBNull gives ParamDat {""}, 5 gives {5}, and an
            // object[] is passed as it is.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] ParamDat;

            // A single non-array value is wrapped so the service always gets object[].
            if (Params is object[])
            {
                ParamDat = (object[])Params;
            }
            else
            {
                ParamDat = new Object[1];
                ParamDat[0] = Params;
            }

            try
            {
                object oResult;
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamDat, ref OwnerData);
                // Params is reset to "" after the call, so the caller gets back neither its own
                // list nor anything the service wrote into ParamDat.
                Params = "";
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a dropped connection the read is sent once more on the new channel, unlike
                // AS_ApplyUpdates and EjecutarSQL, which only reconnect. If that second attempt
                // fails, its exception leaves this catch block unwrapped, as a WCF exception
                // rather than a COMException.
                InicializaServer();
                object oResult;
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamDat, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same reconnect and the same single repeat.
                InicializaServer();
                object oResult;
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamDat, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Dat;
            // Data must be DBNull or an object[]. DBNull becomes {""}, while any other non-null,
            // non-array value fails this cast outside the try, so the InvalidCastException reaches
            // the caller unwrapped.
            if (!(Data is DBNull))
            {
                Dat = (object[])Data;
            }
            else
            {
 
                Dat = new object[1];
                Dat[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Dat);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The request is repeated once after reconnecting; a second failure propagates
                // unwrapped from this catch block.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Dat);
            }
            catch (System.TimeoutException Tex)
            {
                // Unlike a dropped connection, a timeout here is not retried; the caller gets the
                // exception type name followed by the fixed Message text.
                throw new COMException(Tex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The same single repeat after a reconnect as in AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the call once, passing OwnerData by ref again.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the row request once; a second failure is not wrapped.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects: a dropped connection is reported with its message
                // alone, and the channel is left as it is.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #region IAppServerClient Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast so that InicializaServer can repeat this
                // login after any later reconnect.
                g_data_in = p_data_in;
                // The login input must be an object[]; any other value makes the cast throw, and
                // the catch-all handler turns that into a COMException.
                object[] pDataIn = (object[])p_data_in;
                object[] pDataOut;
                int nResult = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return nResult;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // This handler does not reconnect: InicializaServer calls ProgramLogin, so
                // reconnecting from here would recurse on every failed attempt.
                p_data_out = 0;
                p_txtError = ex.Message;

                return 0;

            }
            catch (System.TimeoutException ex)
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
            object[] oDat;
            // A DBNull argument is sent as the one-element array {""}. Any other value must be an
            // object[], since this cast sits outside the try.
            if(pDataIN is DBNull)
            {
                 oDat = new object[1];
                 oDat[0]="";
            }else
            {
                 oDat = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int nResult = com.Generic(oDat, out pDataOut);
                pDataOUT = pDataOut;
                return nResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Generic does not reconnect; a dropped connection is reported with the fixed
                // Message text instead of the exception's own message.
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);                
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // This method and the ones after it put two spaces between the exception type name
                // and the text.
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
              com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast is inside the try, so an argument that is not an array surfaces as
                // a COMException from the catch-all handler; pDataOUT is set only when the call
                // returns.
                object[] pArrProg =( object[])pArrPrograma;
                object[] pDataOut;

                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The argument must be an object[]; the service's int result is passed back
                // unchanged.
                object[] pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
            
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The same cast rule as in GenerarRMT applies, and nothing is returned.
                object[] pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            try
            {
                // The cast is inside the try, so a non-array argument ends in the catch-all
                // COMException.
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                // The service fills pStError on a normal return.
                int pResult = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                
                return pResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Reconnects and logs in again, but does not run the SQL once more: the statement
                // may already have run on the server before the connection dropped.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
            catch (System.TimeoutException Tex)
            {
                // A timeout also reconnects without running the statement again, for the same
                // reason as a dropped connection.
                InicializaServer();
                throw new COMException(Tex.GetType().FullName + "  " + Tex.Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A faulted channel cannot be closed cleanly and Close would throw, so it is aborted
        /// instead; so is a channel whose connection dropped, where Close throws too. Only the
        /// current channel is released here; Set_Appserver aborts the channels it replaces.
        /// </summary>
        public void Dispose()
        {
            // com is not cleared after release, so a later Set_Appserver aborts this already
            // released channel before it builds a new one.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                {
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (System.ServiceModel.CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }

        #endregion
    }
}
