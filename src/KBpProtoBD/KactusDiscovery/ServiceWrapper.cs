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
        /// Conecta con el servicio del servidor (host:puerto): net.tcp://{servidor}/{servicio},
        /// con seguridad de transporte (credenciales de Windows, cifrado y firmado).
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            // The host must use the same SecurityMode.Transport binding, or the calls fail; the
            // stub host in this solution does.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + "/" + servicio);

            // CreateChannel does not connect yet: the connection is opened on the first call.
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
