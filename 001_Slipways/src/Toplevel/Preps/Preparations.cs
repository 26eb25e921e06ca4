/*
 * Holds the state of the game-setup screens and acts as the game governor before any game runs. On
 * initialization it adds its own elements and puts a tech system, council and paged UI into the
 * world. It also registers itself as the scripting globals "game" and "prep", through which
 * scripted page flows read and change the configuration. Most properties are looked up in the
 * world, its elements or the service registry on each access. The reconfigure methods rebuild the
 * game for a script version, and the load methods hand a savefile to the saving and loading
 * system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Modding.Mods;
using Slipways.General.Persistence;
using Slipways.General.Platforms;
using Slipways.General.Timing;
using Slipways.General.UI.Paged;
using Slipways.Main.Achievements;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Scripts;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Unlocks;
using Slipways.Menus.TechnicalPages;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Logos;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;
using Meve.Worlds.Views;
using Slipways.Toplevel.Preps.Views;
using Meve.Worlds.Scenes;
using Slipways.General.UserConfiguration;

namespace Slipways.Toplevel.Preps
{
	[Transient]
	public class Preparations : Model, IGameGovernor
	{
		public bool GameStarted { get; private set; } = false;
		public long GameSeed { get { return this.Configuration.Seed; } }
		public GameConfig GameConfig { get { return this.Configuration.GameConfig; } }
		public TechSystem Technology { get { return this.World.Only<TechSystem>(); } }
		public Council Council { get { return this.World.Only<Council>(); } }
		public GlobalConditions Conditions { get { return this.World.Only<GlobalConditions>(); } }
		public QualityRegistry Qualities { get { return this.World.Only<QualityRegistry>(); } }
		public UnlockRegistry Unlocks { get { return this.World.Only<UnlockRegistry>(); } }
		public Triggering Triggering { get { return this.World.Only<Triggering>(); } }
		public NodeIndexer Nodes { get { return this.Element<NodeIndexer>(); } }
		public ModList Mods { get { return this.World.Only<ModList>(); } }
		public PrepConfig Configuration { get { return this.Element<PrepConfig>(); } }
		public SavedBag Selections { get { return SavedBag.GetBag(this.World, "selections"); } }
		public GameSetupService Setup { get { return this.Services.Get<GameSetupService>(); } }
		public APIService SlipwaysAPI { get { return this.Services.Get<APIService>(); } }
		public Odometer Odo { get { return this.World.Only<Odometer>(); } }
		public AchievementList Achievements { get { return this.World.Only<AchievementList>(); } }
		public EofService MainThreadScheduler { get { return this.Services.Get<EofService>(); } }
		public PrepViews Views { get { return this.Element<PrepViews>(); } }

		public PagedUI UI { get; set; }
		public IReadOnlyList<string> Breadcrumbs { get; }

		public Preparations(IEnumerable<string> breadcrumbs = null)
		{
			// Copies the crumbs into a new list so later changes to the caller's sequence don't
			// reach this model; null gives an empty list.
			this.Breadcrumbs = breadcrumbs?.ToList() ?? new List<string> { };
		}

		protected override void OnInitialize()
		{
			// Elements are added before SetupPagedUI, which reads the PrepDecorations element to
			// wire up the decoration factory.
			this.AddElement<PrepConfig>(new PrepConfig());
			this.AddElement<PrepViews>(new PrepViews());
			this.AddElement<PrepDecorations>(new PrepDecorations());
			this.AddElement<NodeIndexer>(new NodeIndexer());

			this.World.Add(new TechSystem());
			this.World.Add(new Council());

			this.SetupPagedUI();

			// The same model answers to both script names.
			G.Scripting.RegisterPersistentGlobal("game", this, this);
			G.Scripting.RegisterPersistentGlobal("prep", this, this);

			// The bottom bar view is spawned only when the current scene root is the preparation
			// scene.
			if (G.SceneRoot is PreparationScene)
			{
				this.Services.Get<ViewSystem>().SpawnView<VPrepBottomBar>(this, false, true);
			}
		}

		private void SetupPagedUI()
		{
			this.UI = this.World.Add<PagedUI>(new PagedUI(this.Breadcrumbs));

			// The UI calls Create with a decoration id, and ids it doesn't know come back as null.
			this.UI.SetupDecorations(this.Element<PrepDecorations>().Create);
			this.UI.SetProp("menu_position", new Vector2(0.5f, 0.375f));
		}

		protected override void OnDiscard()
		{
			// The paged UI was added to the world separately, so it is discarded here together
			// with this model.
			this.UI.Discard();
		}

		public GameContext GameContext => GameContext.InPreparationScreens;

		public IRNG RNG(params object[] tags)
		{
			// The game seed is appended after the caller's tags. For example, RNG("map") passes
			// ["map", seed] to the seeded generator, so a different seed changes the input even
			// when the tags are equal.
			return Randomness.SeededRNG(tags.Append(this.GameSeed).ToArray());
		}

		public void ConfigureMainSceneWithDefaults()
		{
			// Runs the standard mode's default script flow through to its last page, then discards
			// this model, so the model must not be used after this call.
			this.UI.StartWith(new PageScriptedFlow("modes/standard", "MainSceneDefaults()"));
			this.UI.ProceedToEnd();

			this.Discard();
		}

		public void Configure(Action<GameConfig> configurator)
		{
			// The configurator changes the shared config object in place, and TriggerChange then
			// signals the change.
			configurator(this.GameConfig);
			this.TriggerChange();
		}

		public void StartScenario()
		{
			this.GameStarted = true;
		}

		public void LoadGame(string filePath)
		{
			var finalPath = PlatformDependent.DataFilePath(filePath);
			this.World.Only<SavingLoading>().LoadFrom(finalPath);
		}

		/// <summary>
		/// Being async void, this gives the caller no task to await; a failed download or load is
		/// logged and then rethrown rather than swallowed.
		/// </summary>
		public async void DownloadAndPreviewSavefile(string savefileId)
		{
			try
			{
				var api = this.Services.Get<APIService>();
				Debug.Log($"Downloading savefile...");
				var filePath = await api.DownloadSavefileToTempDirectory(savefileId, "prep");
				Debug.Log($"Loading from '{filePath}'...");
				this.World.Only<SavingLoading>().LoadFrom(filePath, new Dictionary<string, object>
				{
					["previewMode"] = true,
				});
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
				throw;
			}
		}

		public void ReconfigureGameToDefaultVersion()
		{
			this.ReconfigureGameBasedOnScriptVersion("v13");
		}

		public void ReconfigureGameBasedOnSeedVersion(int seedVersion)
		{
			// A seed version is first mapped to its script version and then handled like an
			// explicit script version.
			var version = ScriptVersions.ProperForSeedVersion(seedVersion);
			this.ReconfigureGameBasedOnScriptVersion(version);
		}

		public void ReconfigureGameBasedOnScriptVersion(string scriptVersion)
		{
			// Leave localization packages out of the reconfigured package list
			var packagesPatchesAndMods = this.Services.Get<GameSetupService>().RuntimeLoadedPackages.Where(
				pkg => !pkg.StartsWith("localization/")
			).ToArray();
			// The preparation scene rebuilds the game with the chosen script version and the
			// filtered package list.
			SceneRoot.GetCurrentRoot<PreparationScene>().PrepareGame(scriptVersion, packagesPatchesAndMods);

			// Reapply current language settings to flip localization packs if it changed
			var lang = this.World.Only<UserSettings>().Get<string>(SettingKinds.Language);
			SettingKinds.Language.Applier(this.World, lang);
		}
	}
}
