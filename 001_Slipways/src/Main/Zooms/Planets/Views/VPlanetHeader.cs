/*
 * Shows the zoomed planet's editable name and a status line in the closeup. Every edit writes the
 * text straight into Planet.Name, resizes the input box to the rendered text width and plays a
 * typing sound. Losing focus also runs the easter-egg name check. As a global key handler on the
 * closeup layer, it swallows key events while the name is being typed and every mouse-down event.
 */
using System;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Localizations;
using Slipways.General.Timing;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Easter;
using Slipways.Main.States.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.Main.Zooms.Planets.Views
{
	[UsesPrefab("Zoomed/VPlanetHeader")]
	public class VPlanetHeader : View<PlanetZoom>, IGlobalKeyHandler, IInteractionLayerMember
	{
		public TMP_InputField nameInput;
		public TMP_Text nameText;
		public TMP_Text statusText;
		public DVFocusEvents nameFocus;
		public Color[] colorsByLevel;

		private RectTransform _nameTextRt;

		protected override void OnInitialize()
		{
			nameInput.text = Target.Planet.Name;
			statusText.text = DetermineStatus(Target.Planet);

			// The value passed by the event is ignored and the field is reread; with no focus
			// argument, UpdateName falls back to isFocused.
			nameInput.onValueChanged.AddListener(_ => UpdateName(nameInput.text));
			nameInput.onEndEdit.AddListener((_) =>
			{
				UpdateName(nameInput.text);
				// Clearing the selected object after a zero delay drops the field's selection once
				// the end-edit handling has run.
				Delayed.After(0f, () => EventSystem.current.SetSelectedGameObject(null));
			});
			nameFocus.onFocus.AddListener(() => FocusChanged(true));
			nameFocus.onUnfocus.AddListener(() => FocusChanged(false));

			_nameTextRt = nameText.GetComponent<RectTransform>();
			// The initial fill is silent, so opening the zoom plays no typing sound.
			UpdateName(nameInput.text, silent: true);
		}

		private void FocusChanged(bool focusState)
		{
			UpdateName(nameInput.text, focusState);
		}

		private void UpdateName(string text, bool? focus = null, bool silent = false)
		{
			// An explicit value from the focus events takes precedence over the field's isFocused.
			bool focused = focus ?? nameInput.isFocused;
			
			Target.Planet.Name = text;
			nameText.text = text;
			var prefWidth = LayoutUtility.GetPreferredWidth(_nameTextRt);
			// Width is the text's preferred width plus 40 while editing or 10 otherwise, plus 18
			// for a trailing space; a 100-wide name with a trailing space being edited gets 158.
			float paddingWidth = focused ? 40 : 10;
			if (text.EndsWith(" "))
				paddingWidth += 18; // for some reason this is not covered.
			nameInput.GetComponent<LayoutElement>().preferredWidth = prefWidth + paddingWidth;

			if (!silent)
				SoundCue.TextEdit.Trigger().Exclude(AudioChannel.Interface).Play();

			// Only an explicit unfocus runs the name check, not each keystroke; it is skipped when
			// the world has no EasterEggs.
			if (focus == false)
				World.Any<EasterEggs>()?.CheckPlanetName(Target.Planet);
		}

		private string DetermineStatus(Things.Planets.Planet p)
		{
			// A planet without industry shows its kind and Uncolonized, tinted with the first
			// colour of colorsByLevel, so that array needs at least one entry.
			if (!p.HasIndustry)
			{
				return Localization
					.L("planet.uncolonized", "{1} :separator: Uncolonized", new object[] { p.Kind.LName })
					.WithColor(colorsByLevel[0]);
			}

			// The level reference is resolved by the templating pass below, together with the
			// separators.
			var levelQuotedName = $"[[ref:level.{p.Level}]]";
			var industryName = p.Industry.Kind.LName;
			var planetKindName = p.Kind.LName;

			string found = new[] { planetKindName, industryName, levelQuotedName }.JoinToString(" :separator: ");
			return G.Templating.ProcessString(found);
		}

		public InteractionLayer InteractionLayer => InteractionLayer.CloseUp;

		public UIResult Handle(UIEvent evt)
		{
			// Keys are consumed while typing, so they don't reach other global key handlers.
			if (evt is UIKeyEvent && nameInput.isFocused)
				return UIResult.Handled;
			if (evt is UIEMouseDown)
				// For the sake of deselecting text in the text field if the player
				// clicks outside of it.
				return UIResult.Handled;

			return UIResult.Ignored;
		}
	}
}
