/*
 * Exposes a remote application server to COM clients by forwarding each call over a sessionful WCF
 * channel and reporting the failures caught around each call as COMException. A caller first runs
 * Set_Appserver to build the channel and then ProgramLogin, whose input is kept. When several of
 * the calls hit a CommunicationException, InicializaServer rebuilds the channel from the stored
 * server and port, replays that login and sends the call once more. The service contract requires
 * a session, so a fresh channel has no login state until that replay succeeds. A FaultException
 * keeps the server's message, while connection and timeout failures get the exception type name
 * plus a fixed inactivity text.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoVertmBD.ServiceReference;
using KactusDiscovery;

namespace KSoVertmBD
{
    /// <summary>
    /// COM-visible contract with a fixed interface GUID. Early-bound COM clients depend on its
    /// member order and signatures, so changing either breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("A5A67957-FFDE-4656-86CC-B44A2483D0EF")]
    public interface IKSoVertm
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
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
    /// Registered under a fixed CLSID and ProgId. AutoDual builds a class interface from every
    /// public method, so late-bound clients can also reach the IAppServer members alongside
    /// IKSoVertm.
    /// </summary>
    [ComVisible(true)]
    [Guid("FA319E07-A8B9-44C3-8847-1BE74845C8C6"), ProgId("KSoVertmBD.KSoVertm"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoVertm : IKSoVertm, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy shared by all calls and replaced by Set_Appserver. It is null until that
        /// runs, so an earlier call fails inside its try with a NullReferenceException and is
        /// wrapped as a COMException.
        /// </summary>
        IKSoVertmWCF com;
        /// <summary>
        /// Last login input and output. g_data_in is what InicializaServer replays; g_data_out and
        /// g_Txterror are overwritten on each replay.
        /// </summary>
        object g_data_in, g_data_out;
        String g_Txterror;
        String g_Servidor, g_Puerto;

        /// <summary>
        /// Appended after an exception's full type name for connection and timeout failures.
        /// Generic and the AS_ methods join the two with no separator, and the methods after
        /// Generic insert two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs a public parameterless constructor. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KSoVertm()
        {
        }

        /// <summary>
        /// Replays Set_Appserver and ProgramLogin with the stored server, port and login input, so
        /// it only works after both have run once. Only a result of 1 counts as failure and raises
        /// the returned error text; any other result is accepted as a new session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Kept so InicializaServer can rebuild the channel after a connection loss.
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;

            // A new channel replaces the old one on every call; the old one is aborted, because its
            // session is not used again.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The later casts to IClientChannel, in the abort above and in Dispose, rely on this
            // Channel object implementing that interface.
            com = new ServiceWrapper<IKSoVertmWCF>(pStServidor, pStPuerto).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is returned as DBNull.Value, which COM interop hands to the client
                // as a Null variant rather than an Empty one.
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (FaultException ex)
            {

                // FaultException derives from CommunicationException, so it must be caught first.
                // Otherwise a fault raised by the server would trigger a re-login and retry
                // instead of being reported.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // On a lost connection the client logs in again and repeats the call once. An
                // exception from this second attempt is not handled by the sibling catch blocks
                // and reaches the caller unwrapped.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried, because the server may already have applied the delta.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" directly followed by the message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes the COM inputs so the service always receives a non-null parameter array.
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] prms;

            // An existing object[] is passed through as the same array. A scalar such as 5 becomes
            // {5}, DBNull becomes {""}, and null becomes {null}.
            if (Params is object[])
            {
                prms = (object[])Params;
            }
            else
            {
                prms = new object[1];
                prms[0] = Params;
            }

            try
            {
                var data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                // Params is reset to "" after the call. Values the service sends back through prms
                // do not reach the caller.
                Params = "";
                return data;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is treated like a lost connection:
                // the client logs in again and repeats the read once.
                InicializaServer();
                var data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // Any value other than DBNull must already be an object[]. The cast sits before the
            // try, so a scalar raises InvalidCastException directly instead of a COMException.
            // DBNull is sent as {""}.
            if (!(Data is System.DBNull))
            {
                data = (object[])Data;
            }
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same re-login and single retry as the other read calls, reusing the already
                // converted array.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Provider names are requested again once the replayed login has opened a new
                // session.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by reference again on the retry.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The row request is repeated once after re-login, with the same arguments.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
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

                // A lost connection is not retried here, unlike the read calls. Only the exception
                // message is reported, without the type name or the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so InicializaServer can replay this login
                // later even if this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other type raises InvalidCastException inside
                // the try, and the final catch turns it into a COMException.
                var result = com.ProgramLogin((object[])p_data_in, out object[] data, out p_txtError);
                p_data_out = data;
                return result;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection or timeout failures during login return 1, as a refused login, with the
                // exception text in p_txtError, so InicializaServer raises that text instead of
                // retrying without a session.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception e)
            {
                // Only the message is kept here, without the type name added elsewhere.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // DBNull is sent as {""}. The cast of any other value happens before the try, so a
            // non-array input raises InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }

            try
            {
                var result = com.Generic(data, out object[] data2);
                pDataOUT = data2;
                return result;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry: a lost connection is reported as the type name directly followed by
                // the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's date and time are returned, not the local clock.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, type name and text are separated by two spaces, e.g.
                // "System.ServiceModel.CommunicationException" plus two spaces plus Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A lost connection is not retried; it is reported with the inactivity text.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast happens inside the try, so a non-array pArrPrograma surfaces as a
                // COMException. The service's output array is handed back as pDataOUT.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] data);
                pDataOUT = data;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer result is returned unchanged; a non-array input fails the
                // cast and is wrapped by the final catch.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Fire-and-return call with no output. Like the methods above, it reports
                // connection and timeout failures without retrying.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A non-array pDataIN fails the cast inside the try and is wrapped by the final
                // catch.
                var result = com.EjecutarSQL((object[])pDataIN, out object[] data, out pStError);
                pDataOUT = data;
                return result;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The SQL call is retried once after re-login on a connection loss. A timeout is
                // not retried, because the statement may already have run on the server.
                InicializaServer();
                // The input is cast again here, outside any try, so a failure of this retry
                // reaches the caller unwrapped.
                var result = com.EjecutarSQL((object[])pDataIN, out object[] data, out pStError);
                pDataOUT = data;
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        { 
            if (com != null)
            {
                // Calling Close on a faulted channel throws, so a faulted channel is aborted
                // instead. Other states are closed normally, which lets an open session end on the
                // server.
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
}
