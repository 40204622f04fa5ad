/*
 * Exposes a session-based WCF service to COM clients: each service method forwards its arguments
 * to the channel held in com and turns WCF failures into COMException. Set_Appserver must run
 * first, since it alone creates the channel and records the host and service name. ProgramLogin
 * records its input so that InicializaServer can later rebuild the channel and replay the same
 * login. Several methods answer a CommunicationException by reconnecting through InicializaServer
 * and sending the call once more; others only report the failure. Object arguments that arrive as
 * DBNull or as non-arrays are reshaped into object arrays before the call.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmPlcemBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmPlcemBD
{
    /// <summary>
    /// AutoDual publishes the class's public members, including the IAppServer methods, through a
    /// dual interface that both late-bound and early-bound COM clients can use.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("10932168-A2CD-4143-99FE-7F125F79BA09")]
    [ProgId("KNmPlcemBD.KNmPlcem")]
    public class KNmPlcem : IKNmPlcem, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name in timeout messages and, for some methods, in
        /// communication-failure messages; the Methods_Other region puts two spaces before it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Proxy for the remote service. It is assigned only by Set_Appserver and replaced on each
        /// reconnect, so every call uses whichever channel is current.
        /// </summary>
        IProgramGatewayService com;
        /// <summary>
        /// Login payload from the most recent ProgramLogin call, kept so InicializaServer can send
        /// it again. It is stored before the cast to an array is attempted.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receive the outputs of the login replayed by InicializaServer. Only g_Txterror is read,
        /// as the text of the COMException thrown when that login returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        String g_hostPort;
        String g_serviceName;

        #region Metodos()

        /// <summary>
        /// Creates no channel. Callers must invoke Set_Appserver, and normally ProgramLogin, before
        /// any service method, otherwise com is still null.
        /// </summary>
        public KNmPlcem()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then logs in again with the saved payload.
        /// Only a return of 1 throws. ProgramLogin reports transport errors and timeouts as 0, so a
        /// reconnect against an unreachable server returns normally and the failure surfaces on the
        /// caller's retry.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_hostPort, g_serviceName);
            Int32 intNroError = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (intNroError == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(String hostPort, String serviceName)
        {
            this.g_hostPort = hostPort;
            this.g_serviceName = serviceName;
            // Each call builds a new channel through ServiceWrapper and replaces the one held in
            // com.
            com = new ServiceWrapper<IProgramGatewayService>(hostPort, serviceName).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Retries once after re-login on CommunicationException. On TimeoutException it reconnects
        /// and logs in again but reports the timeout instead of resending, as the server may
        /// already have applied the delta. A second failure inside the catch propagates unwrapped,
        /// not as COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object varReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value, so the caller receives a null
                // variant rather than an empty one.
                if (varReturn == null)
                    return System.DBNull.Value;
                else
                    return varReturn;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of that one, and the compiler requires the derived type first. Because of
                // this order, a fault raised by the server is reported rather than triggering a
                // reconnect and resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                Object varReturn2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (varReturn2 == null)
                    return System.DBNull.Value;
                else
                    return varReturn2;
            }
            catch (TimeoutException tx)
            {
                this.InicializaServer();
                // The type name is joined to Message with no separator: "System.TimeoutException"
                // runs straight into the inactivity text.
                throw new COMException(tx.GetType().FullName + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string rather than null for CommandText. A DBNull
            // Params becomes an empty string, which the next step wraps into {""}.
            if (CommandText == null) CommandText = "";
            if ((Params is System.DBNull)) Params = "";

            Object[] Params_temp;

            // Any non-array value, including null, is wrapped in a one-element array.
            if (Params is Object[])
                Params_temp = (Object[])Params;
            else
            {
                Params_temp = new Object[1];
                Params_temp[0] = Params;
            }

            try
            {
                Object varReturn = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref Params_temp, ref OwnerData);
                // After a successful call, Params is always reset to an empty string; values the
                // service wrote back into Params_temp are not returned to the caller.
                Params = "";
                return varReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                Object varReturn = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref Params_temp, ref OwnerData);
                Params = "";
                return varReturn;
            }
            catch (TimeoutException )
            {
                // Unlike AS_ApplyUpdates and the other AS_ methods, a timeout here reconnects and
                // resends the same request once. An exception from that retry leaves the method
                // unwrapped.
                this.InicializaServer();
                Object varReturn = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref Params_temp, ref OwnerData);
                Params = "";
                return varReturn;
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] Data_temp;
            // This check and cast run before the try block. A Data value that is neither DBNull
            // nor an object array therefore raises InvalidCastException directly instead of a
            // COMException, and null passes through as a null array.
            if (!(Data is System.DBNull))
                Data_temp = (Object[])Data;
            else
            {
                Data_temp = new Object[1];
                Data_temp[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data_temp);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after re-login. A timeout, by contrast, is reported without
                // reconnecting, so the current channel stays in use.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_temp);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern: one resend after InicializaServer on
        /// CommunicationException, and no reconnect on timeout.
        /// </summary>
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
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference to the first call and again to the retry, so the caller
        /// sees what the attempt that succeeded returned.
        /// </summary>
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
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        /// <summary>
        /// Uses the same single retry after re-login as AS_GetParams. Row is passed through
        /// unchanged, without the DBNull or array reshaping done for Data and Params.
        /// </summary>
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
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a CommunicationException here is not retried. It is
        /// reported as a COMException carrying only its message, and com is left as it is.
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
            { throw new COMException(ex.Message); }
            catch (TimeoutException tx) { throw new COMException(tx.GetType().FullName + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }

        /// <summary>
        /// A faulted channel must be aborted because Close on a faulted WCF channel throws; in any
        /// other state the channel is closed normally. The casts assume the object from
        /// ServiceWrapper also implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
		
		
		/// <summary>
		/// Saves the payload in g_data_in first so InicializaServer can replay it. Transport
		/// failures and timeouts do not throw: they return 0, with the exception text in p_txtError
		/// and the boxed integer 0 in p_data_out. Other failures, including a non-array p_data_in,
		/// become a COMException carrying only the message.
		/// </summary>
		public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] pDataIN_Temp = (Object[])p_data_in;
                Object[] pDataOUT_out;
                Int32 intReturn = com.ProgramLogin(pDataIN_Temp, out pDataOUT_out, out p_txtError);
                p_data_out = pDataOUT_out;
                return intReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cx)
            { p_data_out = 0; p_txtError = cx.Message; return 0; }
            catch (TimeoutException tx)
            { p_data_out = 0; p_txtError = tx.Message; return 0; }
            catch (Exception exg)
            {
                throw new COMException(exg.Message);
            }
        }
    #region Generated Result Set Wrappers
        /// <summary>
        /// A DBNull input is sent as {""}. Anything else is cast to an object array before the try,
        /// so a non-array value escapes as InvalidCastException. No failure is retried, and
        /// communication and timeout errors both produce the type name followed by Message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] pDataIN_temp;
            if (pDataIN is System.DBNull)
            {
                pDataIN_temp = new Object[1];
                pDataIN_temp[0] = "";
            }
            else
                pDataIN_temp = (Object[])pDataIN;

            try
            {
                Object[] pDataOUT_out;
                Int32 intReturn = com.Generic(pDataIN_temp, out pDataOUT_out);
                pDataOUT = pDataOUT_out;
                return intReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + exg.Message);
            }
        }
        #endregion

    #region Methods_Other
        /// <summary>
        /// Apart from EjecutarSQL, the wrappers in this region report failures alike: server faults
        /// keep their own message, while communication, timeout and other errors become the type
        /// name, two spaces and then Message or the original text. None of them reconnects.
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
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + "  " + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + "  " + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        /// <summary>
        /// Forwards the program code unchanged. After a failure com is left as it is; only
        /// Set_Appserver or a retrying method's call to InicializaServer replaces it.
        /// </summary>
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
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + "  " + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + "  " +  Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma comes back as a
                // COMException whose text starts with System.InvalidCastException and two spaces.
                Object[] pArrPrograma_temp = (Object[])pArrPrograma;
                Object[] pDataOUT_out;
                com.BuscarPathProgramaArreglo(pArrPrograma_temp, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_out);
                pDataOUT = pDataOUT_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + "  " + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + "  " + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] pDataIN_temp = (Object[])pDataIN;
                return com.GenerarRMT(pDataIN_temp);
			}
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + "  " + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + "  " + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        /// <summary>
        /// Returns nothing. As in GenerarRMT, a non-array input is reported as a COMException
        /// rather than as a bare InvalidCastException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] pDataIN_temp = (Object[])pDataIN;
                com.AsignaEmpresa(pDataIN_temp);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cx)
            { throw new COMException(cx.GetType().FullName + "  " + Message); }
            catch (TimeoutException tx)
            { throw new COMException(tx.GetType().FullName + "  " + Message); }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        /// <summary>
        /// Retries once after re-login on transport failure. On timeout it reconnects and logs in
        /// again but reports the timeout instead of resending, as the server may still complete the
        /// statement. pDataIN is cast again in the retry because the try-scoped local is not
        /// visible there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError)
        {
            try
            {
                Object[] pDataIN_temp = (Object[])pDataIN;
                Object[] pDataOUT_out;
                Int32 intReturn = com.EjecutarSQL(pDataIN_temp, out pDataOUT_out, out pStError);
                pDataOUT = pDataOUT_out;
                return intReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // pStError and pDataOUT are set only by the attempt that succeeds. If the retry
                // throws, the exception leaves the method unwrapped, as in the other retrying
                // methods.
                this.InicializaServer();
                Object[] pDataIN_temp = (Object[])pDataIN;
                Object[] pDataOUT_out;
                Int32 intReturn =com.EjecutarSQL(pDataIN_temp, out pDataOUT_out, out pStError);
                pDataOUT = pDataOUT_out;
                return intReturn;
            }
            catch (TimeoutException tx)
            {
                // Because the reconnect happens before the throw, the caller's next call uses a
                // freshly logged-in channel, even though this statement is not resent.
                this.InicializaServer();
                throw new COMException(tx.GetType().FullName + "  " + Message);
            }
            catch (Exception exg)
            {
                throw new COMException(exg.GetType().FullName + "  " + exg.Message);
            }
        }
        #endregion
    }
}
