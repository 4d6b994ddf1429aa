/*
 * Adapts a WCF session channel to COM, forwarding the provider-style AS_ methods and the gateway
 * methods to the remote service. Set_Appserver builds the channel and caches the server and port.
 * ProgramLogin caches its input so that InicializaServer can later rebuild the channel and log in
 * again with the same data. Several methods react to a lost connection by calling InicializaServer
 * and repeating the call once; the rest turn each failure into a COMException, often adding the
 * inactivity text in Message. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmDocrlBD
{
    /// <summary>
    /// COM clients find this class by its ProgId and GUID. AutoDual also exposes the public methods
    /// through a generated dual interface, so renaming, reordering or adding public members changes
    /// what early-bound clients see.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8F11C544-3576-42DD-AD87-8945B0B11962")]
    [ProgId("KNmDocrlBD.KNmDocrl")]

    public class KNmDocrl : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Every call goes through this one channel, which stays null until Set_Appserver runs. A
        /// call made earlier raises NullReferenceException inside the try, and the general catch
        /// turns it into a COMException.
        /// </summary>
        private ServiceReference.IKNmDocrlWCF com = null;
        /// <summary>
        /// Holds the last login input, kept by ProgramLogin so that InicializaServer can log in
        /// again. g_data_out and g_Txterror only receive that reconnect login's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Cached by Set_Appserver and reused by InicializaServer to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended to the exception type name for timeouts and, in most gateway methods, for lost
        /// connections, so the client sees this text instead of the original message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation needs a public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmDocrl()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the cached server and port, then repeats the login with the
        /// cached input, so Set_Appserver and ProgramLogin must have run once before. A login
        /// returning 1 raises a COMException with the server's text. A login that itself loses the
        /// connection returns 0 and so lets the caller's retry go ahead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members
        /// <summary>
        /// Retried once after reconnecting on a lost connection; the retry sits inside a catch block,
        /// so a second failure leaves without further wrapping. A timeout is not retried, since the
        /// server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a Null variant rather
                // than an empty one.
                return obj == null ? System.DBNull.Value : obj;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so its catch must come
                // first; a server-side fault keeps its own message and never triggers a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? System.DBNull.Value : obj;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM inputs first: a null CommandText becomes empty, a DBNull Params
        /// becomes an empty string, and a Params that is not already an array is wrapped, because
        /// the contract takes object[] by ref. For example, Params = DBNull ends as arrPar = { ""
        /// }, and Params = 7 as { 7 }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] arrPar;
            if (Params is object[])
                arrPar = (object[])Params;
            else
            {
                arrPar = new object[1];
                arrPar[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPar, ref OwnerData);
                // On every success path the caller's Params comes back as an empty string;
                // whatever the service writes into arrPar stays local.
                Params = "";
                return obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A failure inside this retry, including a login failure from InicializaServer,
                // leaves the method without COMException wrapping, because an exception thrown in
                // a catch block is not caught by its sibling catches.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPar, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods here, a timeout on this read also reconnects and
                // repeats the call once.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrPar, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // DBNull becomes a one-element array holding an empty string. Any other value must
            // already be an object[]; the cast runs before the try, so an InvalidCastException
            // leaves unwrapped.
            if (!(Data is System.DBNull))
                arrData = (object[])Data;
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error mapping as AS_DataRequest: faults keep their message, a lost
        /// connection reconnects and retries once, and timeouts and other errors become a
        /// COMException naming the exception type.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as given, without the DBNull or array conversion that AS_GetRecords
                // and AS_DataRequest apply.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Here a lost connection is not retried; it becomes a COMException carrying only
                // the original message.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IAppServerGateway Members
        /// <summary>
        /// The two values feed ServiceWrapper to build the channel and are cached for later
        /// reconnects; every call aborts the previous channel before replacing com.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            this.g_servidor = servidor;
            this.g_puerto = puerto;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmDocrlWCF>(servidor, puerto).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failing login leaves this input as what
                // InicializaServer will resend.
                this.g_data_in = p_data_in;
                object[] objDataOUT;
                int tReturn = com.ProgramLogin((object[])p_data_in, out objDataOUT, out p_txtError);
                p_data_out = objDataOUT;
                return tReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIN;
            // Treats DBNull as in AS_DataRequest, and its cast likewise sits outside the try.
            if (pDataIN is System.DBNull)
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
                objDataIN = (object[])pDataIN;

            try
            {
                object[] objDataOUT;
                int tReturn = com.Generic(objDataIN, out objDataOUT);
                pDataOUT = objDataOUT;
                return tReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection is not retried; like a timeout, it yields the exception type
                // name followed by Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Messages from here on put two spaces between the type name and the text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objDataOUT;
                // The cast is inside the try, so a pArrPrograma that is not an object[], DBNull
                // included, becomes a COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objDataOUT);
                pDataOUT = objDataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer unchanged; with no DBNull conversion, pDataIN must
                // be an object[] or null for the cast to succeed.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objDataOUT;
                int tReturn = com.EjecutarSQL((object[])pDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return tReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection reconnects and runs the statement once more, unlike Generic or
                // Procesar; a failure of that second run is not wrapped.
                InicializaServer();
                object[] objDataOUT;
                int tReturn = com.EjecutarSQL((object[])pDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return tReturn;
            }
            catch (TimeoutException e)
            {
                // Not retried: the server may already have executed the statement.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] objDataOUT;
                int tReturn = com.Procesar((object[])pDataIn, out objDataOUT, out pStError);
                pDataOut = objDataOUT;
                return tReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Fails softly in the same way as ProgramLogin: a lost connection or a timeout
                // returns 0, puts a boxed 0 in pDataOut and the message in pStError, while faults
                // and other errors still throw.
                pDataOut = 0;
                pStError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                pDataOut = 0;
                pStError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
        /// if Set_Appserver never ran, there is nothing to release.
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
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}
