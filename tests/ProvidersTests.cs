/*
 * Runs the identity, role and profile lookups end to end. An xUnit class fixture opens the lookup
 * service hosts on a loopback port with sample-data.xml once for the test class and closes them
 * afterwards. Each test asks the fixture for a client proxy built by PortalShellClient. The
 * expected names, counts and values come from sample-data.xml in the test output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Web.Profile;
using Beldavia.Lib.ServiceModel.Authentication;
using Beldavia.Lib.ServiceModel.Configuration;
using PortalShell.Common.Providers;
using PortalShell.Common.QID;
using Xunit;

namespace Beldavia.Tests
{
	/// <summary>
	/// Hosts the lookup service stand-in with its sample data for the tests of one class.
	/// </summary>
	public class LookupServiceHost : IDisposable
	{
		/// <summary>
		/// The hosts are opened in the field initializer, so they listen as soon as xUnit builds
		/// the fixture, before the first test. If Open throws, for example because the port is
		/// taken, no test of the class can run.
		/// </summary>
		private readonly ServiceHost[] _hosts = PortalShell.LookupService.LookupService.Open("http://127.0.0.1:8732/lookup/",
			Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.xml"),
			CertificateUtil.LoadCertificateFromConfiguration(new CertificateConfigurationElement { FileName = "service.pfx", Password = "lookup" }));

		public T GetService<T>()
		{
			// The client gets service.cer and client.pfx, while the hosts were opened with
			// service.pfx.
			var endpoint = new EndpointConfigurationElement { Address = "http://127.0.0.1:8732/lookup", Identity = "lookupservice" };
			endpoint.CertificateConfiguration.FileName = "service.cer";
			var certificate = new CertificateConfigurationElement { FileName = "client.pfx", Password = "client" };
			return new PortalShellClient().GetService<T>(endpoint, certificate);
		}

		public void Dispose()
		{
			foreach (ServiceHost host in _hosts)
			{
				host.Close();
			}
		}
	}

	public class PortalShellClientTests : IClassFixture<LookupServiceHost>
	{
		private readonly LookupServiceHost _service;

		public PortalShellClientTests(LookupServiceHost service)
		{
			_service = service;
		}

		[Fact]
		public void FindIdentitiesCountsAllMatchesAndGivesThePageAsked()
		{
			// PageIndex 1 with PageSize 1 asks for the second match only. Two identities contain
			// "an", but only the second, anders, comes back, while TotalMatches still counts both.
			IdentityResult result = _service.GetService<IIdentityLookup>().FindIdentities(new IdentityQuery { Filter = new IdentityFilter { Name = "an", PageIndex = 1, PageSize = 1 } });

			Assert.Equal(2, result.TotalMatches);
			Assert.Equal("anders@example.test", result.Matches.Single().Email);
		}

		[Fact]
		public void RoleLookupGivesRolesForAUserAndUsersInARole()
		{
			var roles = _service.GetService<IRoleLookup>();

			Assert.Equal(new[] { "editor", "admin" }, roles.GetRolesForUser(new RoleQuery { Filter = new RoleFilter { UserName = "anna" } }).Matches.Select(r => r.Name));
			Assert.Empty(roles.GetRolesForUser(new RoleQuery { Filter = new RoleFilter { UserName = "bertil" } }).Matches);
			Assert.Equal(new[] { "anna", "anders" }, roles.GetUsersInRole(new RoleQuery { Filter = new RoleFilter { Role = "editor" } }).Matches.Select(r => r.Name));
		}

		[Fact]
		public void ProfileLookupGivesProfilesAndLoadsValuesWithRelations()
		{
			var profiles = _service.GetService<IProfileLookup>();

			IList<ProfileInfo> matches = profiles.GetProfilesForUser(new ProfileQuery { Filter = new ProfileFilter { Username = "anna", AuthenticationOption = ProfileAuthenticationOption.Authenticated } }).Matches;
			Dictionary<string, object> values = profiles.LoadProfile("anna", true);

			Assert.False(matches.Single().IsAnonymous);
			Assert.Equal("Uppsala", values["City"]);
			Relation spouse = ((Relations)values["Relations"]).Relationer[1];
			Assert.Equal("spouse", spouse.Relationstyp);
			Assert.Equal("AV", spouse.Avregistrering.AvregistreringsorsakKod);
		}

		[Fact]
		public void GetServiceRefusesAnotherContract()
		{
			// IDisposable is none of the lookup contracts, so GetService is expected to refuse it.
			Assert.Throws<NotSupportedException>(() => _service.GetService<IDisposable>());
		}
	}
}
