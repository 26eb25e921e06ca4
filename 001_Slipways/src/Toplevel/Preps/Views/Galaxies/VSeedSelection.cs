using DG.Tweening;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Paged;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Technologies.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies {

    /// <summary>
    /// Seed and quirk panel for the current sector. It rebuilds its whole block list whenever the
    /// selector model or the preparation configuration changes.
    /// </summary>
    [UsesPrefab("Preparation/VSeedSelection")]
    public class VSeedSelection : View<UIMSeedSelection>, IPageView, IUIAware, ISupportsPadNavigation
    {
        #region Fields
        public Texture2D areaMask;
        public CanvasGroup canvasGroup;
        public RectTransform contents;
        #endregion

        #region Privates
        private HVBlockList _blockList;
        private IManagesPadNavigation _padManager;
        #endregion

        public override Transform DetermineHost()
            => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

        protected override void OnMount()
        {
            // ViewPositioning may be null, and then the prefab's own layout is kept.
            Target.CurrentSettings.ViewPositioning?.ApplyTo(GetComponent<RectTransform>());
            RebuildContents();
            // Both listeners are tied to this view, so they live no longer than it does. Every
            // change rebuilds the list from scratch, and no per-block state survives a rebuild.
            Target.ListenTo(Model.Events.AfterChanged, RebuildContents, this);
            World.Only<Preparations>().Configuration.ListenTo(Model.Events.AfterChanged, RebuildContents, this);
            AnimateIn();
        }

        protected override Pollable OnDiscard()
            => AnimateOut().WaitFor();
        private void RebuildContents()
        {
            // The old list is discarded before a new one is spawned, so two lists never stack in
            // the container. When there is no current sector the panel is left empty.
            _blockList?.Discard();
            if (Target.CurrentSector != null)
            {
                _blockList = HVBlockList.Spawn(this, contents, GenerateContents());
                _blockList.ListenToActivations(ReactToAction, this);
            }
            // The gamepad manager only exists after SetupGamepadControls has run. It rescans so
            // that pad focus never points at discarded blocks.
            _padManager?.RefreshGamepad();
        }

        /// <summary>
        /// This builds lazily, and CurrentSector is read once per rebuild. Each container or window
        /// block opened here needs a matching Block.End.
        /// </summary>
        private IEnumerable<IUIBlock> GenerateContents()
        {
            var readOnly = Target.CurrentSettings.ReadOnly;
            var s = Target.CurrentSector;

            yield return new BGenericContainer("prefab", "BlkExternalHeaderContainer");
            yield return new BCombobox(Target.SectorTypeModel, "prefab", "BlkHVSectorTypeCombobox", "enabled", !readOnly);
            yield return Block.End();
            
            yield return new BWindow("", "variant", BWindow.ShadedBacked, "spacing", 0);

            // The seed can only be edited when the settings lock no seed list and the panel is not
            // read-only.
            yield return new BSeedInput(s.Seed, enabled: Target.CurrentSettings.LockedToSeeds == null && !readOnly);
            yield return new BSpace(8f);

            yield return new BTechLevelSeparator();

            if (Target.AllowQuirks)
            {
                var first = true;

                foreach (var mcm in Target.MutatorComboModels)
                {
                    // Each mutator combo is assumed to hold a MutatorSpec as its selection. Its Id
                    // becomes the key in the lock, unlock and remove action strings.
                    var mutatorId = ((MutatorSpec)mcm.SelectedOption).Id;
                    // Separators go between mutator rows only. The first row relies on the
                    // separator emitted above the loop.
                    if (!first)
                    {
                        yield return new BTechLevelSeparator();
                    }
                    first = false;

                    if (!readOnly)
                    {
                        yield return new BGenericContainer("prefab", "BlkHangingLeftContainer", "padding", new Vector4(5f, 0, 5f, 5f), "spacing", 0.0f);
                        // The icon shows the current lock state, while the action requests the
                        // opposite one.
                        var l = Target.LockedQuirks.Any(m => m.Id == mutatorId);
                        yield return new BGenericButton
                        {
                            Prefab = "BlkHVIconButton",
                            Size = new Vector2(20, 20),
                            Icon = l ? "icon_lockunlock_closed" : "icon_lockunlock_open",
                            MaxIconSize = new Vector2(20, 22),
                            Action = (l ? "unlock:" : "lock:") + mutatorId
                        };
                        yield return new BGenericButton
                        {
                            Prefab = "BlkHVIconButton",
                            Size = new Vector2(20, 20),
                            Icon = "icon_no_color",
                            MaxIconSize = new Vector2(18f, 18f),
                            Action = "remove_mutator:" + mutatorId
                        };
                        yield return Block.End();
                    }

                    yield return new BCombobox(mcm, "prefab", "BlkHVMutatorCombobox", "enabled", !readOnly);
                }

                if (!readOnly)
                {
                    // The add combo only appears while more quirks are allowed and the sector
                    // already has at least one quirk.
                    if (Target.CanAddMoreQuirks && Target.CurrentSector.Quirks.Any())
                    {
                        var addModel = Target.AddMutatorComboModel;
                        yield return new BGenericContainer("prefab", "BlkHangingLeftContainer", "padding", new Vector4(5f, 0, 5f, 5f));
                        yield return new BCombobox(addModel, "prefab", "BlkHVMutatorAddComboButton");
                        yield return Block.End();
                    }
                    
                    yield return new BSpace(12f);
                    var disableButton = BButtonPanel.Make()
                        .ButtonHeight(0.6f)
                        .TextSize(0.75f)
                        .Button("quirks", id: -15, label: ":cross:  " + (string)Localization.LS("mutator.disable_quirks", null));
                    yield return disableButton;
                }
            }
            else if (!readOnly)
            {
                var enableButton = BButtonPanel.Make()
                .ButtonHeight(0.6f)
                .TextSize(0.75f);
                
                // While quirks are not unlocked, the enable button is still shown but built
                // disabled, with a reason attached.
                if (!Target.CurrentSettings.QuirksUnlocked)
                {
                    var disableReason = Target.CurrentSettings.QuirksUnlocked.ToString();
                    enableButton.Button("quirks", -15, ":plus:  " + (string)Localization.LS("mutator.enable_quirks", null), null, null, disableReason, false);
                } else
                {
                    enableButton.Button("quirks", id: -15, label: ":plus:  " + (string)Localization.LS("mutator.enable_quirks", null));
                }
                yield return enableButton;
            }
        }

        /// <summary>
        /// Every UI event stops here, so input over the panel never reaches the views behind it.
        /// </summary>
        public UIResult Handle(UIEvent evt)
            => UIResult.Handled;

        #region Behaviours

        private void ReactToAction(object action)
        {
            switch (action)
            {
                case "quirks":
                    Target.ToggleQuirks();
                    break;
                // The 9 characters cut off here are the "set_seed:" prefix. For example,
                // "set_seed: ab12" becomes "AB12".
                case string a when a.StartsWith("set_seed:"):
                    var seed = a.Substring(9).Trim().ToUpperInvariant();
                    // The seed from before the move is kept, so that unlocking only happens on a
                    // real change.
                    var ps = Target.CurrentSector?.Seed;
                    try
                    {
                        // MoveToSeed may settle on a different sector than the one typed. A
                        // mismatch plays the "nope" cue, and so does any exception.
                        if (Target.MoveToSeed(seed).Seed == seed)
                            SoundCue.ButtonHover.Play();
                        else
                            SoundCue.Nope.Play();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Exception caught due to invalid seed '" + seed + "': " + e.Message);
                        Debug.LogWarning(e.StackTrace);
                        SoundCue.Nope.Play();
                    }
                        
                    // Locks belong to the old seed's quirks, so all of them are released whenever
                    // the seed actually changed.
                    if (Target.CurrentSector?.Seed != ps)
                    {
                        Target.UnlockAllQuirks();
                    }
                    // This fires even when the seed did not change, so the panel redraws and the
                    // input shows the sector's real seed.
                    Target.TriggerChange();
                    break;
                case string a when a.StartsWith("remove_mutator:"):
                    var removed = a.Replace("remove_mutator:", "");
                    Target.UnlockQuirk(removed);
                    // The sector is regenerated nearby with the remaining quirk ids. The removed
                    // quirk is unlocked first so that no lock refers to it.
                    var n = Target.CurrentSector.Quirks.Select(q => q.Id).Where(id => id != removed).ToList();
                    Target.MoveToNearbySectorWith(n);
                    break;
                case string a when a.StartsWith("lock:"):
                    var l = a.Replace("lock:", "");
                    Target.LockQuirk(l);
                    break;
                case string a when a.StartsWith("unlock:"):
                    var u = a.Replace("unlock:", "");
                    Target.UnlockQuirk(u);
                    break;
            }
        }

        private void AnimateIn()
        {
            canvasGroup.alpha = 0;
            // There is a short delay before the fade so that the dialog does not pop in on the
            // same frame it mounts.
            canvasGroup.DoAlpha(1f, 0.25f).SetDelay(0.1f);
        }

        private Tween AnimateOut()
        {
            // Clicks are blocked at once, so the fading panel cannot be used during its 0.15 s
            // fade-out.
            canvasGroup.blocksRaycasts = false;
            return canvasGroup.DoAlpha(0f, 0.15f);
        }
        #endregion

        #region Page View Logic

        public float AnimateClosing(PagingDirection direction)
        {
            // The returned 0.15 matches the fade duration in AnimateOut.
            Discard();
            return 0.15f;
        }
        #endregion

        #region Pad Logic
        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            _padManager = mpn;
            if (_blockList != null)
                png.ScanItemsFrom(_blockList, "seeds");
        }
        #endregion
    }
}
