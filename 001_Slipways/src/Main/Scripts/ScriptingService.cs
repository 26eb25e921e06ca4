/*
 * Hosts an IronPython engine with one shared global scope through which C# and scripts exchange
 * rules. Commands and scripts run through RunGuarded, which turns syntax errors and Python runtime
 * failures into ScriptingException. Static C# methods marked Expose become snake-case globals and
 * are remembered as core rules; rules are then found by name or built by running a "Class(args)"
 * expression, and members of Python objects are read and converted to requested delegate types.
 * The reverse direction turns a class plus primitive arguments, or a bound method, into an
 * expression string that can be run again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Meve.Worlds.Services;
using Meve.Extensions;
using Meve.Worlds.Events;
using Slipways.General.Strings;
using IronPython.Hosting;
using IronPython.Runtime;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Files;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts.Exceptions;

namespace Slipways.Main.Scripts
{
    public class ScriptingService : Service
    {
        public static readonly Dictionary<string, object> IronPythonOptions = new Dictionary<string, object>
        {
            ["CompilationThreshold"] = 10,
            ["NoFrames"] = true,
        };

        /// <summary>
        /// Matches a whole expression made of a word and a parenthesised argument list, e.g.
        /// "Foo(1, 2)"; a bare "Foo" does not match.
        /// </summary>
        public static readonly Regex RInstantiatedRule = new Regex(@"^\w+\(.*?\)$");

        private readonly ScriptEngine _python;
        private readonly ScriptScope _scope;
        private readonly IFileResolver _resolver;

        public ScriptEngine Engine => _python;

        public ScriptScope Scope => _scope;

        public ScriptingService(IFileResolver resolver)
        {
            _python = Python.CreateEngine(IronPythonOptions);
            _scope = _python.CreateScope();
            _resolver = resolver;
        }

        /// <summary>
        /// Shares an existing engine and scope, so globals registered through one service are
        /// visible through the other.
        /// </summary>
        public ScriptingService(ScriptEngine engine, ScriptScope scope, IFileResolver resolver)
        {

            _python = engine;
            _scope = scope;
            _resolver = resolver;
        }


        /// <summary>
        /// The command is quoted as the context, so a failure reads "Runtime error in 'x = 1':
        /// ...".
        /// </summary>
        public object RunCommand(string command) => RunGuarded(
            () => _python.Execute(command, _scope),
            $"'{command}'"
            );

        /// <summary>
        /// Runs in a fresh scope seeded only with scopeMembers, so the script's definitions stay
        /// out of the shared globals; it is not wrapped by RunGuarded, so errors propagate as
        /// raised.
        /// </summary>
        public ScriptScope RunInPrivateScope(Script script, Dictionary<string, object> scopeMembers = null)
        {
            scopeMembers = scopeMembers ?? new Dictionary<string, object>();
            ScriptScope sub = _python.CreateScope();
            foreach (var kvp in scopeMembers)
            {
                sub.SetVariable(kvp.Key, kvp.Value);
            }
            script.Execute(_python, sub);
            return sub;
        }

        public void RunScript(Script script)
        {
            RunGuarded(() => script.Execute(_python, _scope));
        }

        /// <summary>
        /// Syntax errors become ScriptingException with path, line and column. Other exceptions are
        /// wrapped only when their stack trace mentions IronPython and the engine's formatted
        /// traceback holds a "File " frame; everything else is rethrown with throw, keeping its
        /// original stack trace.
        /// </summary>
        public T RunGuarded<T>(Func<T> scriptingCode, string context = null)
        {
            try
            {
                return scriptingCode();
            }
            catch (SyntaxErrorException see)
            {
                throw ScriptingException.From(see);
            }
            catch (Exception e)
            {
                if (e.StackTrace.Contains("IronPython"))
                {
                    string traceback = GetPythonTraceback(e);
                    if (traceback.Contains("File "))
                        throw ScriptingException.FromPythonException(e, traceback, context);
                }
                throw;
            }
        }

        /// <summary>
        /// Adapts an Action to the Func overload by returning null.
        /// </summary>
        public void RunGuarded(Action scriptingCode, string context = null) => RunGuarded(() =>
        {
            scriptingCode();
            return (object) null;
        }, context);

        public T WrapWithGuard<T>(T rule) => RuleWrapping.WrapRule(this, rule);

        public void LoadAssembly(Type type) => _python.Runtime.LoadAssembly(type.Assembly);

        /// <summary>
        /// Replaces __import__ in the engine's builtins, so any import statement run afterwards by
        /// this engine throws InvalidOperationException.
        /// </summary>
        public void DisableImport()
        {
            Python.GetBuiltinModule(_python).SetVariable("__import__", new ImportDelegate(DenyImport));
        }

        private delegate object ImportDelegate(CodeContext context, string moduleName,
            PythonDictionary globals, PythonDictionary locals, PythonTuple tuple);

        private object DenyImport(CodeContext context, string moduleName,
            PythonDictionary globals, PythonDictionary locals, PythonTuple tuple)
            => throw new InvalidOperationException("Importing code is not supported.");

        public void RegisterGlobal(string name, object obj)
        {
            _scope.SetVariable(name, obj);
        }

        /// <summary>
        /// Besides registering now, re-registers the same object after every
        /// ScriptVersionChangeCompleted event, looking up the ScriptingService registered at that
        /// moment rather than using this instance.
        /// </summary>
        public void RegisterPersistentGlobal(string name, object obj, IListenerOwner owner)
        {
            RegisterGlobal(name, obj);
            Services.Get<EventSystem>().ListenTo<GameSetupService>(EventSelector.AllThings(),
                GameSetupService.Events.ScriptVersionChangeCompleted, owner, () =>
                {
                    Services.Get<ScriptingService>().RegisterGlobal(name, obj);
                });
        }

        /// <summary>
        /// Core rules from FeedRules by snake-case name; GetDefinedRule checks these before the
        /// scope.
        /// </summary>
        private Dictionary<string, object> _knownRulesByName = new Dictionary<string, object>();

        /// <summary>
        /// Collects public and non-public static methods carrying Expose, binds each to the
        /// delegate type MethodTypes reports, and stores it under its ToSnake name both here and as
        /// a scope global; a later method with the same name overwrites the earlier one.
        /// </summary>
        public void FeedRules(Type staticClass)
        {
            var boundRulesInClass = staticClass.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetCustomAttribute<Attributes.Expose>() != null);
            foreach (var boundRule in boundRulesInClass)
            {
                Type ruleDelegateType = MethodTypes.GetDelegateTypeForMethod(boundRule);
                try
                {
                    object ruleDelegate = Delegate.CreateDelegate(ruleDelegateType, boundRule);
                    string ruleName = PythonifyName(boundRule.Name);
                    _knownRulesByName[ruleName] = ruleDelegate;
                    _scope.SetVariable(ruleName, ruleDelegate);
                }
                catch (ArgumentException)
                {
                    throw new InvalidCastException($"Method {boundRule.Name} of {staticClass} " +
                                                   $"does not match delegate type {ruleDelegateType}.");
                }
            }
        }

        /// <summary>
        /// "Foo(3)" is run as a command and its result converted to T; anything else, e.g. "foo",
        /// is looked up as a defined rule.
        /// </summary>
        public T ResolveRuleExpression<T>(string expression)
        {
            var matchInvocation = RInstantiatedRule.Match(expression);
            if (matchInvocation.Success)
            {
                var instance = RunCommand(matchInvocation.Value);
                return ResolveToDelegate<T>(instance);
            }

            return GetDefinedRule<T>(expression);
        }

        /// <summary>
        /// Lookup order: core rules first, which must already be a T, then scope variables
        /// converted by GetVariable&lt;T&gt;; a name in neither throws KeyNotFoundException.
        /// </summary>
        public T GetDefinedRule<T>(string name)
        {
            _knownRulesByName.TryGetValue(name, out object ruleObject);
            if (ruleObject != null)
            {
                if (!(ruleObject is T))
                    throw new InvalidOperationException($"Rule '{name}' doesn't match type {typeof(T).Name}.");
                return (T) ruleObject;
            }
            if (_scope.ContainsVariable(name))
            {
                return _scope.GetVariable<T>(name);
            }
            throw new KeyNotFoundException($"Rule '{name}' is not defined in the core or in any Python module.");
        }

        /// <summary>
        /// Lazy: scope names are read only as the caller enumerates.
        /// </summary>
        public IEnumerable<string> GetVariablesWithPrefix(string prefix)
        {
            foreach (var memberName in _scope.GetVariableNames())
            {
                if (memberName.StartsWith(prefix))
                    yield return memberName;
            }
        }

        public object GetRuleObject(string name)
        {
            return _scope.ContainsVariable(name) ? _scope.GetVariable(name) : null;
        }

        public T GetMethodOf<T>(object obj, string ruleName)
        {
            return (T)GetMethodOf(obj, ruleName, typeof(T));
        }

        /// <summary>
        /// Returns null when the object has no such member; otherwise the member is converted to
        /// ruleType by ResolveToDelegate.
        /// </summary>
        public object GetMethodOf(object obj, string ruleName, Type ruleType)
        {
            if (!_python.Operations.TryGetMember(obj, ruleName, out object found))
                return null;
            return ResolveToDelegate(found, ruleType);
        }

        public IReadOnlyDictionary<string, T> GetMethodsWithPrefix<T>(object obj, string prefix)
        {
            return GetMethodsWithPrefix(obj, prefix, typeof(T))
                .ToDictionary(kvp => kvp.Key, kvp => (T)kvp.Value);
        }

        /// <summary>
        /// Keys are the Python member names as found; a matching member that cannot be converted to
        /// ruleType makes ConvertTo throw.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetMethodsWithPrefix(object obj, string prefix, Type ruleType)
        {
            var mems = new Dictionary<string, object>();
            foreach (var memberName in _python.Operations.GetMemberNames(obj))
            {
                if (!memberName.StartsWith(prefix))
                    continue;
                if (_python.Operations.TryGetMember(obj, memberName, out object found))
                {
                    mems[memberName] = ResolveToDelegate(found, ruleType);
                }
            }
            return mems;
        }

        public T GetPropertyOf<T>(object obj, string prop) => (T) GetPropertyOf(obj, prop);

        public object GetPropertyOf(object obj, string prop) =>
            _python.Operations.TryGetMember(obj, prop, out object found) ? found : null;

        public bool HasMember(object obj, string prop) => _python.Operations.TryGetMember(obj, prop, out _);

        public void SetMember(object obj, string prop, object value) => _python.Operations.SetMember(obj, prop, value);

        public string GetClassName(object pythonClass) => GetPropertyOf<string>(pythonClass, "__name__");

        /// <summary>
        /// Lookup and call run inside RunGuarded, so Python errors raised by the class constructor
        /// become ScriptingException; a missing class gives its own message.
        /// </summary>
        public object InstantiateClass(string className, params object[] args)
        {
            return RunGuarded(() =>
            {
                object pyClass = null;
                try
                {
                    pyClass = _scope.GetVariable<object>(className);
                }
                catch (MissingMemberException)
                {
                    throw new ScriptingException($"Required class '{className}' is not defined in the scripts.");
                }

                return _python.Operations.Invoke(pyClass, args);
            });
        }

        /// <summary>
        /// Delegates construction to the script-defined function "instantiate", passing the class,
        /// positional args and keyword args; both names must exist in the scope.
        /// </summary>
        public object InstantiateClass(string className, object[] args, Dictionary<string, object> kwArgs)
        {
            return RunGuarded(() =>
            {
                object instantiate = _scope.GetVariable<object>("instantiate");
                object pyClass = _scope.GetVariable<object>(className);
                return _python.Operations.Invoke(instantiate, pyClass, args, kwArgs);
            });
        }

        /// <summary>
        /// For each public instance field of TAccess, looks up the snake-case method of the same
        /// name on pythonObject, converts it to the field's type, wraps it with RuleWrapping and
        /// stores it. A missing method throws ParseException unless the field has OptionalRule, in
        /// which case the field keeps its current value.
        /// </summary>
        public TAccess SetupMethodAccess<TAccess>(TAccess accessObject, object pythonObject)
        {
            foreach (var field in typeof(TAccess).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type ruleType = field.FieldType;
                string ruleName = field.Name.ToSnake();

                object foundRule = GetMethodOf(pythonObject, ruleName, ruleType);
                if (foundRule == null)
                {
                    if (field.GetCustomAttribute<OptionalRuleAttribute>() == null)
                        throw new Dorsadex.Exceptions.ParseException($"Rule '{ruleName}' is mandatory.");
                    continue;
                }
                field.SetValue(accessObject, RuleWrapping.WrapUnknownRule(this, foundRule, ruleType));
            }
            return accessObject;
        }

        /// <summary>
        /// Uses the engine's ExceptionOperations to render the exception as a Python-style
        /// traceback.
        /// </summary>
        public string GetPythonTraceback(Exception e)
        {
            var eo = _python.GetService<ExceptionOperations>();
            return eo.FormatException(e);
        }
        
        private static string PythonifyName(string cSharpName) => cSharpName.ToSnake();
        private static string DepythonifyName(string pyName) => pyName.ToUpperCamel();

        /// <summary>
        /// Returns obj as is when it already is a T; otherwise asks the engine to convert it, e.g.
        /// a Python function to a delegate type.
        /// </summary>
        public T ResolveToDelegate<T>(object obj)
        {
            if (obj is T asT)
                return asT;
            return _python.Operations.ConvertTo<T>(obj);
        }

        public object ResolveToDelegate(object obj, Type type)
        {
            if (type.IsInstanceOfType(obj))
                return obj;
            return _python.Operations.ConvertTo(obj, type);
        }

        /// <summary>
        /// The "coerce_list" lookup runs outside the guard, so a missing rule throws
        /// KeyNotFoundException; only the call itself is guarded.
        /// </summary>
        public object CoerceList(IList<object> list, Type elementType)
        {
            var coerceFn = GetDefinedRule<Func<IList<object>, Type, object>>("coerce_list");
            return RunGuarded(() => coerceFn(list, elementType));
        }

        /// <summary>
        /// Accepts a class name string or a class object with __name__;
        /// InstantiationToExpression("Foo", 1, "a") gives Foo(1,"a"), with arguments joined by a
        /// bare comma.
        /// </summary>
        public string InstantiationToExpression(object pyClass, params object[] parameters)
        {
            string className = null;
            if (pyClass is string str)
                className = str;
            else
                className = GetPropertyOf<string>(pyClass, "__name__");
            if (className == null)
                throw new InvalidOperationException($"Unable to determine the class name from '{pyClass}'.");
            string paramsStr = FormattedParameterList(parameters);
            return $"{className}({paramsStr})";
        }

        /// <summary>
        /// Requires a bound method whose __self__ provides loadable_expression. With self
        /// expression "planet(3)", method "on_tick" and parameter 2, the result is
        /// "(planet(3)).on_tick(2)"; the parentheses make the self expression evaluate before the
        /// member access.
        /// </summary>
        public string ResolveMethodToExpression(object pyMethod, object[] parameters = null)
        {
            parameters = parameters ?? new object[] { };
            object self = GetPropertyOf(pyMethod, "__self__");
            object fn = GetPropertyOf(pyMethod, "__func__");
            if (self == null || fn == null)
                throw new ArgumentException("Expected a bound method.");
            string fnName = GetPropertyOf<string>(fn, "__name__");
            var restorableExpression = GetMethodOf<Func<string>>(self, "loadable_expression");
            if (restorableExpression == null)
                throw new ArgumentException($"Object '{self}' cannot post messages" +
                                            $" - it is not restorable after a game is loaded.");
            string selfExpression = RunGuarded(restorableExpression);
            string paramsStr = FormattedParameterList(parameters);

            return $"({selfExpression}).{fnName}({paramsStr})";
        }

        private string FormattedParameterList(object[] parameters) =>
            parameters.Select(FormattedParam).JoinToString(",");

        /// <summary>
        /// Strings are quoted with backslashes and quotes escaped, so a"b becomes "a\"b"; numbers
        /// use the invariant culture, so 1.5f is always written 1.5; bools become True or False.
        /// Anything else, including null and long, throws.
        /// </summary>
        private string FormattedParam(object param)
        {
            switch (param)
            {
                case string strParam:
                    return $"\"{strParam.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
                case float floatParam:
                    return $"{floatParam.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                case int intParam:
                    return $"{intParam.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                case double doubleParam:
                    return $"{doubleParam.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                case bool intParam:
                    return intParam ? "True" : "False";
                default:
                    throw new InvalidOperationException("Activate() parameters have to be primitives.");
            }
        }
    }
}
