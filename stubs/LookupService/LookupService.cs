// Stand-in for the PortalShell lookup service, which can't be had here. It hosts IIdentityLookup,
// IRoleLookup and IProfileLookup at identity.svc, role.svc and profile.svc under a base address,
// with the binding that PortalShellClient builds for an http address, and answers from an XML
// data file (see sample-data.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text;
using System.Web.Profile;
using System.Xml;
using PortalShell.Common.Providers;
using PortalShell.Common.QID;

namespace PortalShell.LookupService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LookupService : IIdentityLookup, IRoleLookup, IProfileLookup
    {
        private readonly XmlDocument _data;

        public LookupService(XmlDocument data)
        {
            _data = data;
        }

        /// <summary>
        /// Opens a host for each of the three lookups under baseAddress, answering from dataFile.
        /// </summary>
        public static ServiceHost[] Open(string baseAddress, string dataFile, X509Certificate2 certificate)
        {
            var data = new XmlDocument();
            data.Load(dataFile);
            var service = new LookupService(data);

            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            binding.Security.Message.NegotiateServiceCredential = false;
            binding.Security.Message.EstablishSecurityContext = false;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;

            // One host a contract: Mono's host answers only at the first of several endpoint addresses.
            var contracts = new[] { typeof(IIdentityLookup), typeof(IRoleLookup), typeof(IProfileLookup) };
            var serviceFiles = new[] { "identity.svc", "role.svc", "profile.svc" };
            var hosts = new ServiceHost[contracts.Length];
            for (int i = 0; i < contracts.Length; i++)
            {
                hosts[i] = new ServiceHost(service, new Uri(new Uri(baseAddress), serviceFiles[i]));
                hosts[i].AddServiceEndpoint(contracts[i], binding, "");

                // Mono's listener only sees a certificate given through a behaviour in the description.
                var credentials = new ServiceCredentials();
                credentials.ServiceCertificate.Certificate = certificate;
                credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                hosts[i].Description.Behaviors.Remove<ServiceCredentials>();
                hosts[i].Description.Behaviors.Add(credentials);
                hosts[i].Open();
            }
            return hosts;
        }

        /// <summary>
        /// Identities whose user name and e-mail contain the filter's Name and Email (an empty
        /// field matches all), one page of them.
        /// </summary>
        public IdentityResult FindIdentities(IdentityQuery identityQuery)
        {
            IdentityFilter filter = identityQuery.Filter;
            List<Identity> matches = Elements("identity")
                .Where(e => Contains(e.GetAttribute("userName"), filter.Name) && Contains(e.GetAttribute("email"), filter.Email))
                .Select(e => new Identity
                {
                    UserName = e.GetAttribute("userName"),
                    Email = e.GetAttribute("email"),
                    IsApproved = bool.Parse(e.GetAttribute("approved")),
                    CreationDate = Date(e, "created").Value
                })
                .ToList();
            return new IdentityResult
            {
                TotalMatches = matches.Count,
                Matches = matches.Skip(filter.PageIndex * filter.PageSize).Take(filter.PageSize).ToList()
            };
        }

        public RoleResult GetRolesForUser(RoleQuery roleQuery)
        {
            return new RoleResult
            {
                Matches = Elements("role")
                    .Where(e => Users(e).Contains(roleQuery.Filter.UserName, StringComparer.OrdinalIgnoreCase))
                    .Select(e => new Role { Name = e.GetAttribute("name") })
                    .ToList()
            };
        }

        /// <summary>
        /// The users of the role, each as a Role entry named after the user.
        /// </summary>
        public RoleResult GetUsersInRole(RoleQuery roleQuery)
        {
            return new RoleResult
            {
                Matches = Elements("role")
                    .Where(e => string.Equals(e.GetAttribute("name"), roleQuery.Filter.Role, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(Users)
                    .Select(user => new Role { Name = user })
                    .ToList()
            };
        }

        public ProfileResult GetProfilesForUser(ProfileQuery profileQuery)
        {
            ProfileFilter filter = profileQuery.Filter;
            return new ProfileResult
            {
                Matches = Profiles(filter.Username, filter.AuthenticationOption)
                    .Select(e => new ProfileInfo(e.GetAttribute("userName"), bool.Parse(e.GetAttribute("anonymous")),
                        Date(e, "lastActivity").Value, Date(e, "lastUpdated").Value, Encoding.UTF8.GetByteCount(e.InnerXml)))
                    .ToList()
            };
        }

        /// <summary>
        /// The values of the user's profile; a relations element gives a QID Relations value.
        /// </summary>
        public Dictionary<string, object> LoadProfile(string username, bool isAuthenticated)
        {
            var values = new Dictionary<string, object>();
            var option = isAuthenticated ? ProfileAuthenticationOption.Authenticated : ProfileAuthenticationOption.Anonymous;
            foreach (XmlElement profile in Profiles(username, option))
            {
                foreach (XmlElement value in profile.SelectNodes("value"))
                {
                    values[value.GetAttribute("name")] = value.InnerText;
                }
                foreach (XmlElement relations in profile.SelectNodes("relations"))
                {
                    values[relations.GetAttribute("name")] = new Relations
                    {
                        Relationer = relations.SelectNodes("relation").Cast<XmlElement>().Select(ToRelation).ToList()
                    };
                }
            }
            return values;
        }

        private static Relation ToRelation(XmlElement relation)
        {
            var deregistration = (XmlElement)relation.SelectSingleNode("deregistration");
            return new Relation
            {
                PersonNr = relation.GetAttribute("personNr"),
                Relationstyp = relation.GetAttribute("type"),
                RelationFromdatum = Date(relation, "from"),
                Avregistrering = deregistration == null ? null : new Deregistration
                {
                    AvregistreringsorsakKod = deregistration.GetAttribute("code"),
                    Avregistreringsdatum = Date(deregistration, "date").Value
                }
            };
        }

        private IEnumerable<XmlElement> Elements(string name)
        {
            return _data.DocumentElement.SelectNodes(name).Cast<XmlElement>();
        }

        private IEnumerable<XmlElement> Profiles(string username, ProfileAuthenticationOption option)
        {
            return Elements("profile").Where(e => string.Equals(e.GetAttribute("userName"), username, StringComparison.OrdinalIgnoreCase)
                && (option == ProfileAuthenticationOption.All || bool.Parse(e.GetAttribute("anonymous")) == (option == ProfileAuthenticationOption.Anonymous)));
        }

        private static IEnumerable<string> Users(XmlElement role)
        {
            return role.GetAttribute("users").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(user => user.Trim());
        }

        private static bool Contains(string value, string part)
        {
            return string.IsNullOrEmpty(part) || value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static DateTime? Date(XmlElement element, string attribute)
        {
            string value = element.GetAttribute(attribute);
            return value.Length == 0 ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
