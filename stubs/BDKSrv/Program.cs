using System;
using System.ServiceModel;
using System.Threading;
using KBpProtoBD.ServiceReference;

namespace BDKSrv
{
    /********************
     * 
     * Observación:                  Sustituto (stub) del BD-KSrv, el servidor
     *                               de aplicaciones de Kactus: publica
     *                               IKBpProtoWCF por net.tcp hasta que se termine.
     * 
     ********************/
    public class Program
    {
        /// <summary>
        /// Uso: BDKSrv.exe host:puerto servicio (los mismos dos valores de Set_Appserver).
        /// </summary>
        public static void Main(string[] args)
        {
            Abrir(args[0], args[1]);
            Console.WriteLine("BD-KSrv (sustituto) escuchando en net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Abre el servicio en net.tcp://{servidor}/{servicio}, una instancia por sesión.
        /// </summary>
        public static ServiceHost Abrir(string servidor, string servicio)
        {
            ServiceHost host = new ServiceHost(typeof(KBpProtoWCF));
            host.AddServiceEndpoint(typeof(IKBpProtoWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://" + servidor + "/" + servicio);
            host.Open();
            return host;
        }
    }
}
