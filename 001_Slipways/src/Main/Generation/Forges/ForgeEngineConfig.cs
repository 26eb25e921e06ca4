/*
 * Holds the seven material slots a forge-type planet engine reads; the constructor adds nothing
 * and passes the value dictionary on to the base EngineConfig.
 */
using System.Collections.Generic;
using Meve.Randomizing;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Generation.Stamps;
using Slipways.Main.Things.Planets;
using Slipways.Rendering;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Slipways.Main.Generation.Forges
{
	public class ForgeEngineConfig: EngineConfig
	{
		public Material main;
		public Material height;
		public Material flatten;
		public Material terrgen;
		public Material lines;
		public Material vents;
		public Material sandNoise;

		/// <summary>
		/// Nothing runs here beyond the base constructor, so any filling of the material fields
		/// from values happens there.
		/// </summary>
		public ForgeEngineConfig(IReadOnlyDictionary<string, object> values) : base(values)
		{

		}
	}
}
