// Stand-in for the PortalShell lookup service: starts LookupService at the base address that
// App.config names, answering from the data file named on the command line, until it is stopped.
using System;
using System.Configuration;
using System.Threading;
using Beldavia.Lib.ServiceModel.Authentication;
using Beldavia.Lib.ServiceModel.Configuration;

namespace PortalShell.LookupService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono LookupService.exe <data file>");
                Environment.Exit(1);
            }
            var certificate = CertificateUtil.LoadCertificateFromConfiguration(new CertificateConfigurationElement
            {
                FileName = ConfigurationManager.AppSettings["serviceCertificate"],
                Password = ConfigurationManager.AppSettings["serviceCertificatePassword"]
            });
            LookupService.Open(ConfigurationManager.AppSettings["baseAddress"], args[0], certificate);
            Console.WriteLine("Lookup service listening at {0}", ConfigurationManager.AppSettings["baseAddress"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
