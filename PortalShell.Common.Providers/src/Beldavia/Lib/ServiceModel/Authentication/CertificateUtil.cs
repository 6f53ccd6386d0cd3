using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Beldavia.Lib.ServiceModel.Configuration;

namespace Beldavia.Lib.ServiceModel.Authentication
{
    public static class CertificateUtil
    {
        /// <summary>
        /// Loads the certificate that the element names; a relative file name is read from the
        /// program's folder.
        /// </summary>
        public static X509Certificate2 LoadCertificateFromConfiguration(CertificateConfigurationElement certificate)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, certificate.FileName);
            return string.IsNullOrEmpty(certificate.Password) ? new X509Certificate2(fileName) : new X509Certificate2(fileName, certificate.Password);
        }
    }
}
