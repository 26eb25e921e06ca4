/*
 * Wraps script-provided delegates so that every call goes through ScriptingService.RunGuarded.
 * WrapUnknownRule derives a private helper's name from the delegate kind and its generic argument
 * count, then fetches it from a reflection lookup table. It closes the helper over the type
 * arguments and invokes it, and WrapRule is the typed entry point on top of that. Func helpers are
 * numbered by their total type arguments, including the return type, and Action helpers by their
 * parameter count.
 */
using System;
using System.Reflection;
using Meve.Collections;
using Slipways.General;


namespace Slipways.Main.Scripts {
    public static class RuleWrapping {
        /// <summary>
        /// Resolves a helper's MethodInfo from its name among the non-public static methods;
        /// GetMethod yields null for a name with no helper.
        /// </summary>
        private static DefaultDict<string, MethodInfo> s_methods = new (name => typeof(RuleWrapping).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static));


        // the generic version is mostly a wrapper around the non-generic method
        public static T WrapRule<T>(ScriptingService srv, T rule) {
            return (T)WrapUnknownRule(srv, rule, typeof(T));
        }

        public static object WrapUnknownRule(ScriptingService srv, object rule, Type fieldType) {
            // Only a non-generic Action reaches the empty array, and that selects WrapAction0.
            var typeArgs = fieldType.IsGenericType ? fieldType.GenericTypeArguments : new Type[0];
            string methodName;

            // Dispatch is by type name: Func<int,bool> gives Wrap2 and Action<string> gives
            // WrapAction1, and any other delegate type is rejected.
            if (fieldType.Name.StartsWith("Func"))
                methodName = $"Wrap{typeArgs.Length}";
            else if (fieldType.Name.StartsWith("Action"))
                methodName = $"WrapAction{typeArgs.Length}";
            else
                throw new InvalidOperationException(
                    $"{nameof(WrapUnknownRule)}() only works with generic Func<...> and Action<...> style delegates.");

            
            var method = s_methods[methodName];
            // A Func with more than five type arguments, or an Action with more than four, has no
            // helper; Func<int,int,int,int,int,int> asks for Wrap6 and throws here.
            if (method == null)
                throw new InvalidOperationException($"{nameof(WrapUnknownRule)}() does not support {fieldType.FullName} yet.");

            object result;
            if (typeArgs.Length > 0)
                result = method.MakeGenericMethod(typeArgs).Invoke(null, new object[] {srv, rule});
            else
                result = method.Invoke(null, new object[] {srv, rule});
            return result;
        }

        
        /// <summary>
        /// Each wrapper captures srv and the original delegate and defers the guarded call until
        /// the returned delegate runs; the arguments are captured in a closure, so RunGuarded
        /// receives a parameterless call.
        /// </summary>
        static Func<TR> Wrap1<TR>(ScriptingService srv, Func<TR> original) {
            return () => srv.RunGuarded(original);
        }
        static Func<T1, TR> Wrap2<T1,TR>(ScriptingService srv, Func<T1,TR> original) {
            return (p1) => srv.RunGuarded(() => original(p1));
        }
        static Func<T1, T2, TR> Wrap3<T1,T2,TR>(ScriptingService srv, Func<T1,T2,TR> original) {
            return (p1,p2) => srv.RunGuarded(() => original(p1,p2));
        }
        static Func<T1, T2, T3, TR> Wrap4<T1,T2,T3,TR>(ScriptingService srv, Func<T1,T2,T3,TR> original) {
            return (p1,p2,p3) => srv.RunGuarded(() => original(p1,p2,p3));
        }
        static Func<T1, T2, T3, T4, TR> Wrap5<T1,T2,T3,T4,TR>(ScriptingService srv, Func<T1,T2,T3,T4,TR> original) {
            return (p1,p2,p3,p4) => srv.RunGuarded(() => original(p1,p2,p3,p4));
        }
        
        static Action WrapAction0(ScriptingService srv, Action original) {
            return () => srv.RunGuarded(original);
        }
        static Action<T1> WrapAction1<T1>(ScriptingService srv, Action<T1> original) {
            return (p1) => srv.RunGuarded(() => original(p1));
        }
        static Action<T1, T2> WrapAction2<T1,T2>(ScriptingService srv, Action<T1,T2> original) {
            return (p1,p2) => srv.RunGuarded(() => original(p1,p2));
        }
        static Action<T1, T2, T3> WrapAction3<T1,T2,T3>(ScriptingService srv, Action<T1,T2,T3> original) {
            return (p1,p2,p3) => srv.RunGuarded(() => original(p1,p2,p3));
        }
        static Action<T1, T2, T3, T4> WrapAction4<T1,T2,T3,T4>(ScriptingService srv, Action<T1,T2,T3,T4> original) {
            return (p1,p2,p3,p4) => srv.RunGuarded(() => original(p1,p2,p3,p4));
        }
    }
}
