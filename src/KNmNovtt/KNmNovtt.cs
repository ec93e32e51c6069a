/*
 * Forwards each COM call to the remote service channel in com, converting COM variants into the
 * object[] arrays the contract expects and turning failures into COMException. FaultException
 * messages pass through as they are, and other exceptions get their type name prepended. After a
 * CommunicationException, every AS_* method except AS_Execute, plus EjecutarSQL, calls
 * InicializaServer and retries once. An exception from that retry propagates as it is.
 * Set_Appserver and ProgramLogin have to run before the others, because every call goes through
 * com and a reconnect replays the payload that ProgramLogin stored.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmNovttBD
{
    [ProgId("KNmNovttBD.KNmNovtt")]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("ED9FBEC6-A19A-497B-973C-DBF77554D880"), ComVisible(true)]
    public partial class KNmNovtt : INoveltyBridge
    {
        /// <summary>
        /// This is the channel proxy assigned by Set_Appserver. It stays null until that call, and
        /// every forwarding method dereferences it.
        /// </summary>
        ServiceReference.IKNmNovttWCF com;
        /// <summary>
        /// Inactivity message placed after the exception type name for timeouts and for lost
        /// connections in the methods that do not reconnect.
        /// </summary>
        const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Holds the last login payload so InicializaServer can replay it after a reconnect.
        /// g_data_out and g_Txterror receive that replay's outputs.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Written by Set_Appserver and read back by InicializaServer to rebuild the channel.
        /// </summary>
        string g_server;
        string g_port;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                // Reconnect, then repeat the call once. No handler covers this second attempt.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Before the call, a null CommandText becomes an empty string and a DBNull Params
            // becomes an empty string. That string is then wrapped below.
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }

            object[] paramets;
            // An object[] is passed through unchanged. Any other value, for example 5, is wrapped
            // as { 5 }, because the contract takes Params as object[] by ref.
            if (Params is object[] && !(Params is DBNull))
                paramets = (object[])Params;
            else
            {
                paramets = new object[1];
                paramets[0] = Params;
            }

            try {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramets, ref OwnerData);
                // Params is reset to an empty string after each call, so whatever the service
                // writes back into paramets is not returned to the caller.
                Params = "";
                return result;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramets, ref OwnerData);
                Params = "";

                return result;
            }
            catch (TimeoutException) {
                // Only here is a timeout also treated as a lost connection: the method reconnects
                // and retries once.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramets, ref OwnerData);
                Params = "";

                return result;
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            // DBNull becomes { "" }. Any other value has to be an object[], and because the cast
            // sits outside the try, a wrong type reaches the caller as InvalidCastException rather
            // than COMException.
            if (!(Data is DBNull))
                datos = (object[])Data;
            else
            {
                datos = new object[1];
                datos[0] = "";
            }

            try {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                // Same reconnect-and-retry-once path as AS_DataRequest. This call takes no
                // arguments, so nothing needs re-preparing.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                // OwnerData is passed by ref on both attempts, so the caller sees whatever the
                // attempt that returned left in it.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                // Row is forwarded as it is, without the array conversion the other AS_* methods
                // apply.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException comE) {
                throw new COMException(comE.Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try {
                // The raw input is stored before the cast, so the replay in InicializaServer uses
                // exactly what the caller passed.
                g_data_in = p_data_in;
                object[] datos = (object[])p_data_in;
                object[] dataOut;

                int resul = com.ProgramLogin(datos, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return resul;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException toe) {
                p_data_out = 0;
                p_txtError = toe.Message;
                return 0;
            }
            catch (Exception ex) {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;
            // DBNull becomes { "" }. Any other value is cast outside the try, as in
            // AS_DataRequest.
            if (pDataIN is DBNull)
            {
                datos = new object[1];
                datos[0] = "";
            }
            else
                datos = (object[]) pDataIN;

            try {
                object[] dataOut;
                int resul = com.Generic(datos, out dataOut);
                pDataOUT = dataOut;
                return resul;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try {
                // The cast sits inside the try, so a non-array pArrPrograma is reported as a
                // COMException that starts with the InvalidCastException type name.
                object[] datos = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(datos, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try {
                // This cast is also inside the try. The service's integer result is returned
                // unchanged.
                object[] datos = (object[])pDataIN;
                return com.GenerarRMT(datos);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try {
                // This call returns nothing, so a failure is reported only through the
                // COMException.
                object[] datos = (object[])pDataIN;
                com.AsignaEmpresa(datos);
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try {
                object[] datos = (object[])pDataIN;
                object[] dataOut;
                var resul = com.EjecutarSQL(datos, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resul;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException) {
                InicializaServer();
                object[] datos = (object[])pDataIN;
                object[] dataOut;
                var resul = com.EjecutarSQL(datos, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resul;
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Object GrabarNoved(object pDataIn, out object pDataOut)
        {
            try {
                object[] datos = (object[])pDataIn;
                object[] dataOut;
                var resul = com.GrabarNoved(datos, out dataOut);
                pDataOut = dataOut;
                // The service result is returned unchanged, null included. AS_ApplyUpdates, by
                // contrast, maps null to DBNull.Value.
                return resul;
            }
            catch (FaultException fe) {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe) {
                throw new COMException(toe.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
