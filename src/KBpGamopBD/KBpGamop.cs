/*
 * Exposes a COM class that forwards each call to a session-based WCF channel of IWcfBridgeService.
 * It converts COM VARIANT arguments, such as DBNull and object-wrapped arrays, into object[]
 * arrays, and turns failures into COMException. Set_Appserver must run first, since it stores host
 * and port and creates the channel. ProgramLogin records its input in g_data_in, and
 * InicializaServer replays both steps to rebuild the session. Several methods catch a lost
 * connection, call InicializaServer and repeat the call once; the others only report the
 * inactivity message. Dispose closes or aborts the channel.
 */
using ComBridge.ServiceReference;
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace KBpGamopBD
{
    /// <summary>
    /// AutoDual puts the class's public methods, the IAppServer members among them, on a dual class
    /// interface, and the ProgId is the name COM clients create the object by.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpGamopBD.KBpGamop")]
    [Guid("4C6B8A42-2C14-4FB6-9E7C-40C495DCD7BA")]
    public class KBpGamop : IKBpGamop, IAppServer, IDisposable
    {
        #region "Constructor-Destructor"

        /// <summary>
        /// Shared by every forwarding call and null until Set_Appserver runs, so an earlier call
        /// fails with NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private IWcfBridgeService com = null;
        /// <summary>
        /// Holds the input of the most recent ProgramLogin call; InicializaServer replays it, and
        /// g_data_out and g_Txterror only receive that replayed login's outputs.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Kept by Set_Appserver so InicializaServer can rebuild the channel against the same
        /// endpoint.
        /// </summary>
        private string g_Host = null;
        private string g_Puerto = null;
        /// <summary>
        /// User-facing inactivity text appended after the exception type name when a timeout or
        /// lost connection is reported.
        /// </summary>
        private string g_MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBpGamop()
        {
        }

        /// <summary>
        /// Requires an earlier Set_Appserver and ProgramLogin; a replayed login returning 1 raises
        /// a COMException with the service's error text, so the callers' single retry never runs on
        /// a session that failed to log in.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Host, g_Puerto);
            if (ProgramLogin(g_data_in,
                             out g_data_out,
                             out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores host and port for later reconnects and replaces the channel. The old channel,
        /// possibly faulted, is aborted along with its session.
        /// </summary>
        public void Set_Appserver(string pHost, string pPuerto)
        {
            g_Host = pHost;
            g_Puerto = pPuerto;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            // The contract requires a session, so the new channel starts a new server session;
            // login state does not carry over, which is why InicializaServer logs in again after
            // this.
            ServiceWrapper<IWcfBridgeService> lServiceWrapper = new ServiceWrapper<IWcfBridgeService>(pHost, pPuerto);
            com = lServiceWrapper.Channel;
        }

        #endregion

        #region "Handler Eventos"

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion


        #region "Interface WCF_COM"

        /// <summary>
        /// Retries once on CommunicationException. On TimeoutException it only reconnects, since the
        /// server may already have applied the delta. Exceptions thrown by the reconnect or the retry
        /// are not caught, so they reach the COM caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object temp;
            try
            {
                temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM receives as a null VARIANT
                // rather than an empty one.
                if (temp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return temp;
                }
            }
            catch (System.ServiceModel.FaultException fault)
            {
                // This catch must stay ahead of the CommunicationException one because
                // FaultException derives from it; otherwise an error reported by the service would
                // trigger a reconnect and a repeated update.
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnect and log in again, then repeat the call once; ErrorCount and OwnerData
                // then come from the retry.
                InicializaServer();
                temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (temp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return temp;
                }
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                // The message is the type name followed directly by the inactivity text with no
                // separator, e.g. "System.TimeoutException" then the text.
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                // Any other error, such as the NullReferenceException when no channel exists yet,
                // is reported as type name plus message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike AS_ApplyUpdates, this reconnects and repeats the call on a timeout as well as on
        /// a lost connection, since reading records has no side effect to duplicate.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object lTemp;
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // Params always reaches the service as an array: an object[] passes unchanged, DBNull
            // becomes {""}, and any other value v becomes {v}, e.g. 5 gives {5}.
            if (Params is System.DBNull) { Params = ""; }
            object[] laoParams = (Params is object[]) ? (object[])Params : new object[] { Params };

            try
            {
                lTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref laoParams, ref OwnerData);
                // Params returns to the caller as "" no matter what the service sent back in
                // laoParams.
                Params = "";
                return lTemp;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                lTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref laoParams, ref OwnerData);
                Params = "";
                return lTemp;
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is handled the same as a lost connection: reconnect and repeat once.
                InicializaServer();
                lTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref laoParams, ref OwnerData);
                Params = "";
                return lTemp;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes {""}; any other value is cast to object[], and because the cast is
            // outside the try, a non-array value throws InvalidCastException to the caller without
            // COMException wrapping.
            object[] laoData = (!(Data is System.DBNull) ? (object[])Data : new object[] { "" });
            try
            {
                return com.AS_DataRequest(ProviderName, laoData);
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, laoData);
            }
            catch (System.TimeoutException ex)
            {
                // The channel is not rebuilt here on timeout; only the inactivity message is
                // raised.
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Like the other AS_ methods except AS_Execute, a lost connection leads to one
                // reconnect and a repeated request.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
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
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // OwnerData is passed again by reference, so the caller sees the value from the
                // retry.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as a plain object, with no array conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect or retry: a lost connection is reported with the channel's own message and
        /// com is left as is, so a later method that catches CommunicationException is what
        /// rebuilds it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// CommunicationException and TimeoutException return 1, a failed login, with the error text
        /// instead of throwing, so InicializaServer raises a network failure during re-login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login's input is what InicializaServer
                // replays later.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // A non-array input throws InvalidCastException, which the general catch reports
                // with only its message, without the type name.
                int ret = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On a network failure the out value is the integer 0, not an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes {""}; the cast runs before the try, so a non-array input throws
            // InvalidCastException unwrapped.
            object[] laoData = (pDataIN is System.DBNull ? new object[] { "" } : (object[])pDataIN);
            try
            {
                object[] plDataOUT;
                int ret = com.Generic(laoData, out plDataOUT);
                pDataOUT = plDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection here is reported as inactivity and does not trigger a
                // reconnect.
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, messages join the type name and the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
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
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument returns as a COMException
                // naming System.InvalidCastException.
                object[] pArrProg = (object[])pArrPrograma;
                object[] plDataOUT;
                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out plDataOUT);
                pDataOUT = plDataOUT;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged; no reconnect is tried on any failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] plDataIN = (object[])pDataIN;
                int liRespuesta = com.GenerarRMT(plDataIN);
                return liRespuesta;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] plDataIN = (object[])pDataIN;
                com.AsignaEmpresa(plDataIN);
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after a reconnect on connection loss; on timeout it only reconnects, since the
        /// server may already have run the statement. A failure in the reconnect or the retry is not
        /// wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] plDataOUT;
            int ret;

            try
            {
                // The cast sits inside the try, as in BuscarPathProgramaArreglo, so bad input is
                // wrapped by the general catch.
                object[] plDataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(plDataIN, out plDataOUT, out pStError);
                pDataOUT = plDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // pDataIN is cast again because plDataIN is scoped to the try block; an
                // InvalidCastException cannot occur here, since the first cast already succeeded.
                ret = com.EjecutarSQL((object[])pDataIN, out plDataOUT, out pStError);
                pDataOUT = plDataOUT;
                return ret;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + g_MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; a healthy
        /// one is closed so the session ends in an orderly way.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Relies on the channel object also implementing IClientChannel, as channels from
                // a WCF ChannelFactory do.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}
