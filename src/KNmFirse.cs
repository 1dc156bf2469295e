/*
 * Exposes a COM class that forwards every IKNmFirse and Midas.IAppServer call to a remote
 * IKactusService over the WCF channel held in com. Along the way it converts COM variants such as
 * DBNull and boxed arrays into the object[] shapes the service contract takes. Set_Appserver must
 * run before any other call because it creates the channel. ProgramLogin keeps its input so that
 * InicializaServer can later rebuild the channel and log in again with the same data. Each method
 * turns a FaultException into a COMException carrying the fault text, while communication and
 * timeout failures are handled per method: one reconnect and retry, a COMException with the
 * inactivity message, or, in ProgramLogin, a zero return.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;

namespace KNmFirseBD
{
    [Guid("8D311D5A-2F3F-4C36-808F-0038A129ED57")]
    [ProgId("KNmFirseBD.KNmFirse")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmFirse : IKNmFirse, Midas.IAppServer, IDisposable
    {
        #region "Variables"
        /// <summary>
        /// Replaced on every Set_Appserver call, including the reconnects made by InicializaServer,
        /// after the earlier channel instance is aborted.
        /// </summary>
        private ServiceReference.IKactusService com;
        /// <summary>
        /// Holds the last input passed to ProgramLogin, which InicializaServer replays after a
        /// reconnect; g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_server and g_service keep the arguments of the latest Set_Appserver call so that a
        /// reconnect rebuilds the channel from the same two values.
        /// </summary>
        private string g_Txterror, g_server, g_service;
        /// <summary>
        /// User-facing text placed after the exception type name when a timeout, or in several
        /// methods a communication failure, is reported instead of retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        #region "IAppServer"

        /// <summary>
        /// Forwards to the service and, on a communication or timeout failure, reconnects through
        /// InicializaServer and retries once; an exception thrown by that retry is not converted by
        /// the later catch clauses and reaches the caller unchanged.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRespuesta;
            try
            {
                objRespuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                if (objRespuesta == null) { return DBNull.Value; }
                return (objRespuesta);
            }
            catch (FaultException ex)
            {
                // Only the fault text is passed on, without the exception type name that the
                // general catch below prepends.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer must finish before the retry, because it replaces com and logs
                // in again; if that login returns 1, a COMException is raised and the retry never
                // runs.
                InicializaServer();
                objRespuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRespuesta == null) { return DBNull.Value; }
                return (objRespuesta);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                objRespuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRespuesta == null) { return DBNull.Value; }
                return (objRespuesta);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Adapts the COM arguments to the service's object[] Params before forwarding, and, like
        /// AS_ApplyUpdates, reconnects and retries once on communication or timeout failures.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object objRespuesta;
            // The service receives an empty string rather than null when no command text is given.
            if (CommandText == null) { CommandText = ""; }
            // DBNull is replaced by an empty string, which the else branch below then wraps into a
            // one-element array.
            if (Params == System.DBNull.Value) { Params = ""; }
            object[] parametros;
            // An object[] such as {a, b} is passed through as is; anything else, null included, is
            // wrapped so the service receives an array: 5 becomes {5}, null becomes {null}, DBNull
            // ends up as {""}.
            if (Params is object[] && !(Params == System.DBNull.Value)) { parametros = (object[])Params; }
            else
            { parametros = new Object[1]; parametros[0] = Params; }
            try
            {
                objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is always cleared on success, so any values the service returned through
                // ref parametros never reach the caller.
                Params = "";
                return objRespuesta;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the same parametros array and OwnerData that were prepared for
                // the first attempt.
                InicializaServer();
                objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return (objRespuesta);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return (objRespuesta);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request; only a communication failure is retried once after
        /// InicializaServer, while a timeout is reported with the inactivity message.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            // Data that is neither DBNull nor an object[] fails this cast before the try, so the
            // InvalidCastException reaches the caller without becoming a COMException; DBNull is
            // sent as the one-element array {""}.
            if (!(Data == System.DBNull.Value)) { datos = (object[])Data; }
            else
            {
                datos = new Object[1];
                datos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same failure rule as AS_DataRequest: one reconnect and retry on a communication
        /// failure, and the inactivity message on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed to the service by reference, so values the service writes back reach
        /// the caller; failures are handled as in AS_GetProviderNames.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, with no DBNull or array conversion; failure handling matches
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No failure here leads to a reconnect: a communication failure becomes a COMException
        /// with the plain message, and a timeout one with the inactivity message. Params and
        /// OwnerData go to the service by reference, so, unlike AS_GetRecords, the values the
        /// service returns are handed back to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region "GIFK WCF"

        /// <summary>
        /// Logs in through the service and returns its result code; communication and timeout
        /// failures are reported through the return value and p_txtError rather than by an
        /// exception.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer can replay the same
                // login data after a reconnect even when this attempt fails.
                g_data_in = p_data_in;
                // Input that is not an object[] throws InvalidCastException here, which the last
                // catch turns into a COMException carrying only the message.
                object[] objData = (object[])p_data_in;
                object[] objData2; int iResult;
                iResult = com.ProgramLogin(objData, out objData2, out p_txtError);
                p_data_out = objData2;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // p_data_out becomes a boxed 0 and the method returns 0. InicializaServer treats
                // only a result of 1 as a failed login, so a reconnect whose login hits these
                // errors does not throw there.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request and returns the service's result code together with its
        /// output array; communication and timeout failures both become a COMException with the
        /// inactivity message and are never retried.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;
            // DBNull is sent as the array {""}. Other input is cast in the else branch outside the
            // try, so a non-array raises an InvalidCastException that is not converted to a
            // COMException.
            if (pDataIN == System.DBNull.Value)
            {
                datos = new Object[1];
                datos[0] = "";
            }
            else { datos = (object[])pDataIN; }
            try
            {
                object[] ret; int iResult;
                iResult = com.Generic(datos, out ret);
                pDataOUT = ret;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Every non-fault failure becomes a COMException
        /// whose message joins the exception type name and the text with two spaces, and no
        /// reconnect is attempted.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the given program code to the service; failures are handled exactly as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array and the three strings to the service and returns the service's
        /// array through pDataOUT; no failure leads to a reconnect.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument surfaces through the general
                // catch as a COMException whose message begins with System.InvalidCastException.
                object[] Data = (object[])pArrPrograma;
                object[] ret;
                com.BuscarPathProgramaArreglo(Data, pStParams, pStTipUsua, pStCodUsua, out ret);
                pDataOUT = ret;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the given array. The cast sits inside the try,
        /// so bad input and transport failures all become COMExceptions, as in BuscarFechaServidor.
        /// </summary>
        public System.Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Data = (object[])pDataIN;
                return com.GenerarRMT(Data);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same conversion and failure handling as GenerarRMT, but returns no result
        /// value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Data = (object[])pDataIN;
                com.AsignaEmpresa(Data);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, retries once after InicializaServer on a communication or timeout
        /// failure. Each catch repeats the cast and the call because the locals declared in the try
        /// block are not in scope there.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Data = (object[])pDataIN;
                int iResult;
                object[] ret;
                iResult = com.EjecutarSQL(Data, out ret, out pStError);
                pDataOUT = ret;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the retry itself fails, its exception is not caught by the following clauses
                // and reaches the caller unconverted.
                InicializaServer();
                object[] Data = (object[])pDataIN;
                int iResult;
                object[] ret;
                iResult = com.EjecutarSQL(Data, out ret, out pStError);
                pDataOUT = ret;
                return iResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] Data = (object[])pDataIN;
                int iResult;
                object[] ret;
                iResult = com.EjecutarSQL(Data, out ret, out pStError);
                pDataOUT = ret;
                return iResult;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region "Metods"

        /// <summary>
        /// Reconnects by calling Set_Appserver with the stored server and service values, then
        /// replays ProgramLogin with the stored input; the order matters because the login must run
        /// on the new channel. A result of 1 raises a COMException with the service's error text.
        /// Any other value, including the 0 that ProgramLogin returns on transport errors, counts
        /// as success.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new System.Runtime.InteropServices.COMException(g_Txterror); }
        }

        /// <summary>
        /// Stores both values for later reconnects, aborts any existing channel, and takes the new
        /// channel from a KactusDiscovery.ServiceWrapper built from the same two values.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_server = valueA; g_service = valueB;
            // Abort ends the old channel at once without a closing exchange, which also works when
            // that channel is faulted, a case where Close would throw.
            if (com != null) { ((IClientChannel)com).Abort(); }
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKactusService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the channel created by the latest Set_Appserver call, if there is one.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel is aborted because Close on it throws; a channel in any
                // other state is closed normally.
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
    }
}
