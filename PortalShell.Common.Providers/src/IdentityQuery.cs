/*
 * Query wrapper for FindIdentities. The Filter getter creates an empty IdentityFilter on first
 * read, so reading it never yields null and callers can set Name, Email or paging directly.
 */
using System.Runtime.Serialization;

namespace PortalShell.Common.Providers
{
    public class IdentityQuery
    {
        private IdentityFilter _filter;

        public IdentityFilter Filter
        {
            get { return _filter ?? (_filter = new IdentityFilter()); }
            set { _filter = value; }
        }
    }

    [DataContract]
    public class IdentityFilter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        /// <summary>
        /// PageSize starts at 100 until a caller sets it, while PageIndex starts at 0.
        /// </summary>
        private int _pageSize = 100;

        [DataMember]
        public string Email { get; set; }
    }
}
