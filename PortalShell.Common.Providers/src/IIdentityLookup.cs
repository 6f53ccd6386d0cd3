/*
 * Service contract for looking up identities: one operation takes an IdentityQuery and returns an
 * IdentityResult.
 */
using System.ServiceModel;

namespace PortalShell.Common.Providers
{
    [ServiceContract(Namespace = "http://lookup.example/PortalShell/v1/Lookup/Identity")]
    public interface IIdentityLookup
    {
        [OperationContract]
        IdentityResult FindIdentities(IdentityQuery identityQuery);
    }
}
