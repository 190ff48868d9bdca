/*
 * Builds a client channel for the WCF contract T over net.tcp with transport security, and gives
 * each operation a serializer that also receives the operation's declared known types. AbrirHost
 * applies the same serializer change to the server endpoint.
 */
namespace KactusDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", pStServidor, pStPuerto, typeof(T).Name)));
            // Runs before CreateChannel, which builds the channel from the endpoint description as
            // it is at that moment.
            SerializadorTiposConocidos.Aplicar(factory.Endpoint);
            this.Channel = factory.CreateChannel();
        }
    }

    // Mono no entrega los [ServiceKnownType] de la operacion al serializador:
    // este comportamiento se los pasa (lo usan el cliente y el servidor).
    public class SerializadorTiposConocidos : DataContractSerializerOperationBehavior
    {
        private OperationDescription g_operacion;

        public SerializadorTiposConocidos(OperationDescription pOperacion) : base(pOperacion)
        {
            this.g_operacion = pOperacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(this.g_operacion.KnownTypes));
        }

        public static void Aplicar(ServiceEndpoint pEndpoint)
        {
            foreach (var operacion in pEndpoint.Contract.Operations)
            {
                // Removing the default first leaves only one serializer behavior on each
                // operation.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorTiposConocidos(operacion));
            }
        }
    }
}
