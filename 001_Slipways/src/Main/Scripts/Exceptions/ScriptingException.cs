/*
 * Exception type for script failures, with factory methods that fold a syntax error's source path,
 * line and column, or a Python traceback and run context, into the message; the runtime variants
 * keep the original as the inner exception.
 */
using System;
using Microsoft.Scripting;

namespace Slipways.Main.Scripts.Exceptions
{
    public class ScriptingException : Exception
    {
        public ScriptingException(string message) : base(message)
        {
        }

        public ScriptingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static ScriptingException From(SyntaxErrorException see)
        {
            return new ScriptingException($"Syntax error, {see.SourcePath} at " +
                                          $"{see.Line}:{see.Column}: {see.Message}");
        }

        public static Exception FromPythonException(Exception e, string traceback, string context = null)
        {
            // Without a 'File "' frame line the original exception is returned unchanged;
            // otherwise context defaults to "script" and only the CRLF form of the traceback
            // header is removed.
            if (!traceback.Contains("File \""))
                return e;
            traceback = traceback.Replace("Traceback (most recent call last):\r\n", "");
            context = context ?? "script";
            return new ScriptingException($"Runtime error in {context}: {e.Message}\n{traceback}", e);
        }

        public static ScriptingException FromGeneric(Exception e, string context)
            => new ScriptingException($"Runtime error while running '{context}': {e.Message}", e);
    }
}
