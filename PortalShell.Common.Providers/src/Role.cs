/*
 * A single role name, returned in the matches of a RoleResult.
 */
namespace PortalShell.Common.Providers
{
    public class Role
    {
        public string Name { get; set; }
    }
}
