/*
 * Adds a checklist: a fadeable container prefab holding one item row per AddItem call. BChecklist
 * inherits container spawning from BGenericContainer. It then spawns each item from the
 * "itemPrefab" option (default BlkChecklistItem), sets its reference, label and checked state, and
 * adds it to the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Slipways.General.Animations;
using TMPro;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkChecklist : BlkGenericContainer, IFadeableComponent
    {
        public RectTransform container;
        public CanvasGroup canvasGroup;

        public Tween FadeOut()
        {
            return Tweening.DoAlpha(canvasGroup, 0, .15f);
        }
        /// <summary>
        /// When forced, alpha is reset to 0 first, so the fade always starts from invisible.
        /// Otherwise it starts from the current alpha. Both fades take 0.15 seconds.
        /// </summary>
        public Tween FadeIn(bool forced = false)
        {
            if (forced)
            {
                canvasGroup.alpha = 0;
            }
            return Tweening.DoAlpha(canvasGroup, 1, .15f);
        }
    }

    public class BChecklist : BGenericContainer
    {
        public class Item
        {
            public string Reference { get; set; }
            public string Label { get; set; }
            public bool IsChecked { get; set; }
        }

        private List<Item> _items = new List<Item>();

        public BChecklist(params object[] options) : base(options) { }

        public BChecklist AddItem(string reference, string label, bool isChecked = false)
        {
            _items.Add(new Item { Reference = reference, Label = label, IsChecked = isChecked });
            return this;
        }

        protected override string PrefabName => "BlkChecklist";

        public override void AddTo(HVBlockList list)
        {
            // The base call must come first, because the items are added at whatever level it
            // leaves the list. EscapeUp after the loop steps back out so later blocks are not
            // placed among the items.
            base.AddTo(list);
            var itemPrefab = _options.GetOr<string>("itemPrefab", "BlkChecklistItem");
            foreach (var item in _items)
            {
                var itemBlock = Block.SpawnUI<BlkChecklistItem>(itemPrefab);
                itemBlock.Setup(item.Reference, item.Label);
                itemBlock.SetChecked(item.IsChecked);
                list.Add(this, itemBlock);
            }
            list.EscapeUp();
        }
    }
}
