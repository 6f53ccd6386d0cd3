/*
 * Initializes the static StructureMap ObjectFactory, then passes its container to a fresh instance
 * of the type argument so that type can add registrations.
 */
using StructureMap;

namespace Beldavia.Lib.StructureMap
{
	public class StructureMapBootStrapper<TContainerConfigurator> : IBootstrapper where TContainerConfigurator : IContainerConfigurator, new()
	{

		public void BootstrapStructureMap()
		{
			ObjectFactory.Initialize(delegate(IInitializationExpression x)
			{
				x.IgnoreStructureMapConfig = false;
			});

			IContainer structureMapContainer = ObjectFactory.Container;
			// The new() constraint on the type argument is what allows this parameterless
			// construction.
			var configurator = new TContainerConfigurator();
			configurator.ConfigureContainer(structureMapContainer);
		}

		public static void Bootstrap()
		{
			var starter = new StructureMapBootStrapper<TContainerConfigurator>();
			starter.BootstrapStructureMap();
		}

	}
}
