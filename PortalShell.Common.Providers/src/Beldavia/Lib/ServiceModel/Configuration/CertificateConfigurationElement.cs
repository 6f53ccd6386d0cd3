using System.Configuration;

namespace Beldavia.Lib.ServiceModel.Configuration
{
    /// <summary>
    /// Names a certificate file: a .pfx with its password, or a public .cer without one.
    /// </summary>
    public class CertificateConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("fileName", IsRequired = true)]
        public string FileName
        {
            get { return (string)this["fileName"]; }
            set { this["fileName"] = value; }
        }

        [ConfigurationProperty("password")]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }
    }
}
