using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel of type T to the application server published as
    /// net.tcp://{server}/{service}, where server is the host (or host:port) and service the service name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + service));
            KnownTypesBehavior.AddTo(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Hands each operation's ServiceKnownType list (object[] for the object parameters) to its
    /// serializer, because Mono's formatter drops that list for synchronous operations.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private KnownTypesBehavior(OperationDescription operation) : base(operation) { this.operation = operation; }

        public static void AddTo(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations) { operation.Behaviors.Add(new KnownTypesBehavior(operation)); }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }
    }
}
