/*
 * Result of GetProfilesForUser: the matching profile entries.
 */
using System.Collections.Generic;
using System.Web.Profile;

namespace PortalShell.Common.Providers
{
    public class ProfileResult
    {
        public IList<ProfileInfo> Matches { get; set; }
    }
}
