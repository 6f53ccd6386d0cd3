using System;
using StructureMap;

namespace Beldavia.Lib.StructureMap
{
	public class StructureMapBootStrapper<TContainerConfigurator> : IBootstrapper where TContainerConfigurator : IContainerConfigurator, new()
	{

		public void BootstrapStructureMap()
		{
			// Initialize rebuilds the shared container, so it must run before the configurator
			// registers anything, or those registrations would be lost.
			ObjectFactory.Initialize(delegate(IInitializationExpression x)
			{
				x.IgnoreStructureMapConfig = false;
			});

			IContainer structureMapContainer = global::StructureMap.ObjectFactory.Container;
			// A struct configurator is used as its default value; a class configurator is created
			// through its required parameterless constructor.
			var configurator = default(TContainerConfigurator) != null ? default(TContainerConfigurator) : Activator.CreateInstance<TContainerConfigurator>();
			configurator.ConfigureContainer(structureMapContainer);
		}

		public static void Bootstrap()
		{
			var starter = new StructureMapBootStrapper<TContainerConfigurator>();
			starter.BootstrapStructureMap();
		}

	}
}
