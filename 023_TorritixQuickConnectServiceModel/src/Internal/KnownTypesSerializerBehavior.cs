using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Hands each operation's known types ([ServiceKnownType] on the contract) to its serializer.
    /// Mono's WCF drops them for synchronous operations, so parameters typed by an interface
    /// (IConnectionParameterCollection, IConnectionPointDescription) could not be read without it.
    /// Both ends need it under Mono: the remote connectors host on its connector-proxy host, the
    /// server on its remote connector-proxy client.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public static void Apply(ServiceHost host)
        {
            foreach (var endpoint in host.Description.Endpoints)
            {
                Apply(endpoint);
            }
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            var types = new List<Type>(operation.KnownTypes);
            if (knownTypes != null)
            {
                types.AddRange(knownTypes);
            }

            return base.CreateSerializer(type, name, ns, types);
        }
    }
}
