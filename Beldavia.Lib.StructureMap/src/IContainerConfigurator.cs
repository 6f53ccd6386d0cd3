/*
 * Lets a class apply its own registrations to a supplied StructureMap container.
 */
using StructureMap;

namespace Beldavia.Lib.StructureMap
{
	public interface IContainerConfigurator
	{
		void ConfigureContainer(IContainer container);
	}
}
