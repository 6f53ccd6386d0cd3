/*
 * Filter for GetProfilesForUser, carried inside ProfileQuery.
 */
using System.Web.Profile;

namespace PortalShell.Common.Providers
{
    public class ProfileFilter
    {
        public ProfileAuthenticationOption AuthenticationOption { get; set; }
        public string Username { get; set; }
    }
}
