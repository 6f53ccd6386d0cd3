/*
 * Wraps a ProfileFilter and creates one on first read, so reading Filter never yields null.
 */
namespace PortalShell.Common.Providers
{
    public class ProfileQuery
    {
        private ProfileFilter _filter;

        public ProfileFilter Filter
        {
            get { return _filter ?? (_filter = new ProfileFilter()); }
            set { _filter = value; }
        }
    }
}
