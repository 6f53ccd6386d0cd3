// Stand-in for the StructureMap 2.x members that Beldavia.Lib.StructureMap calls and the served
// StructureMap 4.7.1 no longer has: ObjectFactory.Initialize, ObjectFactory.Container,
// IInitializationExpression.IgnoreStructureMapConfig and IBootstrapper. The container itself is
// StructureMap 4.7.1's own.
using System;
using System.IO;
using System.Xml;

namespace StructureMap
{
	public interface IBootstrapper
	{
		void BootstrapStructureMap();
	}

	public interface IInitializationExpression
	{
		/// <summary>
		/// True to leave out the StructureMap.config file in the program's folder.
		/// </summary>
		bool IgnoreStructureMapConfig { get; set; }
	}

	public static class ObjectFactory
	{
		private class InitializationExpression : IInitializationExpression
		{
			public bool IgnoreStructureMapConfig { get; set; }
		}

		/// <summary>
		/// The shared container, replaced by each Initialize.
		/// </summary>
		public static IContainer Container { get; private set; }

		/// <summary>
		/// Makes a new shared container and, unless the action sets IgnoreStructureMapConfig, registers
		/// the defaults that StructureMap.config names:
		/// &lt;StructureMap&gt;&lt;DefaultInstance PluginType="Type, Assembly" PluggedType="Type, Assembly"/&gt;&lt;/StructureMap&gt;
		/// </summary>
		public static void Initialize(Action<IInitializationExpression> action)
		{
			var container = new Container();
			Container = container;
			var expression = new InitializationExpression();
			action(expression);

			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StructureMap.config");
			if (expression.IgnoreStructureMapConfig || !File.Exists(configFile))
			{
				return;
			}
			var config = new XmlDocument();
			config.Load(configFile);
			foreach (XmlElement defaultInstance in config.SelectNodes("/StructureMap/DefaultInstance"))
			{
				Type pluginType = Type.GetType(defaultInstance.GetAttribute("PluginType"), true);
				Type pluggedType = Type.GetType(defaultInstance.GetAttribute("PluggedType"), true);
				container.Configure(x => x.For(pluginType).Use(pluggedType));
			}
		}
	}
}
