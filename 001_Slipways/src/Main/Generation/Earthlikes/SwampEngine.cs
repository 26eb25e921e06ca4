/*
 * Generates planets exactly as EarthlikeEngine does, under its own engine ID, with a Create
 * factory that returns a SwampEngine.
 */
using Meve.Worlds.Services;
using Slipways.Main.Things.Planets;

namespace Slipways.Main.Generation.Earthlikes;

public class SwampEngine : EarthlikeEngine
{
	public static readonly string EngineID = "swamp";

	public SwampEngine(PlanetKind kind) : base(kind) { }

	public new static IPlanetGenerationEngine Create(ServiceRegistry _, PlanetKind kind)
	{
		return new SwampEngine(kind);
	}
}
