/*
 * Filter for role lookups, carried inside RoleQuery.
 */
namespace PortalShell.Common.Providers
{
    public class RoleFilter
    {
        public string Role { get; set; }

        public string UserName { get; set; }
    }
}
