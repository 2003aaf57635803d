using System.ServiceModel;

namespace KactusDiscovery
{
    /********************
     * 
     * Observación:                  Abre el canal WCF del contrato T hacia
     *                               el BD-KSrv por net.tcp (con sesión).
     * 
     ********************/
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal abierto hacia el BD-KSrv.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Conecta con el servicio valueB del servidor valueA (host:puerto): net.tcp://{valueA}/{valueB},
        /// con seguridad de transporte (credenciales de Windows, cifrado y firmado).
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + "/" + valueB);

            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
