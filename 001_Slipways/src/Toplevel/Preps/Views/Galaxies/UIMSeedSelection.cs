/*
 * Drives a galaxy sector picker during game preparation. The chosen sector lives in the
 * Preparations configuration, and new sectors are generated from normalized galaxy positions
 * through Seeding. Every Move* method ends in MoveTo, which: re-imposes locked quirks, resizes the
 * per-quirk comboboxes to the new sector, stores the sector and fires a change. That change
 * refreshes the PagedUI, the optional settings callback and the sector-type combobox listeners.
 * Positions travel as normalized vectors, are converted to angle and distance, and then to a seed.
 * The view is spawned only after the data refresh, the saved selections and the comboboxes are in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.GameData.Seeds;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Scripts;
using Slipways.Main.Scripts.Compat;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{
	[Meve.Worlds.Persistence.Attributes.TransientAttribute]
	public class UIMSeedSelection : Model
	{
		/// <summary>
		/// Construction options read from a Python-style dictionary; MaxQuirks defaults to 2 and
		/// bounds CanAddMoreQuirks.
		/// </summary>
		public class Settings
		{
			public Permission QuirksUnlocked { get; set; }
			public List<string> LockedToSeeds { get; set; }
			public List<int> SectorTypes { get; set; }
			public bool ReadOnly { get; set; }
			public Action<SectorSpec> SectorChangedCallback { get; set; }
			public UIPositioning ViewPositioning { get; set; }
			public int MaxQuirks { get; set; } = 2;

			public static Settings From(IDictionary<object, object> dict)
			{
				// Only the view_positioning key needs a custom conversion, from a nested
				// dictionary into UIPositioning; the helper fills the other keys.
				return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict, true, null, conversions: new()
				{
					["view_positioning"] = (o) => UIPositioning.From((IDictionary<object, object>)o)
				});
			}
		}

		/// <summary>
		/// When quirks are allowed, GenerateSector picks one entry at random and copies its keys
		/// into the generation options, so main ends up as 1 or 2.
		/// </summary>
		public static readonly List<IDictionary<object, object>> QuirkVariants = new()
		{
			new ShDict()
			{
				["main"] = 1
			},
			new ShDict()
			{
				["main"] = 2
			}
		};

		/// <summary>
		/// Saved selections handed in at construction; they are applied once in OnFullyInitialized.
		/// </summary>
		private Dictionary<string, object> _options;
		/// <summary>
		/// Order matters: the quirk at position i is forced into slot i of the sector's quirk list
		/// by GuaranteeLockedQuirks.
		/// </summary>
		private List<MutatorSpec> _lockedQuirks = new();

		public UIMSeedSelection.Settings CurrentSettings { get; private set; }

		/// <summary>
		/// Null after ResetSector or after an incompatible sector is cleared during initialization.
		/// </summary>
		public SectorSpec CurrentSector => World.Only<Preparations>().Configuration.GameConfig.Sector;

		public bool AllowQuirks { get; private set; } = false;

		/// <summary>
		/// With MaxQuirks 2, a sector holding one quirk gives true and one holding two gives false.
		/// </summary>
		public bool CanAddMoreQuirks => CurrentSector.Quirks.Count() < CurrentSettings.MaxQuirks;

		public IReadOnlyList<MutatorSpec> LockedQuirks => _lockedQuirks;

		public SectorTypeCombo SectorTypeModel => Element<SectorTypeCombo>();

		public IEnumerable<MutatorCombo> MutatorComboModels => Elements<MutatorCombo>();

		public AddMutatorCombo AddMutatorComboModel => Element<AddMutatorCombo>();

		/// <summary>
		/// With no sector the index -1 is passed, the same value GenerateNearbySectorWith uses for
		/// "no type".
		/// </summary>
		public SectorType SelectedSectorType => World.Only<Seeding>().GetSectorType(CurrentSector?.SectorTypeIndex ?? -1);

		public UIMSeedSelection(UIMSeedSelection.Settings settings, Dictionary<string, object> options)
		{
			CurrentSettings = settings;
			this._options = options;
		}

		protected override void OnInitialize()
		{
			// Any change on this model re-renders the paged UI.
			ListenTo<Model>(Model.Events.AfterChanged, () =>
			{
				World.Only<PagedUI>().TriggerChange();
			}, this);
			// The callback listener is registered only when a callback was supplied; the sector is
			// read when the event fires, so the callback sees the post-change value.
			if (CurrentSettings.SectorChangedCallback != null)
				ListenTo<Model>(Model.Events.AfterChanged, () =>
				{
					var sector = CurrentSector;
					G.Scripting.RunGuarded(() => CurrentSettings.SectorChangedCallback.Invoke(sector));
				}, this);
		}

		protected override void OnFullyInitialized()
		{
			var seeding = World.Only<Seeding>();
			// Seeding data is refreshed before the quirk and sector-type lookups below use it.
			seeding.RefreshData();
			if (_options != null)
				ApplySelections(_options);
			// Options follow the order of SectorTypes; the current type is later looked up among
			// them by its seed index.
			var options = CurrentSettings.SectorTypes.Select(index => seeding.GetSectorType(index)).ToArray();
			AddElement(new SectorTypeCombo(options, CurrentSettings.ReadOnly));
			// Without a sector, neither a MutatorCombo nor the AddMutatorCombo exists until the
			// first MoveTo.
			if (CurrentSector != null)
				RefreshMutatorCombos(CurrentSector);
			if (CurrentSector != null)
			{
				var gameMode = World.Only<Preparations>().GameConfig.GameMode;
				SectorType currentSectorType = options.FirstOrDefault(o => o != null && o.SeedIndex == CurrentSector.SectorTypeIndex);
				// Outside ranked and campaign modes, a current sector whose type lacks permission
				// is cleared. A type that is not among the offered options yields null here and is
				// kept.
				if (currentSectorType != null && gameMode != "ranked" && gameMode != "campaign" && !currentSectorType.Permission)
				{
					Debug.Log("Incompatible sector type detected. ");
					World.Only<Preparations>().Configuration.SetSector(null);
				}
			}
			// Spawned last, so the view starts with the comboboxes and the final sector already
			// set.
			Services.Get<ViewSystem>().SpawnView<VSeedSelection>(this);
		}

		/// <summary>
		/// Keeps exactly one MutatorCombo per sector quirk, indexed from 0. For example, three
		/// combos and one quirk discard the last two; no combos and two quirks add slots 0 and 1.
		/// The AddMutatorCombo is created once and reused.
		/// </summary>
		private void RefreshMutatorCombos(SectorSpec sector)
		{
			IReadOnlyList<MutatorSpec> allMutatorsAvailable = World.Only<Seeding>().AllAvailableQuirks();
			if (TryGetElement<AddMutatorCombo>() == null)
				AddElement(new AddMutatorCombo(allMutatorsAvailable));
			int index = sector.Quirks.Count();
			int jndex = MutatorComboModels.Count();
			while (jndex > index)
			{
				MutatorComboModels.Last().Discard();
				jndex--;
			}
			while (jndex < index)
			{
				AddElement(new MutatorCombo(jndex, allMutatorsAvailable));
				jndex++;
			}
		}

		/// <summary>
		/// Only a bool under quirks and a List&lt;string&gt; under lockedQuirks are honoured, and
		/// values of other types are ignored. Ids that QuirkById cannot resolve are dropped by
		/// NotNull.
		/// </summary>
		private void ApplySelections(Dictionary<string, object> options)
		{
			options.TryGetValue("quirks", out var quirksObj);
			options.TryGetValue("lockedQuirks", out var lockedQuirksObj);
			if (quirksObj is bool)
				AllowQuirks = (bool)quirksObj;
			if (lockedQuirksObj is List<string> lockedQuirkIds)
			{
				var seeding = World.Only<Seeding>();
				_lockedQuirks = lockedQuirkIds.Select(id => seeding.QuirkById(id)).NotNull().ToList();
			}
		}

		/// <summary>
		/// Produces the same two keys ApplySelections reads, so the result can be passed back into
		/// the constructor.
		/// </summary>
		public Dictionary<string, object> ExtractSelections()
		{
			return new()
			{
				["quirks"] = AllowQuirks,
				["lockedQuirks"] = _lockedQuirks.Select(q => q.Id).ToList()
			};
		}

		/// <summary>
		/// Clears every lock and regenerates at the current galaxy position with the selected type.
		/// MoveTo then reassigns AllowQuirks from the new sector's mutators. A current sector is
		/// required.
		/// </summary>
		public void ToggleQuirks()
		{
			AllowQuirks = !AllowQuirks;
			UnlockAllQuirks();
			MoveToRandomSectorInPlace(SectorTypeModel.Selected);
		}

		/// <summary>
		/// Walks the point in 0.005 steps until the mask pixel's alpha exceeds 0.3. Points farther
		/// than 0.25 from the centre move toward the origin; nearer points move outward along their
		/// own direction. For example, a rejected (0.4, 0) becomes (0.395, 0) and a rejected (0.1,
		/// 0) becomes (0.105, 0). MainView must be the VSeedSelection spawned at initialization.
		/// </summary>
		public Vector2 ConstrainToArea(Vector2 normalizedPos)
		{
			while (true)
			{
				// Maps the normalized position to mask texture coordinates with x mirrored. For
				// example, (0.2, -0.1) samples (0.3, 0.4), and the origin samples the texture
				// centre.
				Vector2 pos = new(-normalizedPos.x + 0.5f, normalizedPos.y + 0.5f);
				var px = ((VSeedSelection)MainView).areaMask.GetPixelBilinear(pos.x, pos.y);
				if (px.a > 0.3f)
					return normalizedPos;
				Vector2 centerDir = normalizedPos.magnitude > 0.25f ? Vector2.zero : normalizedPos.normalized;
				normalizedPos = Vector3.MoveTowards(normalizedPos, centerDir, 0.005f);
			}
		}

		public void ResetSector()
		{
			World.Only<Preparations>().Configuration.SetSector(null);
			TriggerChange();
		}

		/// <summary>
		/// Locked quirks are forced first and the combos are sized to the final sector before it is
		/// stored, so the change event never shows combos that mismatch the quirk count.
		/// </summary>
		public SectorSpec MoveTo(SectorSpec sector)
		{
			sector = GuaranteeLockedQuirks(sector);
			RefreshMutatorCombos(sector);

			World.Only<Preparations>().Configuration.SetSector(sector);
			AllowQuirks = sector.Mutators.Any(m => m.Kind != "sector_type");
			TriggerChange();
			return sector;
		}

		public SectorSpec MoveToSeed(string seed, bool force = false)
		{
			// The same seed returns early unless force is set. An unknown seed falls back to the
			// current sector, which is still run through MoveTo again.
			if (CurrentSector != null && CurrentSector.Seed == seed && !force)
				return CurrentSector;
			var sector = World.Only<Seeding>().SectorForSeed(seed, true);
			if (sector == null)
				sector = CurrentSector;
			MoveTo(sector);
			return sector;
		}

		public SectorSpec MoveToClosestLocked(Vector2 normalizedPosition)
		{
			var seeding = World.Only<Seeding>();
			var candidates = CurrentSettings.LockedToSeeds.Select(seed => seeding.SectorForSeed(seed, true));
			// Picks the locked seed whose normalized galaxy position has the smallest squared
			// distance to the given point.
			var closestSector = candidates.MinBy(sector => (Seeding.SeedToNormalizedPosition(sector.GameSeed) - normalizedPosition).sqrMagnitude);
			return MoveToSeed(closestSector.Seed);
		}

		public SectorSpec MoveToRandomSector()
		{
			return MoveToNearbySectorWith(SelectedSectorType, null);
		}

		public SectorSpec MoveToNearbySectorWith(ICollection<string> mutatorIds)
		{
			// Requires a current sector; keeps its type but replaces its quirks with the given
			// ids.
			SectorType sectorType = World.Only<Seeding>().GetSectorType(CurrentSector.SectorTypeIndex);
			return MoveToNearbySectorWith(sectorType, mutatorIds);
		}

		public SectorSpec MoveToNearbySectorWith(SectorType sectorType, ICollection<string> mutatorIds = null)
		{
			return MoveTo(GenerateNearbySectorWith(sectorType, mutatorIds));
		}

		public SectorSpec MoveToRandomSectorInPlace(SectorType sectorType)
		{
			(float galaxyAngle, float galaxyDistance) = Seeding.SeedToAngleDistance(CurrentSector.GameSeed);
			return MoveToNewSector(galaxyAngle, galaxyDistance, sectorType);
		}

		public SectorSpec MoveToAndAdjustSectorType(float galaxyAngle, float galaxyDistance)
		{
			Vector2 normalizedPos = Seeding.AngleDistanceToNormalizedPosition(galaxyAngle, galaxyDistance);
			// The sector type comes from the region the position falls in, not from the combobox.
			SectorType sectorType = World.Only<Seeding>().GetSectorType(normalizedPos);
			return MoveToNewSector(galaxyAngle, galaxyDistance, sectorType);
		}

		public SectorSpec MoveByAndAdjustSectorType(Vector2 normalizedDelta)
		{
			// For example, a sector at (0.1, 0.2) moved by (0.05, 0) is regenerated at (0.15,
			// 0.2), with whatever type lies there.
			Vector2 normalizedPos = Seeding.SeedToNormalizedPosition(CurrentSector.GameSeed) + normalizedDelta;
			(float galaxyAngle, float galaxyDistance) = Seeding.NormalizedPositionToAngleDistance(normalizedPos);
			return MoveToAndAdjustSectorType(galaxyAngle, galaxyDistance);
		}

		public SectorSpec MoveToNewSector(float galaxyAngle, float galaxyDistance, SectorType sectorType)
		{
			return MoveTo(GenerateSector(galaxyAngle, galaxyDistance, sectorType));
		}

		public SectorSpec GenerateNearbySectorWith(SectorType sectorType, ICollection<string> forcedMutatorIds = null)
		{
			Vector2 normalizedPos = Vector2.zero;
			int targetSectorTypeIndex = sectorType?.SeedIndex ?? -1;
			bool posCorrect = false;
			// Rejection sampling: points are drawn until the region under the point has exactly
			// the requested type. With a null type, two cases apply. If the current sector is also
			// typeless (both indices -1), the point is jittered within 0.03 of it. Otherwise a
			// random point is drawn at distance 0.05 to 0.47 from the centre.
			while (!posCorrect)
			{
				if (sectorType != null)
					normalizedPos = sectorType.RandomPointInside();
				else if (CurrentSector != null && CurrentSector.SectorTypeIndex == targetSectorTypeIndex)
				{
					normalizedPos = Seeding.SeedToNormalizedPosition(CurrentSector.GameSeed);
					normalizedPos += Randomness.PointInsideUnitCircle() * 0.03f;
				}
				else
				{
					float distance = Randomness.Float(0.05f, 0.47f);
					float angle = Randomness.Float(Mathf.PI * 2);
					normalizedPos = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
				}
				posCorrect = World.Only<Seeding>().GetSectorType(normalizedPos) == sectorType;
			}

			(float galaxyAngle, float galaxyDistance) = Seeding.NormalizedPositionToAngleDistance(ConstrainToArea(normalizedPos));
			var generatedSector = GenerateSector(galaxyAngle, galaxyDistance, sectorType);
			// Forced ids are applied after generation and override whatever quirks the generated
			// sector received.
			if (forcedMutatorIds != null)
				generatedSector = World.Only<Seeding>().ForceMutators(generatedSector, forcedMutatorIds);
			return generatedSector;
		}

		public SectorSpec GenerateSector(float galaxyAngle, float galaxyDistance, SectorType sectorType)
		{
			// The seed encodes the galaxy position. The big option carries the type's seed index,
			// or null for no type.
			long seed = Seeding.AngleDistanceToSeed(galaxyAngle, galaxyDistance);
			var options = new ShDict()
			{
				["prepared_seed"] = seed,
				["big"] = sectorType?.SeedIndex
			};
			if (AllowQuirks)
			{
				var variant = Randomness.Pick(QuirkVariants);
				foreach (var item in variant)
					options[item.Key] = item.Value;
			}
			return GenerateSector(options);
		}

		public SectorSpec GenerateSector(IDictionary<object, object> pythonSectorOptions)
		{
			return World.Only<Seeding>().RandomSector(pythonSectorOptions);
		}

		/// <summary>
		/// Keeps a sector quirk if the locked quirk for that index is already there, or if its kind
		/// matches no locked kind. Each locked quirk is then written into its own index. For
		/// example, with locked [A of kind k1] and sector quirks [B of k2, C of k1]: C is dropped,
		/// B survives the filter, slot 0 is then overwritten with A, and the result is [A].
		/// </summary>
		private SectorSpec GuaranteeLockedQuirks(SectorSpec sector)
		{
			HashSet<string> disallowedKinds = new();
			disallowedKinds.UnionWith(_lockedQuirks.Select(lq => lq.Kind));
			var quirkIds = sector.Quirks.Where((sq, idx) => idx < _lockedQuirks.Count && _lockedQuirks[idx].Id == sq.Id || !disallowedKinds.Contains(sq.Kind)).Select(q => q.Id).ToList();
			bool changed = false;
			foreach ((int index, MutatorSpec lockedQuirk) in _lockedQuirks.Enumerate())
			{
				if (index >= quirkIds.Count || quirkIds[index] != lockedQuirk.Id)
				{
					changed = true;
					if (index < quirkIds.Count)
						quirkIds[index] = lockedQuirk.Id;
					else
						quirkIds.Add(lockedQuirk.Id);
				}
			}
			// ForceMutators is called only when a slot differed, so a sector already matching its
			// locks passes through unchanged.
			if (changed)
			{
				sector = World.Only<Seeding>().ForceMutators(sector, quirkIds);
			}
			return sector;
		}

		public void LockQuirk(string quirkId)
		{
			MutatorSpec quirk = World.Only<Seeding>().QuirkById(quirkId);
			// Appended at the end, so lock order decides the slot; the lock takes effect on the
			// next MoveTo rather than now.
			_lockedQuirks.Add(quirk);
			TriggerChange();
		}

		public void UnlockQuirk(string quirkId)
		{
			MutatorSpec quirk = World.Only<Seeding>().QuirkById(quirkId);
			// A quirk that is not locked leaves the list unchanged, but a change is still fired.
			_lockedQuirks.Remove(quirk);
			TriggerChange();
		}

		public void UnlockAllQuirks()
		{
			_lockedQuirks.Clear();
			TriggerChange();
		}

		/// <summary>
		/// Combobox for one existing quirk slot; picking an option regenerates a nearby sector with
		/// that slot replaced.
		/// </summary>
		public class MutatorCombo : Element<UIMSeedSelection>, IComboboxData
		{
			private int _sectorIndex;
			private IReadOnlyList<MutatorSpec> _allMutators;

			public MutatorCombo(int sectorIndex, IReadOnlyList<MutatorSpec> availableMutators)
			{
				_sectorIndex = sectorIndex;
				_allMutators = availableMutators;
			}

			public IList<object> Options
			{
				get
				{
					var result = _allMutators.ToList();
					// Kinds held by the other slots are removed, so a kind cannot appear twice;
					// this slot's own kind stays selectable.
					foreach ((int idx, MutatorSpec sectorQuirk) in ParentModel.CurrentSector.Quirks.Enumerate())
					{
						if (idx != _sectorIndex)
						{
							var kind = sectorQuirk.Kind;
							result.RemoveAll(m => m.Kind == kind);
						}
					}
					return result.Cast<object>().ToList();
				}
			}

			/// <summary>
			/// Valid as long as RefreshMutatorCombos keeps the combo count equal to the quirk
			/// count.
			/// </summary>
			public object SelectedOption => ParentModel.CurrentSector.Quirks.ElementAt(_sectorIndex);

			public void Select(object option)
			{
				if (option == SelectedOption)
					return;
				MutatorSpec mutator = (MutatorSpec)option;
				List<string> quirkIds = ParentModel.CurrentSector.Quirks.Select(m => m.Id).ToList();
				// The replaced quirk is unlocked first; otherwise GuaranteeLockedQuirks would
				// write it back into this slot.
				ParentModel.UnlockQuirk(quirkIds[_sectorIndex]);
				quirkIds[_sectorIndex] = mutator.Id;
				ParentModel.MoveToNearbySectorWith(quirkIds);
			}

			public void ListenToChanges(Action callback)
			{
			}

			public string OptionToString(object option)
			{
				return (string)((MutatorSpec)option).Label;
			}

			public Tooltip OptionToTooltip(object option)
			{
				return ((MutatorSpec)option).GenerateTooltip();
			}

			public bool IsOptionEnabled(object option) => true;
			public bool IsOptionVisible(object option) => true;
		}

		/// <summary>
		/// Combobox that appends one more quirk to the current sector.
		/// </summary>
		public class AddMutatorCombo : Element<UIMSeedSelection>, IComboboxData
		{
			private IReadOnlyList<MutatorSpec> _allMutators;

			public AddMutatorCombo(IReadOnlyList<MutatorSpec> availableMutators)
			{
				_allMutators = availableMutators;
			}

			/// <summary>
			/// A fixed placeholder: always the first available mutator, whatever is in the sector.
			/// </summary>
			public object SelectedOption => _allMutators[0];

			public IList<object> Options
			{
				get
				{
					var result = _allMutators.ToList();
					// Every kind already in the sector is removed, so only new kinds can be added.
					foreach (MutatorSpec sectorQuirk in ParentModel.CurrentSector.Quirks)
					{
						var kind = sectorQuirk.Kind;
						result.RemoveAll(m => m.Kind == kind);
					}
					return result.Cast<object>().ToList();
				}
			}

			public void Select(object option)
			{
				MutatorSpec mutator = (MutatorSpec)option;
				List<string> quirkIds = ParentModel.CurrentSector.Quirks.Select(m => m.Id).ToList();
				quirkIds.Add(mutator.Id);
				ParentModel.MoveToNearbySectorWith(quirkIds);
			}

			public void ListenToChanges(Action callback)
			{
			}

			public string OptionToString(object option)
			{
				return (string)((MutatorSpec)option).Label;
			}

			public bool IsOptionEnabled(object option) => true;
			public bool IsOptionVisible(object option) => true;
			public Tooltip OptionToTooltip(object option) => Tooltip.Empty;
		}

		/// <summary>
		/// Combobox over the configured sector types plus a trailing "none" entry.
		/// </summary>
		public class SectorTypeCombo : Element<UIMSeedSelection>, IComboboxData
		{
			List<SectorType> _sectorTypes;
			bool _readOnlyMode;
			event Action _callbacks;
			public SectorTypeCombo(IEnumerable<SectorType> sectorTypes, bool readOnly)
			{
				_sectorTypes = sectorTypes.ToList();
				_readOnlyMode = readOnly;
				// The appended null stands for "no sector type"; the text and tooltip methods
				// render it with localized none strings.
				Options = _sectorTypes.OfType<object>().Append(null).ToList();
			}
			protected override void OnInitialize()
			{
				// Relays the parent's change events to the callbacks registered through
				// ListenToChanges.
				ParentModel.ListenTo<Model>(Model.Events.AfterChanged, WhenSectorChanged, this);
			}

			public IList<object> Options { get; }

			public object SelectedOption => ParentModel.SelectedSectorType;

			public SectorType Selected => ParentModel.SelectedSectorType;

			public void Select(object option)
			{
				SectorType sectorType = (SectorType)option;
				// Choosing the null entry takes the typeless branch of GenerateNearbySectorWith.
				ParentModel.MoveToNearbySectorWith(sectorType);
			}

			public void WhenSectorChanged() => _callbacks?.Invoke();

			public void ListenToChanges(Action callback)
			{
				this._callbacks += callback;
			}

			public string OptionToString(object option)
			{
				SectorType type = (SectorType)option;
				// A type is shown as locked when it lacks permission, except in read-only mode.
				bool locked = type != null && !type.Permission && !_readOnlyMode;
				// Locked types and types with a zero score modifier show the plain label; others
				// include the modifier. A null type yields null here and falls through to the
				// localized none label.
				var text = locked || type?.MainMutator.ScoreModifier == 0 ? (string)type?.MainMutator.Label : (string)type?.MainMutator.LabelWithModifier(false);
				text ??= (string)Localization.LS("mutator.sector.none");
				text = G.Templating.ProcessString(text);
				text = text.Uppercase();
				if (type != null && locked)
				{
					text = text.WithColor(UIColors.TextSubdued);
					text += " <sprite name=\"padlock\">";
				}
				return text;
			}

			public Tooltip OptionToTooltip(object option)
			{
				SectorType type = (SectorType)option;
				string text = type?.Description ?? Localization.LS("mutator.sector.none.desc");
				// For a locked type, the description is replaced by the permission's text, styled
				// as a warning.
				if (type != null && !type.Permission && !_readOnlyMode)
				{
					text = TextStyle.TooltipWarning.Apply(type.Permission.ToString());
				}
				else
				{
					// For example, a score of +2 appends a spacer and the increase line with 2, a
					// score of -3 appends the decrease line with 3, and a score of 0 adds nothing.
					int? score = type?.MainMutator?.ScoreModifier;
					if ((score ?? 0) != 0)
						text += RichText.ParagraphSpacer(0.2f);
					if ((score ?? 0) > 0)
						text += Localization.LS("mutator.score_increase", null, score.Value);
					else if ((score ?? 0) < 0)
						text += Localization.LS("mutator.score_decrease", null, Math.Abs(score.Value));
				}
				return Tooltip.With(
					text,
					400f,
					Tooltip.Direction.Up, Vector2.up * 5f,
					TextStyle.TooltipLight, 0f
				);
			}

			public bool IsOptionEnabled(object option) => true;
			/// <summary>
			/// Types without permission are hidden unless in read-only mode; the null entry is
			/// always visible.
			/// </summary>
			public bool IsOptionVisible(object option) => (((SectorType)option)?.Permission is Permission permission ? (bool)permission : true) || _readOnlyMode;
		}
	}
}
