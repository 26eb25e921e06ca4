/*
 * Wraps a scripting object that decides whether an event choice is hidden, locked or available, by
 * exposing its bind and check methods as delegates. Parse builds the object from a spec by adding
 * a "Cnd" prefix to the parsed name. Check turns the dictionary the script returns into a
 * ConditionResult.
 */
using System.Collections.Generic;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.Main.Scripts;
using UnityEngine;

#nullable disable
namespace Slipways.Main.Events
{
    public class ScriptedCondition
    {
        private Script _script;

        public ScriptedCondition(object pyObject)
        {
            _script = G.Scripting
                .SetupMethodAccess<Script>(new Script(), pyObject);
        }

        public static ScriptedCondition Parse(string conditionString)
        {
            var result = EventParsing.ParseConditionOrEffect(conditionString);
            // The parsed name is upper-camel-cased and prefixed, so conditions and effects sharing
            // a name resolve to different script classes.
            var typeName = "Cnd" + result.name.ToUpperCamel();

            var obj = G.Scripting.InstantiateClass(
                typeName, result.positionalArgs, result.keywordArgs);
            return new ScriptedCondition(obj);
        }


        public void Bind(ScriptedChoice choice) => _script.bind(choice);

        public ConditionResult Check()
        {
            // A null dictionary means Hidden. Otherwise a "lockedBecause" key alone decides
            // Locked, whatever its value, before the other fields are filled from the dictionary.
            var dict = _script.check();
            if (dict is not null)
            {
                var result = new ConditionResult();

                // Figure out the type of result first.
                if (dict.ContainsKey("lockedBecause"))
                    result.status = ConditionResult.Status.Locked;
                else
                    result.status = ConditionResult.Status.Unlocked;

                ScriptHelpers.FillFieldsFromPythonDict(result, dict);
                return result;
            }

            return new ConditionResult() { status = ConditionResult.Status.Hidden };
        }

        public class Script
        {
            public System.Action<ScriptedChoice> bind = null!;

            public System.Func<IDictionary<object, object>> check = null!;
        }
    }

    public class ConditionResult
    {
        public Status status;

        public Sprite? sprite;

        public LocalizedString lockedBecause;

        /// <summary>
        /// The numeric values matter: ScriptedChoice treats any status above zero (Locked or
        /// Unlocked) as visible.
        /// </summary>
        public enum Status
        {
            Hidden = 0,
            Locked = 1,
            Unlocked = 2
        }
    }
}
