/*
 * Splits generation parameters into two sets. The ones this class handles itself are matched by
 * name to its own public instance fields, which here means only globeSize. All other parameters
 * are returned so the caller can pass them to the engine. After generation, ApplyTo writes the
 * consumed globe size onto the planet and onto its first globe or its lava globes.
 */
using System.Collections.Generic;
using Slipways.Main.Generation.Lavas;

namespace Slipways.Main.Generation.Parameters
{
	public class EngineIndependentParameters
	{
		public float globeSize = 1f;

		public Dictionary<string, GenerationParameter> ConsumeParameters(IReadOnlyDictionary<string, GenerationParameter> parameters)
		{
			var remaining = new Dictionary<string, GenerationParameter>();
			foreach (var parameter in parameters.Values)
			{
				// Matches the full name exactly, so "globeSize" matches but "terrain.globeSize"
				// stays in remaining; DeclaredOnly skips inherited fields.
				var field = GetType().GetField(parameter.Name,
					System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.DeclaredOnly);
				if (field != null)
				{
					// The resolved Value must fit the field type; "2" resolves to a float and fits
					// globeSize.
					field.SetValue(this, parameter.Value);
				}
				else
				{
					remaining[parameter.Name] = parameter;
				}
			}

			return remaining;
		}

		public GeneratedPlanet ApplyTo(GeneratedPlanet planet)
		{
			planet.globeSize = globeSize;
			// Only the first globe is resized; with zero globes only planet.globeSize changes.
			if (planet.data is GlobesData globes && globes.Globes.Count >= 1)
			{
				globes.Globes[0].size = globeSize;
			}
			else if (planet.data is LavaGlobes lava)
			{
				lava.GlobeSize = globeSize;
			}
			
			return planet;
		}
	}
}
