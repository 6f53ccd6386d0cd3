/*
 * Checks that bootstrapping hands the configurator a new shared container. The first run writes a
 * StructureMap.config into the program folder, so its IClock default is registered alongside the
 * configurator's IGreeting. A second run with an empty configurator must leave neither registered,
 * which shows the container was replaced.
 */
using System;
using System.IO;
using Beldavia.Lib.StructureMap;
using StructureMap;
using Xunit;

namespace Beldavia.Tests
{
	public interface IGreeting { }

	public class Greeting : IGreeting { }

	public interface IClock { }

	public class Clock : IClock { }

	public class GreetingConfigurator : IContainerConfigurator
	{
		public void ConfigureContainer(IContainer container)
		{
			container.Configure(x => x.For<IGreeting>().Use<Greeting>());
		}
	}

	public class EmptyConfigurator : IContainerConfigurator
	{
		public void ConfigureContainer(IContainer container) { }
	}

	public class StructureMapBootStrapperTests
	{
		[Fact]
		public void BootstrapHandsTheConfiguratorAFreshSharedContainerWithTheConfigFileApplied()
		{
			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StructureMap.config");
			File.WriteAllText(configFile, "<StructureMap><DefaultInstance PluginType=\"Beldavia.Tests.IClock, Tests\" PluggedType=\"Beldavia.Tests.Clock, Tests\"/></StructureMap>");
			try
			{
				StructureMapBootStrapper<GreetingConfigurator>.Bootstrap();
			}
			finally
			{
				// The file is deleted straight after the first Bootstrap, so the second run finds
				// no config file and registers nothing from it.
				File.Delete(configFile);
			}
			Assert.IsType<Greeting>(ObjectFactory.Container.GetInstance<IGreeting>());
			Assert.IsType<Clock>(ObjectFactory.Container.GetInstance<IClock>());

			StructureMapBootStrapper<EmptyConfigurator>.Bootstrap();
			Assert.Null(ObjectFactory.Container.TryGetInstance<IGreeting>());
			Assert.Null(ObjectFactory.Container.TryGetInstance<IClock>());
		}
	}
}
