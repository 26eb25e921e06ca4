/*
 * Shows one structure kind as an icon in the structures tab and turns a press on it into building.
 * UpdateView runs on init and on every model change, refreshing sprite, cost label, disabled state
 * and limit badge. A left mouse press or the pad's Accept button, when the kind can be built, adds
 * a PlannedStructure, starts dragging its view and discards the model's Owner. Hover nudges the
 * icon upward with a sound, but only while the kind is buildable.
 */
using Meve.Worlds.Models;
using DG.Tweening;
using Slipways.General.Alignments;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.UI.Tooltips;
using UnityEngine.UI;
using Meve.Worlds.Views;
using UnityEngine;
using TMPro;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Meve.BuiltinServices;
using Slipways.General;
using Slipways.General.Maths;
using System.Linq;
using Slipways.General.Audio;
using Slipways.General.Modding;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI.Extensions.Drags;
using Slipways.General.UI;
using Slipways.Main.Costs;

namespace Slipways.Main.Things.Structures.Views
{
    [UsesPrefab("Tabs/VStructureIcon")]
    public class VStructureIcon : View<UIMStructureIcon>, IAlignedView, IHoverableView, ITooltipped, ISupportsPad
    {
        public Image iconImage;
        public TextMeshProUGUI costText;
        public Transform limitBadge;
        public TMP_Text limitText;

        public AlignmentTarget AlignmentTarget { get; private set; }
        
        public override Transform DetermineHost() => Target.ParentModel.View<VStructuresTab>().iconContainer;

        protected override void OnInitialize()
        {
            AlignmentTarget = new AlignmentTarget(this);
            ListenTo<bool>(Hovering.Events.HoverChanged, AnimateHover, this);
            Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
            UpdateView();
            SetupGamepad();
        }

        void UpdateView()
        {
            iconImage.sprite = Services.Get<AssetService>().GetStructureIcon(Target.Kind);
            // Icons are drawn at 0.8 scale; the tab lerps alignment rects with the same factor.
            iconImage.transform.localScale = Vector3.one * 0.8f;
            var costDescription = Target.Kind.CurrentCost(World).Description(CostDescriptionFlags.SkipTime);
            // An empty cost description is replaced by a fixed template string, so the label
            // always has text to process.
            if (string.IsNullOrEmpty(costDescription))
            {
                costDescription = "0:$:";
            }
            costText.text = G.Templating.ProcessString(costDescription);
            // The disabler is switched on whenever the kind cannot be built.
            GetComponent<UIDisabler>().Switch(!Target.CanBeBuilt());
            
            var limit = Target.ShownLimit();
            // The badge shows only for a non-null limit; for null the interpolated text is empty.
            limitBadge.gameObject.SetActive(limit != null);
            limitText.text = $"{limit}";
        }

        public UIResult Handle(UIEvent evt)
        {
            // Any left press is reported Handled, even when the kind cannot be built, so the click
            // counts as handled either way.
            if (evt is UIEMouseDown {IsLeft: true})
            {
                if (Target.CanBeBuilt())
                {
                    // The plan starts at the pointer's world position, so the drag begins right
                    // under the cursor.
                    var position = (Vector2)Services.Get<CameraService>().WorldPositionFromScreenAtZ(evt.Position);
                    var planned = new PlannedStructure(Target.Kind, position);
                    World.Add(planned);
                    var updatedView = planned.View<VPlannedStructure>();                
                    World.Only<Dragging>().InitiateDrag(updatedView, (UIEMouseDown) evt);
                    // Owner is discarded only after the drag has been handed the new planned
                    // structure's view.
                    Target.Owner.Discard();
                }
                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }

        public Tooltip GenerateTooltip()
        {
            var tooltip = StructureTooltips.TooltipText(World, Target.Kind);
            return Tooltip.With(tooltip, offset: Vector2.up * 20f);
        }

        private void AnimateHover(bool hovered)
        {
            // Unbuildable kinds treat every hover as an unhover: no sound, and the 10-unit upward
            // nudge is cleared.
            if (!Target.CanBeBuilt())
            {
                hovered = false;
            }
            if (hovered)
            {
                SoundCue.ButtonHover.Play();
            }
            AlignmentTarget.Nudge = hovered ? Vector3.up * 10f : Vector3.zero;
        }
        
        public PadAware PadLogic { get; private set; }
        
        private void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
            {
                pa.Transform(iconImage.transform);
                pa.SupportsHover();
                // Plan a structure of this kind at the pad cursor and continue its drag from there.
                pa.Button((int) PadBtn.Accept).Hint("build", HintPriority.Action).Do(evt =>
                {
                    if (!Target.CanBeBuilt())
                    {
                        return;
                    }
                    var cursor = World.Only<MainMapCursor>().Position;
                    // The map cursor's world position is converted to a screen point that serves
                    // as the drag's origin.
                    var origin = Services.Get<CameraService>().Camera
                        .WorldToScreenPoint(cursor);
                    var planned = new PlannedStructure(Target.Kind, cursor);
                    World.Add(planned);
                    var drag = World.Only<Dragging>()
                        .InitiatePadDrag(planned.View<VPlannedStructure>(), evt, origin);
                    // When a pad drag starts, a PadDragHandler takes over with Cancel as its
                    // cancel button; if none starts, the planned structure is discarded so no plan
                    // is left behind, and Owner is discarded either way.
                    if (drag != null)
                    {
                        World.Add(new PadDragHandler(drag, new PadDragHandler.Settings
                        {
                            cancelButtons = new[] {(int) PadBtn.Cancel},
                            helpOverlayLabel = "show_connections"
                        }));
                    }
                    else
                    {
                        planned.Discard();
                    }
                    Target.Owner.Discard();
                });
            });
        }
    }
}
