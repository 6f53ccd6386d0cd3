/*
 * Result of both IRoleLookup operations: the matching roles.
 */
using System.Collections.Generic;

namespace PortalShell.Common.Providers
{
    public class RoleResult
    {
        public IList<Role> Matches { get; set; }
    }
}
