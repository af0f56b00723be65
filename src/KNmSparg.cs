/*
 * Exposes a remote application service to COM clients through the COM-visible class KNmSparg. Each
 * method converts COM variants into object arrays, calls the same operation on the WCF channel
 * held in com, and turns WCF errors into COMException. Set_Appserver builds that channel from a
 * host and port and keeps both, and ProgramLogin stores its input in g_data_in. On a
 * CommunicationException, several methods call InicializaServer, which rebuilds the channel from
 * those stored values, replays the stored login and then repeats the original call once. Only
 * AS_GetRecords retries after a timeout; the others report timeouts using InactivityMessage.
 */
using System;
using System.Runtime.InteropServices;
using KNmSpargBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;


namespace KNmSpargBD
{
    /// <summary>
    /// COM clients bind to this fixed GUID and to the order of the members below, which sets their
    /// slots in the interface, so reordering or renaming them changes the contract already compiled
    /// into callers.
    /// </summary>
    [Guid("2F92A722-3478-4C63-950C-1CB62724DFDD")]
    [ComVisible(true)]
    public interface IKNmSparg
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// AutoDual publishes every public member of the class, including the AS_ methods that
    /// implement Midas.IAppServer, as a dual interface for both early-bound and late-bound COM
    /// callers under the ProgId below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E595EE98-012D-4934-BC7E-87C080A36A87")]
    [ComVisible(true)]
    [ProgId("KNmSpargBD.KNmSparg")]
    public class KNmSparg : IKNmSparg, Midas.IAppServer, IDisposable 
    {
        /// <summary>
        /// Text appended to the exception type name when a call fails with a timeout, or with a
        /// communication error in the methods that do not reconnect.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; every remote call goes through it, and Set_Appserver and
        /// InicializaServer replace it with a new channel.
        /// </summary>
        private IAppServerService com;

        // constructor
        public KNmSparg()
        {
        }


        // Metodos basicos de server DATASETS //
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror only receive the results of the login that InicializaServer
        /// replays, so a failed replay can report its error text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, which InicializaServer reuses to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;


        /// <summary>
        /// Rebuilds the channel and replays the last login on it, so the caller's retry runs on a
        /// new channel. Only a result of 1 from ProgramLogin aborts with the server's error text. A
        /// communication error or timeout during the replay makes ProgramLogin return 0, so the
        /// caller's retry still goes ahead.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_host, g_port);

            if (this.ProgramLogin(g_data_in,out g_data_out,out g_Txterror) == 1)
            {
              throw new COMException(g_Txterror);
            }

        }

        // aplica los cambios
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its handler must stay first;
            // faults reported by the service are passed on and never trigger a reconnect.
            try
            {
                object _AS_ApplyUpdates;

                _AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta,
                                      MaxErrors, out ErrorCount,
                                      ref OwnerData);


                // A null result is returned as DBNull.Value, which COM marshals as a null variant
                // rather than an empty one.
                if (_AS_ApplyUpdates == null)
                {
                    return DBNull.Value;
                }

                return _AS_ApplyUpdates;
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();

                // The retry runs inside the catch block, so an exception it throws is not handled
                // by the sibling catches and leaves the method unconverted.
                object _AS_ApplyUpdates;

