using Meve.Worlds.CustomDatas;
using Newtonsoft.Json;
using Slipways.General.GameData.Seeds;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Persistence;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.GameData
{
	[System.Serializable]
	public class GameConfig
	{
		public DifficultyLevel Difficulty { get; set; }
		
		public SectorSpec Sector { get; set; }
		/// <summary>
		/// Requires Sector to be set; a null sector throws here.
		/// </summary>
		public long Seed => Sector.GameSeed;
		public AutosaveMode AutosaveMode { get; set; }
		public int SaveVersion { get; set; }

		public string ScenarioDescription { get; set; }
		public RankedInfo RankedInfo { get; set; }

		public string FinalSaveName { get; set; }

		public List<string> ActiveModsInOrder { get; set; } = new List<string>();

		public List<string> NecessaryPackages { get; } = new List<string>();
		public List<string> EnabledVariants { get;  } = new List<string>();
		public List<MutatorSpec> StandaloneMutators { get; set; } = new List<MutatorSpec>();
		
		public List<string> Breadcrumbs { get; set; } = new List<string>();
		public List<string> WinOnlyBreadcrumbs { get; set; } = new List<string>();

		public string ScriptsVersion { get; set; } = "v11";
		public string GameMode { get; set; } = "standard";
		/// <summary>
		/// When custom scenarios are used, this is what custom data entries will actually be written
		/// to.
		/// </summary>
		public string CustomGameMode { get; set; }
		/// <summary>
		/// Custom scenarios save under their own folder, other games under the game mode.
		/// </summary>
		public string SaveFolder => CustomGameMode ?? GameMode;
		public string SaveName { get; set; } = "save";

		public string PreparationData { get; set; }
		
		public CustomDataStore CustomData { get; } = new CustomDataStore();

		/// <summary>
		/// This is a security measure: if someone were to go playing a known seed, we don't want the hacks, so we don't serialize this as part of the save.
		/// </summary>
		[JsonIgnore]
		public bool PreviewMode { get; set; }

		/// <summary>
		/// Necessary packages come first, then those of every configured mutator; duplicates are
		/// not removed.
		/// </summary>
		public IEnumerable<string> AllPackages()
		{
			foreach (var p in NecessaryPackages)
			{
				yield return p;
			}
			
			foreach (var p in AllConfiguredMutators().SelectMany(m => m.Packages))
			{
				yield return p;
			}
		}

		/// <summary>
		/// Standalone mutators are yielded before the sector's, and Sector must not be null.
		/// </summary>
		public IEnumerable<MutatorSpec> AllConfiguredMutators()
		{
			foreach (var m in StandaloneMutators)
			{
				yield return m;
			}
			
			foreach (var m in Sector.Mutators)
			{
				yield return m;
			}
		}
		
	}

	[System.Serializable]
	public class RankedInfo
	{
		public int Week { get; set; }
		public string PerkSpec { get; set; }
		public Dictionary<string, string> SpecialInstructions { get; set; }
	}
}
