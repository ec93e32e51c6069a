/*
 * Exposes the bridge to COM callers and manages the link to the remote service. Set_Appserver
 * records the server and port and opens a channel. InicializaServer reconnects and replays the
 * stored login. Dispose releases the channel.
 */
using System;
using KactusDiscovery;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmNovttBD
{
    [ComVisible(true)]
    [Guid("058E9B1D-39BD-46F4-B400-7529D0BB9B09")]
    public interface INoveltyBridge
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
        Object GrabarNoved(object pDataIn, out object pDataOut);
    }

    public partial class KNmNovtt : Midas.IAppServer, IDisposable
    {
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;

            com = new ServiceWrapper<ServiceReference.IKNmNovttWCF>(server, port).Channel;
        }

        /// <summary>
        /// This is the reconnect step the forwarding methods call after a lost connection. It
        /// rebuilds the channel from g_server and g_port and replays the login payload in
        /// g_data_in. Only a login result of 1 becomes a COMException.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_server, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel throws on Close, so it is aborted instead, while a healthy
                // one is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
