/*
 * Builds a WCF channel to one of three lookup services. GetService picks a service file from the
 * requested contract type, appends it to the configured address, and chooses message security or
 * transport-with-message security from the URL scheme. The binding uses certificate credentials,
 * raised size quotas and the optional SendTimeout. Each operation's serializer behaviour is
 * replaced, and both certificates are set on the factory before the channel is created.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Beldavia.Lib.ServiceModel.Authentication;
using Beldavia.Lib.ServiceModel.Configuration;

namespace PortalShell.Common.Providers
{
    public class PortalShellClient
	{
        /// <summary>
        /// When this is null, the binding keeps its default send timeout. It is read only while the
        /// binding is being built, so it must be set before GetService is called.
        /// </summary>
        public TimeSpan? SendTimeout { get; set; }

		#region Methods
        /// <summary>
        /// Any contract other than IIdentityLookup, IRoleLookup or IProfileLookup throws
        /// NotSupportedException before any connection work is done.
        /// </summary>
        public T GetService<T>(EndpointConfigurationElement lookupProvider, CertificateConfigurationElement certificate)
        {
            string serviceFile;

            if (typeof(T) == typeof(IIdentityLookup))
            {
                serviceFile = "identity.svc";

            }
            else if (typeof(T) == typeof(IRoleLookup))
            {
                serviceFile = "role.svc";
            }
            else if (typeof(T) == typeof(IProfileLookup))
            {
                serviceFile = "profile.svc";
            }
            else
            {
                throw new NotSupportedException(String.Concat("The Client can not create a client vs a ", typeof(T).FullName, " contract."));
            }

            // Create URI
            var addressUrl = lookupProvider.Address;

            // Adds a slash only when one is missing, so an address of host/lookup becomes
            // host/lookup/identity.svc for IIdentityLookup. Address must not be null, or EndsWith
            // throws.
            if (!addressUrl.EndsWith("/")) {
                addressUrl += "/";
            }
            addressUrl += serviceFile;

            var url = new Uri(addressUrl);
            var endpointAddress = new EndpointAddress(
                        url,
                        new DnsEndpointIdentity(lookupProvider.Identity));
            
			// Determine the security mode
			var securityMode = SecurityMode.Message;
			// Over HTTPS the transport encrypts the traffic and the certificate credential travels
			// in the message; any other scheme relies on message security alone.
			if (url.Scheme == Uri.UriSchemeHttps)
			{
				securityMode = SecurityMode.TransportWithMessageCredential;
			}

			// Create binding
            var binding = new WSHttpBinding(securityMode);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            // With negotiation turned off, the service certificate is not fetched from the
            // service, so it must be supplied through DefaultCertificate below. With no security
            // context, each call is secured on its own.
            binding.Security.Message.NegotiateServiceCredential = false;
            binding.Security.Message.EstablishSecurityContext = false;
            // These are raised to the maximum so that large lookup results are not rejected by the
            // default quotas.
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;

            if (SendTimeout != null)
            {
                binding.SendTimeout = SendTimeout.Value;
            }

            var channelFactory = new ChannelFactory<T>(binding, endpointAddress);
            // Mono's formatter leaves the contract's known types out; this behaviour hands them on.
            foreach (OperationDescription operation in channelFactory.Endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerOperationBehavior(operation));
            }

            var clientCertificate = CertificateUtil.LoadCertificateFromConfiguration(certificate);

			channelFactory.Credentials.ServiceCertificate.DefaultCertificate = lookupProvider.Certificate;
        	channelFactory.Credentials.ClientCertificate.Certificate = clientCertificate;
            return channelFactory.CreateChannel();
        }
		#endregion
	}
}
