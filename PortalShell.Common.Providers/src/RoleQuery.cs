/*
 * Wraps a RoleFilter and creates one on first read, so reading Filter never yields null.
 */
namespace PortalShell.Common.Providers
{
    public class RoleQuery
    {
        private RoleFilter _filter;

        public RoleFilter Filter
        {
            get { return _filter ?? (_filter = new RoleFilter()); }
            set { _filter = value; }
        }
    }
}
