/*
 * Exposes to COM a class that passes service calls from two interfaces to a WCF channel of type
 * IKNmRcnmcWCF and turns failures into COMException. Set_Appserver must run first, because it
 * saves the two connection values and builds the channel, and until then com is null. ProgramLogin
 * saves its input in g_data_in. When a call hits a CommunicationException, InicializaServer can
 * then rebuild the channel from the saved values and replay that login, after which some methods
 * retry once. Most timeouts are reported with the fixed text in Message, and Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

using KNmRcnmcBD.ServiceReference;

namespace KNmRcnmcBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9B0E9219-BFA5-4720-B06E-B47E885507BD")]
    [ProgId("KNmRcnmcBD.KNmRcnmc")]
    public class KNmRcnmc : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A service call made before that raises a
        /// NullReferenceException, which the general catch wraps in a COMException.
        /// </summary>
        IKNmRcnmcWCF com = null;

        /// <summary>
        /// Last login input, replayed by InicializaServer on reconnect. g_data_out and g_Txterror
        /// receive that replay's outputs, and g_Txterror becomes the text of its exception.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, reused by InicializaServer to build
        /// a new channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception type name when an AS_ method times out, and also on lost
        /// connections in Generic and the own methods after it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /*Midas.IAppServer*/

        /*1*/
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object val;
            try
            {
                // A CommunicationException gets one reconnect and one retry. If the retry fails as
                // well, its exception goes to the caller raw and is not wrapped in a COMException.
                // A timeout is not retried, as the delta may already have been applied.
                val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than an empty one.
                if (val == null)
                    return System.DBNull.Value;
                else
                    return val;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before that one. It passes on the server's fault text without the type name.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (val == null)
                    return System.DBNull.Value;
                else
                    return val;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Here the type name and the message are joined with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*2*/
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string, and a DBNull Params becomes an empty
            // string that the next step wraps.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] Paramres;
            // The contract takes object[], so a scalar is wrapped in a one-element array. For
            // example, Params = 5 is sent as { 5 }, and DBNull is sent as { "" }.
            if (Params is object[])
            {
                Paramres = (object[])Params;
            }
            else
            {
                Paramres = new object[1];
                Paramres[0] = Params;
            }
            try
            {
                var val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramres, ref OwnerData);
                // The caller always gets Params back as an empty string, whatever the service
                // wrote into Paramres.
                Params = "";
                return val;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the replayed login fails, InicializaServer throws a COMException. An
                // exception from the retried call itself reaches the caller as it is.
                InicializaServer();
                var val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramres, ref OwnerData);
                Params = "";
                return val;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is handled like a lost connection:
                // one reconnect and one retry.
                InicializaServer();
                var val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramres, ref OwnerData);
                Params = "";
                return val;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*3*/
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] val;
            // DBNull becomes { "" }, and any other value must already be an object[]. This cast
            // runs before the try, so a wrong type reaches the caller as a raw
            // InvalidCastException.
            if (Data is System.DBNull)
            {
                val = new object[1];
                val[0] = "";
            }
            else
                val = (object[])Data;
            try
            {
                return com.AS_DataRequest(ProviderName, val);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // One reconnect and one retry, as in AS_GetRecords, without the timeout case.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, val);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*4*/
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // A second failure here is not caught and escapes as the original WCF exception
                // type.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*5*/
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // As in the methods above, the retry runs inside the catch, so its failure is not
                // converted to a COMException.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*6*/
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by ref again, so the retry sends whatever value the failed
                // call left in it.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*7*/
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
            catch (System.ServiceModel.CommunicationException e)
            {
                // A lost connection is not retried in AS_Execute. It is reported with the WCF
                // message instead of Message.
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*Metodos Propios*/

        /*1*/
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a later reconnect replays exactly this input, even if
                // the cast below throws.
                g_data_in = p_data_in;
                var datain = (object[])p_data_in;
                object[] dataout;
                // The service's object[] output is handed back as a plain object, so COM receives
                // it as a variant.
                var val = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return val;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Connection failures and timeouts do not throw: the method returns 0, with
                // p_data_out set to a boxed 0 and the WCF message in p_txtError. That is why
                // InicializaServer checks the channel state as well as the result.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Other failures, including an InvalidCastException from a non-array p_data_in,
                // are wrapped with only their message.
                throw new COMException(e.Message);
            }
        }      
        
        /*2*/
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;
            // Same DBNull-to-{ "" } rule as AS_DataRequest, with the cast also outside the try.
            if (pDataIN is System.DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
                datain = (object[])pDataIN;
            try
            {
                object[] dataout;
                var val = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return val;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect here: a lost connection is reported the same way as a timeout, with
                // the type name and Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /*3*/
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
            catch (System.ServiceModel.CommunicationException e)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*4*/
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No value comes back from this call. Success is signalled only by the absence of
                // an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*5*/
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOUT;
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*6*/
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's int unchanged. A null pDataIN casts to null and is passed
                // on as null.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*7*/
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, this method has no reconnect. Every failure becomes a
                // COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*8*/
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOUT;

                // pDataIN is cast inside the try. A wrong type is therefore caught by the general
                // catch and never reaches the retry path.
                var val = com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);

                pDataOUT = dataOUT;

                return val;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and runs the SQL again exactly once. A timeout is not retried, as the
                // statement may already have run on the server.
                InicializaServer();
                object[] dataOUT;

                // pStError and dataOUT are taken from the retried call only, so nothing from the
                // failed attempt reaches the caller.
                var val = com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);

                pDataOUT = dataOUT;

                return val;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /*Funciones Auxiliares*/

        //1
        private void InicializaServer()
        {
            // Builds a new channel, aborting the old one, and then replays the saved login on it.
            // If ProgramLogin was never called, g_data_in is null and a null array is sent.
            Set_Appserver(g_valueA, g_valueB);
            // A login result of 1, or a new channel that faulted during the login, counts as
            // failure here. g_Txterror holds the server's or the connection's error text for the
            // exception.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || ((IClientChannel)com).State == CommunicationState.Faulted)
                throw new COMException(g_Txterror);
        }

        //2
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built, so InicializaServer can rebuild with the same
            // values.
            g_valueA = valueA;
            g_valueB = valueB;
            // Builds a new channel each time and aborts any previous one first.
            if (com != null)
                ((IClientChannel)com).Abort();
            // If the ServiceWrapper constructor throws, this assignment never happens and com
            // still refers to the channel aborted above.
            com = new ServiceWrapper<IKNmRcnmcWCF>(valueA, valueB).Channel;
        }

        //3
        private void OnChannelFaulted(Object sender, EventArgs e)
        {

        }

        //4
        public void Dispose()
        {
            // Close throws on a faulted WCF channel, so a faulted one is aborted instead. com is
            // not cleared, so calls made after Dispose go to a closed or aborted channel.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
