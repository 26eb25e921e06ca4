/*
 * Wraps a scripting object that defines one effect of an event choice, and exposes its methods as
 * delegates for binding, tied conditions, consequences, consequentiality and optional description
 * and tooltip. Parse builds the object from a spec with an "Eff" prefix. Apply hands the script's
 * consequence to the world's command issuer.
 */
using System;
using Meve.Extensions;
using Meve.Worlds;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Commands;
using Slipways.Main.Rules.Attributes;

namespace Slipways.Main.Events
{
    public class ScriptedEffect
    {
        private object _pyEffect;
        private Script _script;
        private ScriptedChoice _choice;

        public ScriptedEffect(object pyEffect)
        {
            _pyEffect = pyEffect;
            _script = G.Scripting
                .SetupMethodAccess<Script>(new Script(), pyEffect);
        }

        public static ScriptedEffect Parse(string conditionString)
        {
            var result = EventParsing.ParseConditionOrEffect(conditionString);
            var typeName = "Eff" + result.name.ToUpperCamel();

            var obj = G.Scripting.InstantiateClass(
                typeName, result.positionalArgs, result.keywordArgs);
            return new ScriptedEffect(obj);
        }

        /// <summary>
        /// The choice is stored before the script's bind runs.
        /// </summary>
        public void Bind(ScriptedChoice choice)
        {
            _choice = choice;
            _script.bind(choice);
        }
        
        public ScriptedCondition? TiedCondition()
        {
            // A null from the script means the effect adds no extra condition. Otherwise the
            // object is wrapped as a ScriptedCondition, which ScriptedChoice then binds.
            var pyCond = _script.tiedCondition();
            return pyCond == null
                ? null
                : new ScriptedCondition(pyCond);
        }

        public void Apply(World world)
        {
            var result = _script.consequence();

            var issuer = world.Only<CommandIssuer>();
            // A consequence that is already a command is issued as is; any other value goes
            // through the scripted-consequence path.
            if (result is ICommand command)
                issuer.Issue(command);
            else
                issuer.IssueScriptedConsequence(result);
        }

        public bool IsConsequential => _script.isConsequential();

        /// <summary>
        /// Describe is optional, so a script without it yields null, which ScriptedChoice skips
        /// when joining descriptions.
        /// </summary>
        public string? LDescription => (string?)_script.describe?.Invoke();

        public string? LTooltipText
        {
            get
            {
                // The tooltip rule is optional. When present, its contents are resolved into lines
                // joined with newlines.
                var tooltip = _script.tooltip?.Invoke();
                return tooltip == null
                    ? null
                    : TooltipResolving.ResolveContents(tooltip).JoinToString("\n");
            }
        }

        /// <summary>
        /// Fields without OptionalRule are expected to be set when method access is set up; the
        /// optional ones may stay null.
        /// </summary>
        public class Script
        {
            public Action<ScriptedChoice> bind = null!;

            public Func<object?> tiedCondition = null!;

            public Func<object> consequence = null!;

            public Func<bool> isConsequential = null!;

            [OptionalRule]
            public Func<LocalizedString>? describe;

            [OptionalRule]
            public Func<object>? tooltip;
        }
    }
}
