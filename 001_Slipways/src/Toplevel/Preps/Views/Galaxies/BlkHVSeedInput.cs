/*
 * Shows a map sector's seed as a read-only label, lets the player switch it to an editable text
 * field, and sends the edited value back as a text action. BSeedInput creates the view from its
 * prefab, gives it the owning HVBlockList, fills in the initial seed and, when editing is
 * disabled, hides the controls that open edit mode. After a submit or a loss of focus, the block
 * list receives a "set_seed:" action carrying the field's text. Whatever reacts to that action is
 * left to refresh the displayed state. While the field has focus, key events are marked handled so
 * other global key handlers ignore the typing.
 */
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies;

public class BlkHVSeedInput : HeadlessView, IFindableComponent, IGlobalKeyHandler, ICursorOnHover {
  public TMP_Text prefixText;
  public TMP_Text rawText;
  public TMP_InputField textInput;
  public DVFocusEvents textInputFocus;
  public Button editButton;
  public RectTransform spacer;

  /// <summary>
  /// BSeedInput.AddTo assigns this before the view is used, and TextSubmitted depends on it.
  /// </summary>
  public HVBlockList List { get; set; } = null!;
  public object ReferenceId => "seedInput";

  protected override void OnMount() {
    editButton.onClick.AddListener(SwitchToEditMode);
    textInput.onSubmit.AddListener(_ => TextSubmitted());
    textInputFocus.onUnfocus.AddListener(TextSubmitted);
  }

  public void UpdateSector(string seed) {
    // The prefix uses TextMeshPro rich-text tags for colour, 80% size and half alpha, followed by
    // the localized sector label in invariant-culture upper case.
    prefixText.text = "<color=#B2B2D9FF><size=80%><alpha=#7f>" + Localization.LS("map.sector").ToString().ToUpperInvariant();
    rawText.text = seed;
    // The input field gets the same seed so that edit mode starts from the value currently shown.
    textInput.text = seed;
  }

  public void SwitchToEditMode() {
    SoundCue.ButtonHover.Play();
    rawText.gameObject.SetActive(false);
    editButton.gameObject.SetActive(false);
    spacer.gameObject.SetActive(false);
    textInput.gameObject.SetActive(true);
    // Activating the field and then setting anchor 0 and focus at the text length selects the
    // whole seed, so typing replaces it; for "ABC" the selection is 0..3 with the caret at 3.
    textInput.ActivateInputField();
    textInput.selectionAnchorPosition = 0;
    textInput.selectionFocusPosition = textInput.caretPosition = textInput.text.Length;
  }

  // Soft expectations: Whatever listens to this is responsible to update the state of this view.
  private void TextSubmitted() {
    // For a field holding "ABC" the action is "set_seed:ABC"; nothing in this view changes here.
    List.TriggerAction($"set_seed:{textInput.text}");
  }

  public UIResult Handle(UIEvent evt) {
    // Only key events, and only while the field is focused, are claimed; everything else passes
    // on.
    return evt is UIKeyEvent && textInput.isFocused ? UIResult.Handled : UIResult.Ignored;
  }
  
  public MouseCursor Cursor => MouseCursor.PointyHand;
}

public class BSeedInput : IUIBlock {
  private string _initialSeed;
  private bool _enabled;
  
  public BSeedInput(string initialSeed, bool enabled) {
    this._initialSeed = initialSeed;
    this._enabled = enabled;
  }

  public void AddTo(HVBlockList list) {
    var blk = list.ViewSystem.SpawnHeadless<BlkHVSeedInput>(null, "Preparation/Blocks/BlkHVSeedInput");
    blk.List = list;
    blk.UpdateSector(_initialSeed);
    // With editing disabled the button and spacer are hidden, leaving the player no way into edit
    // mode.
    if (!_enabled) {
      blk.editButton.gameObject.SetActive(false);
      blk.spacer.gameObject.SetActive(false);
    }
    list.Add(this, blk);
  }
}
