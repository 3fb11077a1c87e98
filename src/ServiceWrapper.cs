using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal net.tcp (sin seguridad) hacia el servicio serviceName en la direccion base address.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            EndpointAddress endpoint = new EndpointAddress(new Uri(new Uri(address), serviceName));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), endpoint).CreateChannel();
        }
    }
}
