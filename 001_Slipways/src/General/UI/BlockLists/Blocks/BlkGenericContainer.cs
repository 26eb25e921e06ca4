/*
 * Defines a generic container block and its view. BGenericContainer spawns the prefab from the
 * "prefab" option or the subclass's PrefabName, applies layout, size, background, reference and
 * pad-scan options to whichever parts exist, then drills into the target so following blocks land
 * inside. The view can tween its preferred height and vertical padding together, which AnimateOut
 * uses to collapse to zero.
 */
using System.Linq;
using DG.Tweening;
using Slipways.General.Data;
using Slipways.General.Gamepads;
using Slipways.General.UI.LayoutExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkGenericContainer : MonoBehaviour, IFindableComponent, ISkipPadScans
    {
        public KeyedSprite[] backgroundStyles;
        public RectTransform target;
        public ExtendedHOrVLayoutGroup layoutGroup;
        public LayoutElement layoutElement;
        public Image background;

        public object ReferenceId { get; set; }

        public void SetHeightToZero()
        {
            layoutElement.preferredHeight = 0;
            layoutGroup.padding.top = 0;
            layoutGroup.padding.bottom = 0;
        }

        /// <summary>
        /// Tweens one 0-to-1 factor and lerps height and both paddings from their values at call
        /// time. For example, going from height 100 and top padding 10 down to 0, at t = 0.25 the
        /// height is 75 and the padding rounds to 8.
        /// </summary>
        public Tween AnimateHeight(float height, int paddingTop, int paddingBottom, float duration)
        {
            var t = 0f;

            var heightNow = layoutElement.preferredHeight;
            var ptNow = layoutGroup.padding.top;
            var pbNow = layoutGroup.padding.bottom;

            // Kills any tween already using this object as its id, so two height animations never
            // run at once; the new tween takes the same id.
            DOTween.Kill(this);
            return DOTween.To(() => t, (v) =>
            {
                t = v;
                layoutElement.preferredHeight = Mathf.Lerp(heightNow, height, t);
                layoutGroup.padding.top = Mathf.RoundToInt(Mathf.Lerp(ptNow, paddingTop, t));
                layoutGroup.padding.bottom = Mathf.RoundToInt(Mathf.Lerp(pbNow, paddingBottom, t));
            }, 1, duration).SetId(this);
        }

        public Tween AnimateOut(float duration) => AnimateHeight(0, 0, 0, duration);

        public bool SkippedWhenScanningPadAwares { get; set; }
    }

    public class BGenericContainer : IUIBlock
    {
        protected BlockOptions _options;
        protected BlkGenericContainer _blk;

        protected virtual string PrefabName => "BlkContainer";

        public BGenericContainer(params object[] options)
        {
            _options = new BlockOptions(options);
        }

        public virtual void AddTo(HVBlockList list)
        {
            var prefabName = _options.GetOr("prefab", PrefabName);
            _blk = Block.SpawnUI<BlkGenericContainer>(prefabName);

            // Prefabs may lack a layout group or layout element, so their options are applied only
            // when the part is present.
            if (_blk.layoutGroup != null)
            {
                _options.ApplyPadding(_blk.layoutGroup);
                _options.ApplySpacing(_blk.layoutGroup);
                _options.ApplyAlignment(_blk.layoutGroup);
            }

            if (_blk.layoutElement != null)
            {
                _options.ApplySizes(_blk.layoutElement);
            }

            if (_options.Has("bg"))
            {
                _options.ApplyColor("bg", _blk.background);
            }
            else
            {
                // With no "bg" option the background object is hidden.
                _blk.background?.gameObject?.SetActive(false);
            }

            if (_options.Has("bgStyle"))
            {
                // First throws when no background style matches the key.
                var sprite = _blk.backgroundStyles.First(s => s.key == _options.Get<string>("bgStyle")).sprite;
                _blk.background.sprite = sprite;
            }

            if (_options.Has("reference"))
            {
                _blk.ReferenceId = _options.Get<object>("reference");
            }

            _options.IfSet<bool>("skipPadScans", sps => _blk.SkippedWhenScanningPadAwares = sps);

            list.Add(this, _blk);
            list.DrillDown(_blk.target);
        }
    }

    public class BEventDescription : BGenericContainer
    {
        protected override string PrefabName => "BlkEventDescription";

        public BEventDescription(params object[] options) : base(options)
        {
        }
    }
}
