/*
 * Service contract for role lookups: both operations take a RoleQuery and return a RoleResult.
 */
using System.ServiceModel;

namespace PortalShell.Common.Providers
{
    [ServiceContract(Namespace = "http://lookup.example/PortalShell/v1/Lookup/Role")]
    public interface IRoleLookup
    {
        [OperationContract]
        RoleResult GetRolesForUser(RoleQuery roleQuery);

        [OperationContract]
        RoleResult GetUsersInRole(RoleQuery roleQuery);

    }
}
