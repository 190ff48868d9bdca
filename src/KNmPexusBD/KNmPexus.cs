/*
 * Exposes a COM class that relays each call from a COM client to a session-based WCF service
 * channel held in com. It converts COM variants into the object[] shapes the contract expects and
 * turns service errors into COMException. Set_Appserver must run first to create the channel and
 * remember the server and port. ProgramLogin then keeps its input so that InicializaServer can
 * rebuild the channel and repeat the login. Some methods answer a broken channel by reconnecting
 * and retrying once, others only report a fixed inactivity notice, and Dispose closes or aborts
 * the channel.
 */
namespace KNmPexusBD
{
    using System;
    using KactusDiscovery;
    using System.ServiceModel;

    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPexusBD.KNmPexus")]
    [Guid("6D80ED71-20CA-4AEC-80CA-B43C0FD084A5")]
    public class KNmPexus : IKNmPexus, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service. It stays null until Set_Appserver runs, so any call made before
        /// that fails with a NullReferenceException, which the catch-all handlers wrap as
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmPexusWCF com; 
        /// <summary>
        /// Last login input, kept by ProgramLogin so InicializaServer can resend it after
        /// rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the outputs of a replayed login. The error text in g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint remembered by Set_Appserver so a reconnect can reuse the same server and port.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Fixed inactivity notice reported in place of the exception text when a channel error or
        /// timeout is not retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region AppServers
        /// <summary>
        /// Sends a delta of changes to the named provider. A null result is replaced by
        /// DBNull.Value so the COM caller receives a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {       
            try
            {
                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? System.DBNull.Value : obj;     
            }
            catch (FaultException mFaultExcep)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one. Otherwise a fault reported by the service would trigger a
                // reconnect and a second submission.
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                // A broken channel or a timeout rebuilds the channel, replays the login and
                // retries once. The retry sits outside any try, so a second failure leaves as the
                // raw WCF exception, and a failed login leaves as COMException with the server's
                // text.
                InicializaServer();

                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? System.DBNull.Value : obj;        
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                InicializaServer();

                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? System.DBNull.Value : obj;
            }
            catch (System.Exception Excep)
            {
                // Other errors carry the exception's full type name immediately followed by its
                // message, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// Fetches up to Count records from the named provider after normalising the COM inputs: a
        /// null CommandText becomes "" and a DBNull Params becomes "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }
                        
            // The contract takes object[], so an array passes through unchanged and any other
            // value is wrapped. For example, 5 becomes {5}, and a DBNull that was already turned
            // into "" becomes {""}.
            object[] obj = !(Params is object[]) || Params is System.DBNull ? new object[1] { Params } : (object[])Params;

            try
            {
                var item = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);                
                // The caller's Params is overwritten with an empty string, so any values the
                // service sent back in obj are not returned to COM.
                Params = "";
                return item;         
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                // Same reconnect-and-retry-once path as AS_ApplyUpdates, reusing the already
                // normalised obj and CommandText.
                InicializaServer();

                var item = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return item;

            }
            catch (System.TimeoutException TimeoutExcep)
            {
                InicializaServer();

                var item = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return item;
             }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, which becomes {""}, or an object[]. Any other value makes the cast
        /// throw InvalidCastException before the try, so that exception reaches the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj = !(Data is System.DBNull) ? (object[])Data : new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                // Unlike AS_ApplyUpdates, a timeout here is not retried; it is reported as the
                // exception's type name followed by the inactivity notice.
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName+Excep.Message);
            }
        }

        /// <summary>
        /// Lists the provider names. Error handling matches AS_DataRequest: one reconnect and retry
        /// on a channel error, and the inactivity notice on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// Fetches the named provider's parameters, passing OwnerData through by reference. It uses
        /// the same one-retry-on-channel-error handling as AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) 
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName+Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// Requests row data for the named provider, passing Row through without normalisation.
        /// Handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// This call is never retried. A channel error is reported with its own message and a
        /// timeout with the inactivity notice, so the command is sent at most once per call.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName+ Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }
        #endregion

        #region NMpexus
        
        /// <summary>
        /// Recreates the channel from the saved server and port and resends the last login input. A
        /// return code of 1 is raised as COMException carrying the error text; this includes a
        /// channel or timeout failure during the login itself, which ProgramLogin reports as 1. It
        /// is called only from catch blocks.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // The contract requires a session, so a new channel starts without the earlier login.
            // Replaying the login lets the retried call run under it again.
            var ret = ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
            if (ret == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            this.g_servidor = pStServidor;
            this.g_puerto = pStPuerto;
            // The endpoint is saved before the channel is created, so InicializaServer can rebuild
            // the channel later from the same values.
            this.com = new ServiceWrapper<ServiceReference.IKNmPexusWCF>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// Logs in through the channel and returns the service's code, with 1 meaning failure. When
        /// the channel breaks or times out, it does not throw; it returns 1 with p_data_out set to
        /// 0 and the exception message as p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int r;
            object[] in_data;
            object[] out_data;
            
            try
            {        
                // The input is saved before the cast and the call, so whatever was passed here is
                // what later reconnects will replay.
                g_data_in = p_data_in;
                in_data = (object[])p_data_in;
                r = com.ProgramLogin(in_data, out out_data, out p_txtError);
                p_data_out = out_data;
                return r;
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                p_data_out = 0;
                p_txtError = CommunicationExcep.Message;
                return 1;
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                p_data_out = 0;
                p_txtError = TimeoutExcep.Message;
                return 1;
            }
            catch (System.Exception Excep)
            {
                // Unlike the other methods, only the message is kept here, without the type name.
                // A non-array p_data_in ends up here as an InvalidCastException.
                throw new System.Runtime.InteropServices.COMException(Excep.Message);
            }
        }

        /// <summary>
        /// Passes a generic request to the service and returns its code with the output array.
        /// There is no retry: channel errors and timeouts both become the inactivity notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // As in AS_DataRequest, DBNull becomes {""} and anything other than an object[] fails
            // the cast outside the try.
            object[] in_data = !(pDataIN is System.DBNull) ? (object[])pDataIN : new object[1] { "" };

            try
            {
                object[] out_data;
                var r = com.Generic(in_data, out out_data);
                pDataOUT = out_data;
                return r;
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName + Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + Excep.Message);
            }
        }

        /// <summary>
        /// Reads the server's date and time. There is no retry, and every error text is joined to
        /// the exception's type name with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + "  " + Excep.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service, with the same non-retrying handling as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + "  " + Excep.Message);
            }
        }

        /// <summary>
        /// Sends a program array together with the parameter, user-type and user strings, and
        /// returns the service's object[] as pDataOUT. The cast sits inside the try, so a non-array
        /// argument becomes a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] in_data = (object[])pArrPrograma;
                object[] out_data ;
                com.BuscarPathProgramaArreglo(in_data, pStParams, pStTipUsua, pStCodUsua, out out_data);
                pDataOUT = out_data;
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + "  " + Excep.Message);
            }
        }

        /// <summary>
        /// Forwards an object[] request and returns the service's integer result. It does not
        /// retry, and the cast sits inside the try.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] in_data = (object[])pDataIN;
                return com.GenerarRMT(in_data);
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName + "  " + Excep.Message);
            }
        }

        /// <summary>
        /// Forwards an object[] to the service with no result, handled the same way as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] in_data = (object[])pDataIN;
                com.AsignaEmpresa(in_data);

            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationExcep.GetType().FullName +"  "+ Message);
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutExcep.GetType().FullName +"  "+ Message);
            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName +"  "+ Excep.Message);
            }
        }

        /// <summary>
        /// Runs a request through EjecutarSQL and returns the code, data and error text from the
        /// service. Like AS_ApplyUpdates, it reconnects and retries once on both channel errors and
        /// timeouts, so a request whose reply timed out is sent again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] in_data = (object[])pDataIN;
                object[] out_data ;
                var r = com.EjecutarSQL(in_data, out out_data, out pStError);
                pDataOUT = out_data ;
                return r;
            }
            catch (FaultException mFaultExcep)
            {
                throw new System.Runtime.InteropServices.COMException(mFaultExcep.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationExcep)
            {
                InicializaServer();
                // in_data was scoped to the try block, so the retry has to cast pDataIN again.
                object[] in_data = (object[])pDataIN;
                object[] out_data;
                var r = com.EjecutarSQL(in_data, out out_data, out pStError);
                pDataOUT = out_data;
                return r;
            }
            catch (System.TimeoutException TimeoutExcep)
            {
                InicializaServer();
                object[] in_data = (object[])pDataIN;
                object[] out_data;
                var r = com.EjecutarSQL(in_data, out out_data, out pStError);
                pDataOUT = out_data;
                return r;

            }
            catch (System.Exception Excep)
            {
                throw new System.Runtime.InteropServices.COMException(Excep.GetType().FullName +"  "+ Excep.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel and does nothing if Set_Appserver was never called. A faulted WCF
        /// channel cannot be closed, so it is aborted; any other channel is closed gracefully.
        /// </summary>
        public void Dispose()
        {
            if(com!=null)
            {               
                if (((ICommunicationObject)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((ICommunicationObject)this.com).Abort();
                    
                }
                else
                {
                    ((ICommunicationObject)this.com).Close();

                }                

            }                
        }
    }
}
