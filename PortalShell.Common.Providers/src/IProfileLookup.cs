/*
 * Service contract for profile lookups with two operations: a filtered query that returns a
 * ProfileResult, and LoadProfile, which returns a dictionary from name to object. The known-type
 * attributes let Relations, Relation and Deregistration values travel inside that dictionary.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace PortalShell.Common.Providers
{
    [ServiceKnownType(typeof(QID.Relations))]
    [ServiceKnownType(typeof(QID.Relation))]
    [ServiceKnownType(typeof(QID.Deregistration))]
    
    [ServiceContract(Namespace = "http://lookup.example/PortalShell/v1/Lookup/Profile")]
    public interface IProfileLookup
    {
        [OperationContract]
        ProfileResult GetProfilesForUser(ProfileQuery profileQuery);

        [OperationContract]
        Dictionary<string, object> LoadProfile(string username, bool isAuthenticated);
    }

}
