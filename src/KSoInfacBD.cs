/*
 * Adapts COM callers to the WCF service contract IKSoInfacWCF. Each public method forwards its
 * arguments over the channel held in com and hands back the result. COM variants are converted on
 * the way: DBNull or loose values become object arrays, and a null result can become DBNull.
 * Set_Appserver must run first, because it creates the channel. ProgramLogin should follow,
 * because it saves the login data that InicializaServer replays when some methods hit a
 * communication failure, rebuild the channel and retry once. Most failures reach the caller as
 * COMException, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KSoInfacBD.ServiceReference;

namespace KSoInfacBD
{
    /// <summary>
    /// AutoDual exposes the class members to COM through a dual interface, so scripting clients can
    /// bind late through the ProgId and compiled clients can bind to the vtable.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("62696290-f614-47e7-9771-a4b522d5188c")]
    [ProgId("KSoInfacBD.KSoInfac")]
    [ComVisible(true)]
    public class KSoInfac : IKSoInfac, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy created by Set_Appserver and replaced on every reconnect. It is null until
        /// Set_Appserver runs, so an earlier call fails with NullReferenceException, which the
        /// general catch of that method turns into COMException.
        /// </summary>
        private IKSoInfacWCF com;

        /// <summary>
        /// The server, port and login input saved here are the state InicializaServer needs to
        /// rebuild a broken session; g_data_out and g_Txterror only receive the output of the
        /// replayed login.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Text shown after the exception type name for timeouts and for some communication
        /// failures, in place of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Its retry branch is the model for the other AS_ methods: FaultException first, then
        /// reconnect and retry on CommunicationException, then timeout, then everything else.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant, so the caller gets an explicit Null.
                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                // The retry sits outside the try, so a second failure propagates as the original
                // .NET exception, not as COMException.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                    return DBNull.Value;
                else
                    return resultado;
            }
            catch (TimeoutException error)
            {
                // A timeout reconnects so the next call has a fresh session, but this update is
                // not resent; the caller only gets the message.
                InicializaServer();
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // Params is normalized into the object array the contract requires. For example,
            // DBNull becomes "" and then { "" }, the value 5 becomes { 5 }, and an existing
            // object[] { 1, 2 } is passed unchanged.
            if (Params is DBNull)
                Params = "";

            object[] automatizacion;

            if (Params is object[])
                automatizacion = (object[])Params;
            else
            {
                automatizacion = new object[1];
                automatizacion[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref automatizacion, ref OwnerData);
                // Params is reset to "" after each call, so whatever the service wrote back
                // through automatizacion is not returned to the COM caller.
                Params = "";
                return resultado;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref automatizacion, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref automatizacion, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data must be DBNull or an object array. The cast happens before the try, so any
            // other value escapes as InvalidCastException, not as COMException. DBNull becomes {
            // "" }.
            object[] automatizacion;
            if (!(Data is DBNull))
                automatizacion = (object[])Data;
            else
            {
                automatizacion = new object[1];
                automatizacion[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, automatizacion);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, automatizacion);
            }
            catch (TimeoutException error)
            {
                // A timeout here neither reconnects nor retries.
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// AS_Execute never reconnects: communication failures surface at once as COMException with
        /// the channel's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel with the saved server and port, then replays the saved login.
        /// ProgramLogin returns 1 on a failed login as well as on communication failures, so a
        /// reconnect that cannot reach the server ends here as COMException carrying the error
        /// text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The values are stored before the channel is built so InicializaServer can later call
        /// this again with the same endpoint.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            this.com = new ServiceWrapper<IKSoInfacWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// p_data_in is stored before the cast and the call, so even a failed login replaces the
        /// data a later reconnect will replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] pDataIN = (object[])p_data_in;
                Object[] pDataOUT;
                int tipo = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return tipo;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                // Communication failures and timeouts do not throw; they return 1 with the message
                // and a boxed 0 in p_data_out. InicializaServer relies on this to report failure.
                p_data_out = 0;
                p_txtError = error.Message;
                return 1;
            }
            catch (TimeoutException error)
            {
                p_data_out = 0;
                p_txtError = error.Message;
                return 1;
            }
            catch (Exception error)
            {
                throw new COMException(error.Message);
            }
        }

        /// <summary>
        /// DBNull input is replaced by { "" }; any other value must be an object array. The cast
        /// sits outside the try, so a wrong type is not turned into COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pDataINAux;
            if (pDataIN is DBNull)
            {
                pDataINAux = new object[1];
                pDataINAux[0] = "";
            }
            else
                pDataINAux = (object[])pDataIN;

            try
            {
                Object[] pDataOUTAux;
                int tipo = com.Generic(pDataINAux, out pDataOUTAux);

                pDataOUT = pDataOUTAux;

                return tipo;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                // Generic and the methods after it, except EjecutarSQL, do not reconnect on
                // communication failures; they report the timeout Message instead.
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                // These messages put two spaces between the type name and the text, unlike the AS_
                // methods.
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches the caller as
                // COMException whose text begins with System.InvalidCastException.
                object[] pArrProgramaAux = (object[])pArrPrograma;
                object[] pDataOUTAux;
                com.BuscarPathProgramaArreglo(pArrProgramaAux, pStParams, pStTipUsua, pStCodUsua, out pDataOUTAux);
                pDataOUT = pDataOUTAux;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // A null pDataIN casts to a null array without error and is sent as is.
                object[] pDataINAux = (object[])pDataIN;
                return com.GenerarRMT(pDataINAux);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataINAux = (object[])pDataIN;
                com.AsignaEmpresa(pDataINAux);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataINAux = (object[])pDataIN;
                object[] pDataOUTAux;
                int tipo = com.EjecutarSQL(pDataINAux, out pDataOUTAux, out pStError);
                pDataOUT = pDataOUTAux;
                return tipo;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException)
            {
                // Like AS_GetRecords, a communication failure reconnects and retries once. The
                // input is cast again because locals of the try block are out of scope here.
                InicializaServer();
                object[] pDataINAux = (object[])pDataIN;
                object[] pDataOUTAux;
                int tipo = com.EjecutarSQL(pDataINAux, out pDataOUTAux, out pStError);
                pDataOUT = pDataOUTAux;
                return tipo;
            }
            catch (TimeoutException error)
            {
                // A timeout reconnects for later calls but does not rerun the statement, so the
                // caller must decide whether to repeat it.
                InicializaServer();
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A channel in the Faulted state must be aborted, because Close on a faulted WCF channel
        /// throws. The cast assumes the proxy from Set_Appserver implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Only the current channel is released; channels replaced earlier by Set_Appserver
                // are not touched here.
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

    }

    /// <summary>
    /// COM interface for the members KSoInfac adds beyond Midas.IAppServer. The fixed Guid keeps
    /// its identity stable for registered clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("cb06a88c-7388-45a9-954a-d85ea6c0462e")]
    public interface IKSoInfac
    {
        /// <summary>
        /// Must be called before any other member, since it creates the service channel.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// A return of 1 means the login failed, with p_txtError holding the reason.
        /// </summary>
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
