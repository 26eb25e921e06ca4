/*
 * Runs a named block of script text as statements in a caller-supplied engine scope, with the file
 * name attached to the source.
 */
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;


namespace Slipways.Main.Scripts {
    public struct Script {
        public string fileName;
        public string contents;

        public void Execute(ScriptEngine engine, ScriptScope scope) {
            var src = engine.CreateScriptSourceFromString(this.contents, this.fileName, SourceCodeKind.Statements);
            src.Execute(scope);
        }
    }
}
