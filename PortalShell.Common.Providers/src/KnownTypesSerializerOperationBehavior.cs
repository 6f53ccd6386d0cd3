using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace PortalShell.Common.Providers
{
    /// <summary>
    /// Hands an operation's known types to its serializer. Mono's message formatter leaves them out
    /// for synchronous operations, so a known type such as QID.Relations could not be read back.
    /// </summary>
    public class KnownTypesSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription _operation;

        public KnownTypesSerializerOperationBehavior(OperationDescription operation) : base(operation)
        {
            _operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(_operation.KnownTypes).ToList());
        }
    }
}