                _AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta,
                                      MaxErrors, out ErrorCount,
                                      ref OwnerData);

                if (_AS_ApplyUpdates == null)
                    return DBNull.Value;

                return _AS_ApplyUpdates;
            }
            catch (TimeoutException te)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                // The message is the exception's full type name followed directly by its message,
                // with no separator, for example the type name of an InvalidCastException joined
                // to its text.
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        // busca los registros
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of a null command text.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string before the wrapping below, so it reaches
            // the service as a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] _Params;
            // An object array is passed through unchanged; any other value, such as 5, is wrapped
            // as a one-element array containing 5, because the service contract requires object[].
            if (Params is Object[] && !(Params is DBNull))
            {
                _Params = (Object[])Params;
            }
            else
            {
                _Params = new Object[1];
                _Params[0] = Params;
            }


            try
            {
                object _AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                       Options, CommandText,
                                       ref _Params, ref OwnerData);

                // On every successful return the caller's Params is set to an empty string,
                // whatever the service wrote back into _Params.
                Params = "";
                return _AS_GetRecords;
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();

                object _AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                        Options, CommandText,
                                        ref _Params, ref OwnerData);

                Params = "";
                return _AS_GetRecords;
            }
            catch (TimeoutException)
            {
                // Unlike the methods that change data, a read is repeated after a timeout too, on
                // a rebuilt channel with the login replayed.
                InicializaServer();

                object _AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                        Options, CommandText,
                                        ref _Params, ref OwnerData);

                Params = "";
                return _AS_GetRecords;
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        // obtiene data desde el provider
        public object AS_DataRequest(string ProviderName, object Data)
        {

            Object[] _Data;
            // The cast runs before the try, so a Data value that is neither DBNull nor an object
            // array raises InvalidCastException as is, without becoming a COMException.
            if (!(Data is DBNull))
            {
                _Data = (Object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                _Data = new Object[1];
                _Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        // obtiene nombres de los providers
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        // obtiene params
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        //  manda una request al provider
        public object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        // ejecuta procesos en detalle
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This method does not reconnect: every failure, communication errors included,
                // becomes a COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                throw new COMException(sce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so InicializaServer replays
                // the last login attempt even if that attempt failed.
                g_data_in = p_data_in;
                object[] arr = (object[])p_data_in;

                object[] arr_out;
                int apoyo = com.ProgramLogin(arr, out arr_out, out p_txtError);

                p_data_out = arr_out;

                return apoyo;
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                // A communication error or timeout is reported through the out values instead of
                // an exception: the boxed integer 0 as data, the exception message as error text,
                // and 0 as the result, a value that InicializaServer does not treat as a failure.
                p_data_out = 0;
                p_txtError = sce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception error)
            {
                // Unlike the other methods, the exception type name is left out of the message
                // here.
                throw new COMException(error.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;

            // DBNull input is sent as a one-element array holding an empty string; any other value
            // must be an object array, and this cast runs before the try.
            if (pDataIN is DBNull)
            {
                arr = new object[1];
                arr[0] = "";
            }
            else
            {
                arr = (object[])pDataIN;
            }

            try
            {

                object[] TmpObj;

                int apoyo = com.Generic(arr, out TmpObj);

                pDataOUT = TmpObj;

                return apoyo;

            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                // A communication error is reported with the inactivity text instead of its own
                // message, and no reconnect is attempted.
                throw new COMException(sce.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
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
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new COMException(sce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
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
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                throw new COMException(sce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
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
                // The cast is inside the try, so a value that is not an object array ends as a
                // COMException through the last handler.
                object[] arrPrograma = (object[])pArrPrograma;

                object[] TmpObj;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out TmpObj);

                pDataOUT = TmpObj;
            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                throw new COMException(sce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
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
                // The service's integer result is returned to the COM caller unchanged.
                object[] arr = (object[])pDataIN;
                return com.GenerarRMT(arr);

            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                throw new COMException(sce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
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
                object[] arr = (object[])pDataIN;
                com.AsignaEmpresa(arr);

            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException sce)
            {
                throw new COMException(sce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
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
                // A non-array input raises InvalidCastException, which the last handler turns into
                // a COMException.
                Object[] arr1 = (Object[])pDataIN;

                // Define un objeto, que será retornado y el error que se manda si es que hay
                object[] TmpObj;

                // Ejecuta del lado del servicio, la función EjecutarSQL
                int iApoyo = com.EjecutarSQL(arr1, out TmpObj, out pStError);

                // Formatea el objeto de "vuelta"
                pDataOUT = TmpObj;

                // Retorna valor de vuelta
                return iApoyo;

            }
            catch (System.ServiceModel.FaultException se)
            {
                throw new COMException(se.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // refrescar los params de conexión
                InicializaServer();

                // The input is cast again because the array from the try block is out of scope
                // here; the statement is then sent once more on the rebuilt channel.
                Object[] arr2 = (Object[])pDataIN;

                // Define un objeto, que será retornado y el error que se manda si es que hay
                object[] TmpObj;

                // Ejecuta del lado del servicio, la función EjecutarSQL
                int iApoyo = com.EjecutarSQL(arr2, out TmpObj, out pStError);

                // Formatea el objeto de "vuelta"
                pDataOUT = TmpObj;

                // Retorna valor de vuelta
                return iApoyo;
            }
            catch (TimeoutException te)
            {
                // The server may have run the statement before the timeout, so it is not run again.
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        /// <summary>
        /// The host and port are stored even if building the channel below throws, so a later
        /// InicializaServer tries the same values again.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the previous channel before replacing it. Every reconnect goes through
            // here, so the stored values must be the ones the channel was built from.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new channel is created by ServiceWrapper from the host and port; any previous
            // channel has already been aborted above.
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
        /// other channels get an orderly Close, which ends their session.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
