/*
 * Hosts a script-driven view for a model. Setup creates a scripting-engine object from the class
 * named on an SWDynamicView, binds its optional initialize, updateAfterChange and eachFrame
 * methods, and gives it "target" and named references. From then on, model changes and, if
 * present, per-frame ticks are forwarded to the script, and change events also push "level" and
 * "anim_" custom values into the animator.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Modding.API;
using System.Collections;
using UnityEngine;
using Meve;
using Slipways.Main.Things.Nodes;

namespace Slipways.General.Modding
{
    [NoPrefab]
    public class VScriptedViewHost : View<IModel>
    {
        private SWDynamicView _scriptedViewComponent;
        private Animator _animator;

        public static VScriptedViewHost Spawn(ViewSystem views, IModel model, SWDynamicView component)
        {
            VScriptedViewHost result = views.SpawnView<VScriptedViewHost>(model);
            result.Setup(component);
            return result;
        }

        private void Setup(SWDynamicView component)
        {
            _scriptedViewComponent = component;
            _animator = _scriptedViewComponent.animator;

            // The class name plus "()" is run as a command, so the result is a new instance of
            // that script class.
            object instance = G.Scripting.RunCommand(_scriptedViewComponent.pythonClass + "()");
            _script = G.Scripting.SetupMethodAccess<Script>(new Script(), instance);

            // References are set before initialize runs, so the script can use "target" and its
            // named objects from its first call.
            FillRefs(instance, _scriptedViewComponent.references);
            _script.initialize?.Invoke(Target);
            _script.updateAfterChange?.Invoke(Target);

            // The coroutine is started only when the script defines eachFrame.
            if (_script.eachFrame != null)
            {
                StartCoroutine(CoFeedEachFrame());
            }

            Target.ListenTo<Meve.Worlds.Models.Model>(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);
        }

        private void FillRefs(object pyScript, SWScriptedViewReference[] references)
        {
            G.Scripting.SetMember(pyScript, "target", Target);

            foreach (var (name, obj) in references)
            {
                G.Scripting.SetMember(pyScript, name, obj);
            }
        }

        /// <summary>
        /// Runs on each AfterChanged event of the target; animator updates are skipped when the
        /// component has no animator.
        /// </summary>
        private void UpdateView()
        {
            _script.updateAfterChange?.Invoke(Target);

            if (_animator == null)
            {
                return;
            }

            if (Target is INode node)
            {
                _animator.SetInteger("level", node.Level);
            }

            // Keys keep their "anim_" prefix as animator parameter names, e.g. "anim_open" = true
            // calls SetBool("anim_open", true); values of other types are ignored.
            foreach (var (key, value) in Target.CustomData.AllValues)
            {
                if (!key.StartsWith("anim_"))
                {
                    continue;
                }

                switch (value)
                {
                    case int n:
                        _animator.SetInteger(key, n);
                        break;
                    case float f:
                        _animator.SetFloat(key, f);
                        break;
                    case double d:
                        // Doubles are narrowed to float because animators only take float
                        // parameters.
                        _animator.SetFloat(key, (float) d);
                        break;
                    case bool b:
                        _animator.SetBool(key, b);
                        break;
                }
            }
        }

        /// <summary>
        /// Calls eachFrame once per frame with the frame's delta time until the view is discarded.
        /// </summary>
        private IEnumerator CoFeedEachFrame()
        {
            while (!WasDiscarded)
            {
                _script.eachFrame.Invoke(Target, Time.deltaTime);
                yield return null;
            }
        }

        /// <summary>
        /// Bound by SetupMethodAccess; a field stays null when the script lacks that method.
        /// </summary>
        private Script _script;

        #pragma warning disable CS0649
        // https://github.com/dotnet/csharplang/issues/3275
        private class Script
        {
            [Slipways.Main.Rules.Attributes.OptionalRule]
            public System.Action<IModel> initialize;

            [Slipways.Main.Rules.Attributes.OptionalRule]
            public System.Action<IModel> updateAfterChange;

            [Slipways.Main.Rules.Attributes.OptionalRule]
            public System.Action<IModel, float> eachFrame;
        }
        #pragma warning restore CS0649
    }
}
