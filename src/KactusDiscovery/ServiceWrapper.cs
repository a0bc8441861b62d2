using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF session channel of contract T to the application server at
    /// net.tcp://{valueA}:{valueB}/, valueA being the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
