/*
 * Plain data holder for one account's details, returned in IdentityResult.Matches by
 * FindIdentities.
 */
using System;

namespace PortalShell.Common.Providers
{
    public class Identity
    {
        public string ProviderName { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Typed as object so a key of any type fits; callers must cast it back.
        /// </summary>
        public Object ProviderUserKey { get; set; }

        public string Email { get; set; }

        public string PasswordQuestion { get; set; }

        public string Comment { get; set; }

        public bool IsApproved { get; set; }

        public bool IsLockedOut { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime LastLoginDate { get; set; }

        public DateTime LastActivityDate { get; set; }

        public DateTime LastPasswordChangedDate { get; set; }

        public DateTime LastLockoutDate { get; set; }
    }
}
