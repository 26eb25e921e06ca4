using System;
using Newtonsoft.Json;
using Slipways.General;


namespace Slipways.Main.Scripts {
    // if you want to use some methods from a class from scripts, save it as ReloadableLogic<YourClass>.
    // the scripted class object itself might not exist for the entire game, so "reloading" reloads the data from the script.

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ReloadableLogic<TLogic> where TLogic : new() {
        /// <summary>
        /// Only the expression is serialized; the resolved rules are rebuilt from it by Reload().
        /// </summary>
        [JsonProperty]
        public string SourceExpression { get; private set; }
        
        /// <summary>
        /// Throws until either the pyObject constructor ran or Reload() has succeeded.
        /// </summary>
        public TLogic Rules {
            get {
                if (_rules == null)
                    throw new InvalidOperationException("The scripted logic was not properly reloaded with Reload() before use.");
                return _rules;
            }
        }

        TLogic _rules;

        /// <summary>
        /// Left for the JSON deserializer, which fills SourceExpression through its private setter.
        /// </summary>
        private ReloadableLogic() {}

        // the python object's loadable_expression() method gives the expression used to load it again later
        public ReloadableLogic(object pyObject) {
            var expressionMethod = G.Scripting.GetMethodOf<Func<string>>(pyObject, "loadable_expression");
            // The expression is stored first so it can be evaluated again after loading.
            SourceExpression = G.Scripting.RunGuarded(expressionMethod);

            ResolveLogic(pyObject);
        }

        // when loading from JSON, further resolution is required after deserialization
        public ReloadableLogic(string sourceExpression) {
            SourceExpression = sourceExpression;
            // _rules is null, call Reload() to fix it up
        }

        /// <summary>
        /// Does nothing once rules are resolved, so repeated calls are cheap and do not re-run the
        /// script.
        /// </summary>
        public void Reload() {
            if (_rules != null)
                return;
            
            // fixup _rules
            var scriptedRule = G.Scripting.RunCommand(SourceExpression);
            ResolveLogic(scriptedRule);
        }

        /// <summary>
        /// A fresh TLogic is created and its method access is bound to the script object; TLogic
        /// needs a parameterless constructor for this.
        /// </summary>
        void ResolveLogic(object source) {
            var compatibleLogic = new TLogic();
            _rules = G.Scripting.SetupMethodAccess(compatibleLogic, source);
        }
    }
}
