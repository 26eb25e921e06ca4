/*
 * Builds the UI blocks for named segments of a race-detail view. Each generator reads per-race
 * lists from the game governor's CustomData and yields labels, horizontal groups, buttons and tech
 * badges, and Block.End closes each group it opens. When config holds "adjust_with", a secondary
 * action on a perk or tech opens a combobox whose options and selection handling come from a
 * scripted object through AdjusterCombo. Adjusters and reroll buttons then trigger
 * "refresh:<segment>" actions on the list so the affected segment is rebuilt. PostFixes holds
 * layout corrections keyed by the same segment names.
 */
using Meve.Extensions;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Cursors;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Endgame;
using Slipways.Main.Technologies;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views.Segments;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Races
{
	public class RaceDetailSegments
	{
		/// <summary>
		/// Segment name to generator; each generator receives the view and its config dictionary
		/// and lazily yields the blocks for that segment.
		/// </summary>
		public static readonly Dictionary<string,ViewSegments<HVRaceDetail>.Generator> All = new Dictionary<string, ViewSegments<HVRaceDetail>.Generator>
		{
			["tech_badges"] = new ViewSegments<HVRaceDetail>.Generator(TechBadges),
			["selectable_techs"] = new ViewSegments<HVRaceDetail>.Generator(SelectableTechs),
			["perk_buttons"] = new ViewSegments<HVRaceDetail>.Generator(PerkButtons),
			["reroll_button"] = new ViewSegments<HVRaceDetail>.Generator(RerollButton),
		};

		/// <summary>
		/// Keyed by the same segment names as All; only perk_buttons has a correction, which
		/// receives that segment's block list.
		/// </summary>
		public static readonly Dictionary<string,Action<HVBlockList>> PostFixes = new Dictionary<string, Action<HVBlockList>>
		{
			["perk_buttons"] = FixPerkSpacing,
		};

		/// <summary>
		/// Horizontal spacing by badge count: more badges give more negative spacing, so they
		/// overlap more and stay in the row. Callers fall back to -55 for counts not listed, for
		/// example 7 techs give -40 and 10 give -55.
		/// </summary>
		private static readonly Dictionary<int, float> BadgeSpacings = new Dictionary<int, float>
		{
			[0] = -24f,
			[1] = -24f,
			[2] = -24f,
			[3] = -24f,
			[4] = -24f,
			[5] = -31f,
			[6] = -31f,
			[7] = -40f,
			[8] = -47f,
		};

		public static IEnumerable<IUIBlock> PerkButtons(HVRaceDetail hv, IDictionary<object,object> config)
		{
			// A null config becomes an empty dictionary so the ContainsKey checks below can run.
			config = config ?? new Dictionary<object,object>();
			var world = hv.World;
			var member = world.Only<Council>().Member(hv.Race);
			yield return new BSplitLabel(Localization.L("race_detail.perks", "Perks"));
			yield return new BHorizontal("spacing", -8f, "reference", "perk_group");
			// Perks offered to this race are stored under "potential_perks_<race ID>"; OfType
			// drops any entry that is not a PerkKind.
			var potentialPerks = ((IModel)world.Only<IGameGovernor>()).CustomData.GetAs<IList>($"potential_perks_{member.Race.ID}")
				.OfType<PerkKind>()
				.ToArray();
			foreach (var perk in potentialPerks)
			{
				var pressed = member.SelectedPerks.Contains(perk);
				// With "adjust_with" present, each button gets an action that opens a replacement
				// combobox and a warning line for its tooltip.
				if (config.ContainsKey("adjust_with"))
				{
					Action openAdjuster = () =>
					{
						// The list and button are looked up when the action runs, not when the
						// blocks are generated, so a rebuilt segment is found.
						var list = hv.InnerList("perk_buttons");
						var button = list.FindBlock<BlkHVBaseButton>(perk, false);
						var adjuster = new AdjusterCombo(hv.Race, perk, config["adjust_with"], () =>
						{
							// After a successful pick, the replaced perk is deselected from the
							// race selection model when one exists, then the perk segment is
							// rebuilt.
							world.Any<UIMRaceSelection>()?.DeselectPerk(perk);

							list.TriggerAction("refresh:perk_buttons");
						});
						HVComboOptions.Spawn(list.ViewSystem, adjuster, new HVComboOptions.Settings
						{
							ParentTransform = button.GetComponent<RectTransform>(),
							ExtendBy = 120f,
							MaxItems = 10,
							Offset = Vector2.down * 5f,
							OptionPrefab = "BlkHVSectorTypeComboOption",
							PopDirection = Tooltip.Direction.Up,
							ScrollerHeight = 300f,
						});
					};
					var callout = TextStyle.TooltipWarning.Apply(Localization.L("menus.replace_perk.tooltip", null));
					yield return new HVRaceDetail.BPerkButton(perk, pressed, openAdjuster, new List<string>{callout});
				}
				else
				{
					yield return new HVRaceDetail.BPerkButton(perk, pressed, null, null);
				}
			}

			// Closes the "perk_group" row; the negative space pulls following content up under it.
			yield return Block.End();
			yield return Block.Space(-60f);
		}
		/// <summary>
		/// Skips lists that were discarded or destroyed. If the perk row's container is narrower
		/// than its preferred width, spacing tightens from -8 to -36 so the buttons overlap and
		/// fit.
		/// </summary>
		private static void FixPerkSpacing(HVBlockList perkList)
		{
			if (perkList == null || perkList.WasDiscarded || perkList.WasDestroyed)
			{
				return;
			}
			var perkGroup = perkList.FindBlock<BlkHorizontal>("perk_group", true);
			if (perkGroup == null)
			{
				return;
			}
			var required = LayoutUtility.GetPreferredWidth(perkGroup.container);
			if (perkGroup.container.rect.width < required)
			{
				perkGroup.hGroup.spacing = -36f;
			}
		}

		public static IEnumerable<IUIBlock> RerollButton(HVRaceDetail hv, IDictionary<object,object> config)
		{
			var world = hv.World;
			var member = world.Only<Council>().Member(hv.Race);
			// config must hold "reroll_callback"; unlike the other generators, config is not
			// replaced when null here.
			var callback = G.Scripting.ResolveToDelegate<Action<Race>>(config["reroll_callback"]);
			config.TryGetValue("tooltip", out var maybeTooltip);
			// The tooltip is optional; a non-null value is shown as its string form.
			var tooltip = maybeTooltip == null ? null : maybeTooltip.ToString();

			yield return Block.Space(-24f);
			yield return new BGenericButton
			{
				Prefab = "BlkHVRoundSmallButton",
				Icon = "icon_reroll",
				Tooltip = () => Tooltip.With(tooltip, -1f, Tooltip.Direction.Up, null, TextStyle.TooltipLight, 0.3f),
				Size = new Vector2(40, 42),
				MaxIconSize = new Vector2(24, 26),
				Callback = list =>
				{
					// The scripted reroll runs through RunGuarded, then both the tech and perk
					// segments are rebuilt and the council member raises a change.
					G.Scripting.RunGuarded(() => callback(member.Race), null);
					list.TriggerAction("refresh:tech_badges");
					list.TriggerAction("refresh:perk_buttons");
					member.TriggerChange();
				},
			};
		}

		public static IEnumerable<IUIBlock> TechBadges(HVRaceDetail hv, IDictionary<object,object> config)
		{
			config = config ?? new Dictionary<object,object>();
			var race = hv.Race;
			var techs = PotentialTechs(hv.World, race);

			yield return new BGenericContainer("spacing", 5, "padding", Vector4.zero);
			yield return new BSplitLabel(Localization.L("race_detail.technologies", "Technology"));
			// The reroll button appears only when a callback is configured, and this one rebuilds
			// only tech_badges.
			if (config?.ContainsKey("reroll_callback") ?? false)
			{
				var callback = G.Scripting.ResolveToDelegate<Action<Race>>(config["reroll_callback"]);
				yield return new BGenericButton
				{
					Prefab = "BlkHVRoundSmallButton",
					Icon = "icon_reroll",
					Tooltip = () => Tooltip.With((string)Localization.LS("button.reroll_tech", "Change this race's technologies"), -1f, Tooltip.Direction.Up, null, TextStyle.TooltipLight, 0.3f),
					Size = new Vector2(40, 42),
					MaxIconSize = new Vector2(24, 26),
					Callback = list => {
						G.Scripting.RunGuarded(() => callback(race), null);
						list.TriggerAction("refresh:tech_badges");
					 },
				};
				// The negative space tucks the badge row up against the button.
				yield return Block.Space(-21f);
			}

			var spacing = BadgeSpacings.GetOr(techs.Length, -55f);
			yield return new BHorizontal("spacing", spacing, "padding", Vector4.zero);
			foreach (var tech in techs)
			{
				if (config.ContainsKey("adjust_with"))
				{
					Action openAdjuster = () =>
					{
						var list = hv.InnerList("tech_badges");
						var badge = list.FindBlock<BlkHVBaseButton>(tech, false);
						var adjuster = new AdjusterCombo(hv.Race, tech, config["adjust_with"], () =>
						{
							list.TriggerAction("refresh:tech_badges");
							// Besides this race's badges, the tech_badges segment is rebuilt for
							// every race in the race selection model, if one exists.
							G.World.Any<UIMRaceSelection>()?.RefreshSegmentForAllRaces("tech_badges");
						});
						HVComboOptions.Spawn(list.ViewSystem, adjuster, new HVComboOptions.Settings
						{
							ParentTransform = badge.GetComponent<RectTransform>(),
							ExtendBy = 120f,
							MaxItems = 10,
							Offset = Vector2.down * 5f,
							OptionPrefab = "BlkHVSectorTypeComboOption",
							PopDirection = Tooltip.Direction.Up,
							ScrollerHeight = 300f,
						});
					};
					var callout = TextStyle.TooltipWarning.Apply(Localization.L("menus.replace_tech.tooltip", null));
					yield return new BKnownTechBadge(tech, "size", 0.95f, "on_secondary_click", openAdjuster, "tooltip_additions", new List<string>{callout});
				}
				else
				{
					yield return new BKnownTechBadge(tech, "size", 0.95f);
				}
			}
			yield return Block.End();
			yield return Block.Space(0f);
			yield return Block.End();
		}

		/// <summary>
		/// Union of the potential tech kinds of every council member's race; duplicates across
		/// races collapse in the set.
		/// </summary>
		private static ICollection<TechKind> AllPotentialTechs(Meve.Worlds.World world)
		{
			var all = new HashSet<TechKind>();
			foreach (var race in world.Only<Council>().Members.Select(m => m.Race))
			{
				var potentialTechs = ((IModel)world.Only<IGameGovernor>()).CustomData.GetAs<IList>($"potential_techs_{race.ID}")
					.OfType<TechKind>();

				all.UnionWith(potentialTechs);
			}
			return all;
		}

		/// <summary>
		/// Resolves each stored TechKind to its instantiated KnownTech. If one is not spawned, it
		/// logs every playable race's list and throws; ToArray makes that happen inside this call.
		/// </summary>
		private static KnownTech[] PotentialTechs(Meve.Worlds.World world, Race race)
		{
			var techSystem = world.Only<TechSystem>();
			var potentialTechs = ((IModel)world.Only<IGameGovernor>()).CustomData.GetAs<IList>($"potential_techs_{race.ID}")
				.OfType<TechKind>()
				.Select(tk =>
				{
					var known = techSystem.Tech(tk);
					if (known == null)
					{
						var instRoot = techSystem.AllInstantiated.Count(t => t.IsRoot);
						Debug.LogWarning(PotentialTechsDebugInfo(world));
						throw new Exception($"Could not resolve potential tech for {race}: {tk} is not spawned.\n" +
							$"Root techs instantiated: {instRoot}.");
					}
					return known;
				})
				.ToArray();
			return potentialTechs;
		}

		/// <summary>
		/// One line per playable race in the form "ID: [a,b]", with null entries written as
		/// &lt;null&gt;.
		/// </summary>
		private static string PotentialTechsDebugInfo(Meve.Worlds.World world)
		{
			var report = "";
			foreach (var race in (IEnumerable<Race>)Race.AllPlayable)
			{
				var potentialTechs = ((IModel)world.Only<IGameGovernor>()).CustomData.GetAs<IList>($"potential_techs_{race.ID}");
				report += race.ID + ": ";
				report += "[" + potentialTechs.Cast<object>().Select(s => s?.ToString() ?? "<null>").JoinToString(",") + "]";
				report += "\n";
			}
			return report;
		}

		public static IEnumerable<IUIBlock> SelectableTechs(HVRaceDetail hv, IDictionary<object,object> config)
		{
			var techs = SelectableTechsFor(hv.World, hv.Race).ToArray();
			// An optional "header_text" replaces the default localized header; config is indexed
			// without a null check.
			var headerText = config.ContainsKey("header_text")
				? (string)config["header_text"]
				: Localization.L("race_detail.technologies", "Technology");

			yield return new BGenericContainer("spacing", 5, "padding", Vector4.zero);
			yield return new BSplitLabel(headerText);
			var spacing = BadgeSpacings.GetOr(techs.Length, -55f);
			yield return new BHorizontal("spacing", spacing, "padding", Vector4.zero);
			var potentials = AllPotentialTechs(hv.World);
			foreach (var tech in techs)
			{
				var permission = Permission.Yes();
				// A tech whose kind is already in any council race's potential list stays visible
				// but is disabled, with the reason shown in its tooltip.
				if (potentials.Contains(tech.Kind))
				{
					permission = permission.Disallow((Reason)Localization.LS("ui.tech.already_known", null));
				}
				yield return new BSelectableTechButton(tech, false, permission);
			}
			yield return Block.End();
			yield return Block.Space(0f);
			yield return Block.End();
		}

		/// <summary>
		/// A missing key yields an empty sequence; Cast throws on any stored entry that is not a
		/// KnownTech.
		/// </summary>
		private static IEnumerable<KnownTech> SelectableTechsFor(Meve.Worlds.World world, Race race)
		{
			return ((IModel)world.Only<IGameGovernor>()).CustomData
				.GetAsOr<IList>($"selectable_techs_{race.ID}", new List<KnownTech>())
				.Cast<KnownTech>();
		}

		/// <summary>
		/// A tech button built on the perk button prefab; its action carries the tech, and it is
		/// enabled only when its permission allows.
		/// </summary>
		public class BSelectableTechButton : IUIBlock
		{
			public class Toggle
			{
				public KnownTech Tech { get; set; }
			}

			private readonly KnownTech _tech;
			private bool _pressed;
			private Permission _permission;
			public BSelectableTechButton(KnownTech tech, bool pressed, Permission permission)
			{
				_tech = tech;
				_pressed = pressed;
				_permission = permission;
			}

			public void AddTo(HVBlockList list)
			{
				var badge = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, "BlkHVPerkButton");
				// With an icon found for "tech_<kind ID>", the text is cleared so only the image
				// shows; otherwise the prefab's text is left as is.
				var image = G.IconResolver.Resolve($"tech_{_tech.Kind.ID}");
				if (image != null)
				{
					badge.SetImage("MainImage", image);
					badge.SetText("MainText", null);
				}
				badge.SetAction(list, _tech);
				// Tooltip contents are resolved on demand, and disallow reasons are appended as
				// warning lines.
				badge.SetTooltip(() => { 
	                var contents = TooltipResolving.ResolveContents(_tech).ToList();
		            if (!_permission.Allowed)
		            {
			            contents.AddRange(((IEnumerable<string>)_permission.Reasons).Select(TextStyle.TooltipWarning.Apply));
		            }
					return Tooltip.With(contents, 360f, Tooltip.Direction.Up, Vector2.down * 5f, null, 0f);
				});
				badge.SetEnabled(_permission.Allowed);
				badge.SetCursor(MouseCursor.PointyHand);
				badge.SetDepressed(_pressed);
				// The depressed image always has alpha 0; only its RGB changes, taking the race's
				// glow color for race-sourced techs.
				var depressedColor = Color.white.WithAlpha(0);
				if (_tech.Source.IsFromRace)
				{
					depressedColor = _tech.Source.Race.Assets.glowColor.WithAlpha(0);
				}
				badge.imgDepressed.color = depressedColor;
				list.Add(this, badge);
			}
		}

		/// <summary>
		/// Combobox data driven by scripted rules: options are fetched once in the constructor, and
		/// a pick is applied by the script.
		/// </summary>
		public class AdjusterCombo : IComboboxData
		{
			private Rules _rules;
			private Race _race;
			private object _context;
			private Action _afterSelected;
			private IList<object> _options;

			public AdjusterCombo(Race race, object context, object pyObject, Action afterSelected = null)
			{
				_race = race;
				_context = context;
				_afterSelected = afterSelected;
				// SetupMethodAccess binds the Rules delegates to the script object's methods.
				_rules = G.Scripting.SetupMethodAccess(new Rules(), pyObject);
                _options = _rules.options(race, context).Cast<object>().ToList();
			}

			public IList<object> Options => _options;

			/// <summary>
			/// No option is ever shown as the current selection.
			/// </summary>
			public object SelectedOption => null;

			public void Select(object option)
			{
				// The follow-up refresh runs only when the script reports the selection was
				// applied.
				if (_rules.whenSelected(_race, _context, option))
				{
					_afterSelected?.Invoke();
				}
			}

			/// <summary>
			/// Options are not re-read while the combobox is open.
			/// </summary>
			public void ListenToChanges(Action callback)
			{
			}

			public string OptionToString(object option)
			{
				return _rules.optionToString(option);
			}

			public Tooltip OptionToTooltip(object option)
			{
				return Tooltip.Empty;
			}

			public bool IsOptionEnabled(object option)
			{
				return true;
			}

			public bool IsOptionVisible(object option)
			{
				return true;
			}

			private class Rules
			{
				public Func<Race, object, IList> options;
				// triple: race, context, option
				public Func<Race, object, object, bool> whenSelected;
				// single: option
				public Func<object, string> optionToString;
			}
		}
	}
}
