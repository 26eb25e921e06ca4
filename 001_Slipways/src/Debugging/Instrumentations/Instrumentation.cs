/*
 * Exposes a static Apply hook that receives a world and its service registry.
 */
using Meve.Worlds;
using Meve.Worlds.Services;

namespace Slipways.Debugging.Instrumentations
{
	public static class Instrumentation
	{
		public static void Apply(World world, ServiceRegistry services)
		{
		}
	}
}
