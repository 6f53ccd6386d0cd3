/*
 * Describes one service endpoint in a configuration file: a required address, an optional identity
 * and a nested certificate element. Reading Certificate loads that element's file through
 * CertificateUtil.
 */
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using Beldavia.Lib.ServiceModel.Authentication;

namespace Beldavia.Lib.ServiceModel.Configuration
{
    /// <summary>
    /// A service's address, its DNS identity and its public certificate.
    /// </summary>
    public class EndpointConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("address", IsRequired = true)]
        public string Address
        {
            get { return (string)this["address"]; }
            set { this["address"] = value; }
        }

        [ConfigurationProperty("identity")]
        public string Identity
        {
            get { return (string)this["identity"]; }
            set { this["identity"] = value; }
        }

        /// <summary>
        /// The file of the service's certificate.
        /// </summary>
        [ConfigurationProperty("certificate")]
        public CertificateConfigurationElement CertificateConfiguration
        {
            get { return (CertificateConfigurationElement)this["certificate"]; }
        }

        public X509Certificate2 Certificate
        {
            // Each read loads the file again, so a missing or unreadable file fails here, when the
            // certificate is asked for, not when the configuration is read.
            get { return CertificateUtil.LoadCertificateFromConfiguration(CertificateConfiguration); }
        }
    }
}
