/*
 * Runs a console tour of the libraries. It parses sample HTTP Range headers and prints the
 * application URL with and without a current request. It then bootstraps the shared StructureMap
 * container with ExampleConfigurator, resolves IGreeter from it and merges two XML strings. Last,
 * it calls the identity, role and profile lookups through PortalShellClient. The lookups need a
 * lookup service at the address in the lookupServiceAddress app setting; when none answers, the
 * catch turns EndpointNotFoundException into a hint to start one.
 */
using System;
using System.Configuration;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Web;
using StructureMap;
using Beldavia.Lib.ServiceModel.Configuration;
using Beldavia.Lib.StructureMap;
using Beldavia.Lib.Web;
using Beldavia.Lib.Xml;
using PortalShell.Common.Providers;
using PortalShell.Common.QID;

namespace Beldavia.Example
{
	public interface IGreeter
	{
		string Greet();
	}

	public class Greeter : IGreeter
	{
		public string Greet() { return "Hello from the shared container"; }
	}

	public class ExampleConfigurator : IContainerConfigurator
	{
		public void ConfigureContainer(IContainer container)
		{
			container.Configure(x => x.For<IGreeter>().Use<Greeter>());
		}
	}

	public static class Program
	{
		public static void Main()
		{
			// Beldavia.Lib.Web: HTTP Range headers and the application's URL.
			foreach (string header in new[] { "bytes=0-99", "bytes=500-", "bytes=-500", "bytes=0-1,5-9", null })
			{
				Range range = Range.Parse(header);
				Console.WriteLine("Range.Parse({0}): offset {1}, length {2}", header ?? "null", range.Offset, range.Length);
			}
			Console.WriteLine("Application URL without a request: {0}", WebApplicationUtil.FullyQualifiedApplicationPath ?? "null");
			// A request for a URL on port 8080 is set as the current context so the application
			// URL can be derived from it. It is cleared right after, so later code sees no
			// request.
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://shop.example.test:8080/catalog/item.aspx", ""), new HttpResponse(TextWriter.Null));
			Console.WriteLine("Application URL for {0}: {1}", HttpContext.Current.Request.Url, WebApplicationUtil.FullyQualifiedApplicationPath);
			HttpContext.Current = null;

			// Beldavia.Lib.StructureMap: the configurator registers a service in the shared container.
			StructureMapBootStrapper<ExampleConfigurator>.Bootstrap();
			Console.WriteLine(ObjectFactory.Container.GetInstance<IGreeter>().Greet());

			// Beldavia.Lib.Xml: merges a source document into a destination, steered by the source's control attributes.
			Console.WriteLine(XmlUtil.MergeXml(
				"<settings><item key=\"color\" value=\"red\"/><item key=\"size\" value=\"9\"/></settings>",
				"<settings><item key=\"color\" value=\"blue\" _valueAttributes=\"value\"/><!--added--><item key=\"shape\" value=\"round\"/></settings>"));

			// PortalShell.Common.Providers: the three lookups, against the lookup service stand-in.
			var endpoint = new EndpointConfigurationElement { Address = ConfigurationManager.AppSettings["lookupServiceAddress"], Identity = "lookupservice" };
			// The client checks the service against the public service.cer and proves itself with
			// client.pfx and its password. CertificateUtil reads both relative to the program's
			// folder.
			endpoint.CertificateConfiguration.FileName = "service.cer";
			var certificate = new CertificateConfigurationElement { FileName = "client.pfx", Password = "client" };
			var client = new PortalShellClient();
			try
			{
				IdentityResult identities = client.GetService<IIdentityLookup>(endpoint, certificate).FindIdentities(new IdentityQuery { Filter = new IdentityFilter { Name = "an" } });
				Console.WriteLine("Identities named \"an\" ({0}): {1}", identities.TotalMatches, string.Join(", ", identities.Matches.Select(i => i.UserName + " <" + i.Email + ">")));
				RoleResult roles = client.GetService<IRoleLookup>(endpoint, certificate).GetRolesForUser(new RoleQuery { Filter = new RoleFilter { UserName = "anna" } });
				Console.WriteLine("Roles of anna: {0}", string.Join(", ", roles.Matches.Select(r => r.Name)));
				foreach (var value in client.GetService<IProfileLookup>(endpoint, certificate).LoadProfile("anna", true))
				{
					// Values that are Relations are listed relation by relation, with the
					// deregistration date where one is set. Any other value is printed as it is.
					var relations = value.Value as Relations;
					Console.WriteLine("Profile of anna, {0}: {1}", value.Key, relations == null ? value.Value : string.Join(", ", relations.Relationer.Select(r =>
						r.Relationstyp + " " + r.PersonNr + (r.Avregistrering == null ? "" : " (deregistered " + r.Avregistrering.Avregistreringsdatum.ToString("yyyy-MM-dd") + ")"))));
				}
			}
			catch (EndpointNotFoundException)
			{
				Console.WriteLine("No lookup service at {0}: start the stand-in first (see README).", endpoint.Address);
			}
		}
	}
}
