/*
 * Lays out the structure icons in a fan inside a HUD tab, with a shadow behind them. Each model
 * change hands the aligner the icons' main views and rebuilds gamepad navigation, and each frame
 * the shadow and icons ease toward the aligner's current layout. The tab discards its model as
 * soon as an undo starts.
 */
using System.Linq;
using DG.Tweening;
using Slipways.General.Alignments;
using Meve.BuiltinServices;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using UnityEngine;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Meve.Worlds.Attributes;
using Slipways.General.Audio;
using Slipways.General.Maths;
using Slipways.General.Timing;
using Slipways.General.UI.Huds;
using Slipways.Main.Commands;
using Slipways.Main.Empires.HUDs;

namespace Slipways.Main.Things.Structures.Views
{
    [UsesPrefab("Tabs/VStructuresTab")]
    public class VStructuresTab : VHUDTab<UIMStructuresTab>
    {
        public Scaling2D shadowScaling = new Scaling2D(3.5f, 2.5f, 0.5f, 0.5f);
        public RectTransform shadow;
        public RectTransform iconContainer;

        FanAligner _aligner;
        PadNavGroup _nav;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _aligner = GetComponent<FanAligner>();
            // The shadow starts at zero scale and grows toward its target in LerpShadow, so it
            // opens along with the fan.
            shadow.localScale = Vector3.zero;
            Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
            World.Only<CommandIssuer>().ListenTo(CommandIssuer.Events.UndoStarted, () => Target.Discard(), this);
            
            AnimateIn();
        }

        void Update()
        {
            LerpShadow();
            _aligner.UpdateTargets();
            foreach (var view in _aligner.Views)
            {
                // Not all items are (or were) the same size - structures are 0.8 scale.
                view.AlignmentTarget.LerpRect(0.8f, 0.8f);
            }
        }

        void LerpShadow()
        {
            // The shadow's width follows the fan's tier width and its height the tier count, both
            // mapped through shadowScaling.
            var shadowSize = ShadowSize(_aligner.TierWidth, _aligner.TierCount);
            shadow.localScale = Slipways.General.Maths.Lerps.DtLerp(shadow.localScale, new Vector3(shadowSize.x, shadowSize.y, 1f), 0.9f);
        }
        
        Vector2 ShadowSize(float cardWidth, float cardHeight)
        {
            return shadowScaling.Transform(new Vector2(cardWidth, cardHeight));
        }

        void UpdateView()
        {
            _aligner.SetViewList(Target.Elements<UIMStructureIcon>().Select(i => i.MainView).Cast<IAlignedView>());
            RefreshGamepad();
        }

        void AnimateIn()
        {
            _aligner.centerAngle = 180f;
            // The fan sweeps its center angle from 180 to 0 over a tenth of a second when the tab
            // opens.
            DOTween.To(() => _aligner.centerAngle, v => _aligner.centerAngle = v, 0f, 0.1f);
        }

        void RefreshGamepad()
        {
            // The previous navigation group is discarded first so only one stays bound after each
            // rebuild.
            _nav?.Discard();
            _nav = PadNavGroup.Setup(this, pa =>
            {
                pa.ScanItemsFrom(iconContainer, "main", false);
                // Cancel and Secondary both close the tab by discarding its model.
                pa.Button((int) PadBtn.Cancel, (int) PadBtn.Secondary).Hint("close", HintPriority.Cancel).Do(Target.Discard);
                pa.Button((int) PadBtn.Select).Do(() => World.Only<UIMTabHUD>().Open(2));
            });
        }
    }
}
