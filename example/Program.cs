using System;
using System.IO;
using System.Web;
using StructureMap;
using Beldavia.Lib.StructureMap;
using Beldavia.Lib.Web;
using Beldavia.Lib.Xml;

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
		}
	}
}
