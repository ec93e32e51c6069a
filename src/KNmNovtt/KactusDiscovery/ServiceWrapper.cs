using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a channel to the Kactus application server's service T on server:port over net.tcp.
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string server, string port)
        {
            var address = new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
