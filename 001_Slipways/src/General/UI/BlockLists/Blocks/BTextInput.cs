/*
 * Provides a text-field block for block lists. BTextInput.AddTo spawns BlkHVTextInput, using the
 * prefab from the optional "prefab" option, and tags it with the reference string. It applies the
 * optional character limit, initial text and validator, then turns each submit into a Submitted
 * action fired through the list. GetText and AutoFocus find the field by that same reference, so
 * they depend on AddTo having run for it. BlkHVTextInput claims key events while its field is
 * focused, claims every mouse event, and ignores everything else.
 */
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using NaughtyAttributes;
using Slipways.General.UI.BlockLists.Blocks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using Ease = DG.Tweening.Ease;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHVTextInput : HeadlessView, IFindableComponent, IHoverableView, IUIAware, IGlobalKeyHandler
    {
        public TMP_InputField inputField;
        public object ReferenceId { get; set; }
        public UIResult Handle(UIEvent evt)
        {
            // Keys count as handled only while the field has focus, so typing is not also taken as
            // global key input. When the field is unfocused, keys fall through as Ignored.
            if (evt is UIKeyEvent && inputField.isFocused)
            {
                
                return UIResult.Handled;
            }
            
            if (evt is UIMouseEvent)
            {
                return UIResult.Handled;
            }
            
            return UIResult.Ignored;
        }
    }
    
    public class BTextInput : IUIBlock
    {
        public class Submitted
        {
            public string text;
        }

        private BlockOptions _opts;
        private string _reference;

        public BTextInput(string reference, params object[] options)
        {
            _reference = reference;
            _opts = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkHVTextInput>(null, _opts.GetOr<string>("prefab", null));
            blk.ReferenceId = _reference;

            _opts.IfSet<int>("characterCount", (cc) => blk.inputField.characterLimit = cc);
            _opts.IfSet<string>("initialText", (t) => blk.inputField.text = t);
            // The validator is added with +=, so it chains onto any validator the prefab already
            // set.
            _opts.IfSet<TMP_InputField.OnValidateInput>("validate", (vi) => blk.inputField.onValidateInput += vi);

            // The submitted string travels inside a Submitted object, which list action handlers
            // can match on.
            blk.inputField.onSubmit.AddListener((txt) => list.TriggerAction(new BTextInput.Submitted() { text = txt }));
            list.Add(this, blk);
        }

        public static string GetText(HVBlockList list, string reference)
        {
            return list.FindBlock<BlkHVTextInput>(reference).inputField.text;
        }
        
        public static void AutoFocus(HVBlockList list, string reference)
        {
            var field = list.FindBlock<BlkHVTextInput>(reference).inputField;
            // EventSystem ignores a request to select the object that is already selected.
            // Clearing the selection first makes the field's selection take effect again.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(field.gameObject);
        }
    }
}
