/*
 * Result of FindIdentities: a list of matches plus a separate total count.
 */
using System.Collections.Generic;

namespace PortalShell.Common.Providers
{
    public class IdentityResult
    {
        public int TotalMatches { get; set; }
        public List<Identity> Matches { get; set; }
    }
}
