// Stand-in para el servidor de aplicaciones Kactus: abre el servicio IKNmPexusWCF por net.tcp.
namespace KNmPexusWCF
{
    using System;
    using System.ServiceModel;
    using KactusDiscovery;
    using KNmPexusBD.ServiceReference;

    public static class Program
    {
        public static ServiceHost AbrirHost(int pPuerto)
        {
            var host = new ServiceHost(typeof(ServidorKNmPexus));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPexusWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + pPuerto + "/IKNmPexusWCF");
            SerializadorTiposConocidos.Aplicar(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            var host = AbrirHost(puerto);
            Console.WriteLine("KNmPexusWCF escuchando en " + host.Description.Endpoints[0].Address);
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
        }
    }
}
