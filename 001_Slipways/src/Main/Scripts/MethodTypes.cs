/*
 * Maps a reflected method's signature to the matching System.Action or System.Func delegate type,
 * so that the method can be bound as a typed delegate. GetDelegateTypeForMethod picks the open
 * generic type by count through ActionTypeWithNArgs or FuncTypeWithNArgs. It then closes that type
 * over the parameter types, with the return type appended last for Func.
 */
using System;
using System.Linq;
using System.Reflection;


namespace Slipways.Main.Scripts {
    public static class MethodTypes {
        // given a method, obtain its delegate type
        public static Type GetDelegateTypeForMethod(MethodInfo method) {
            var returnType = method.ReturnType;
            // we use System.Func<> and System.Action<> aliases for these...
            if (returnType == typeof(void)) {
                // Action()
                var argTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
                // A parameterless Action is already a closed type, so MakeGenericType is only
                // applied when there are parameters; for example, (int, string) gives
                // Action<int,string>.
                var genericType = ActionTypeWithNArgs(argTypes.Length);
                if (argTypes.Length > 0)
                    genericType = genericType.MakeGenericType(argTypes);
                return genericType;
            } else {
                // Func<>
                var types = method.GetParameters().Select(p => p.ParameterType).Append(returnType).ToArray();
                // The count includes the return type: a method taking one int and returning bool
                // gives n=2, which is Func<,>, closed as Func<int,bool>.
                return FuncTypeWithNArgs(types.Length).MakeGenericType(types);
            }
        }


        public static Type ActionTypeWithNArgs(int n) {
            if (n == 0) return typeof(Action);
            if (n == 1) return typeof(Action<>);
            if (n == 2) return typeof(Action<,>);
            if (n == 3) return typeof(Action<,,>);
            if (n == 4) return typeof(Action<,,,>);
            if (n == 5) return typeof(Action<,,,,>);
            if (n == 6) return typeof(Action<,,,,,>);
            if (n == 7) return typeof(Action<,,,,,,>);
            throw new InvalidOperationException("Methods with more than 7 arguments are not supported.");
        }

        // (returns type T for methods with return type T and with n-1 arguments)
        public static Type FuncTypeWithNArgs(int n) {
            if (n == 1) return typeof(Func<>);
            if (n == 2) return typeof(Func<,>);
            if (n == 3) return typeof(Func<,,>);
            if (n == 4) return typeof(Func<,,,>);
            if (n == 5) return typeof(Func<,,,,>);
            if (n == 6) return typeof(Func<,,,,,>);
            if (n == 7) return typeof(Func<,,,,,,>);
            if (n == 8) return typeof(Func<,,,,,,,>);
            // An n of 8 means seven parameters plus the return type, so any larger n throws, and
            // so does n below 1.
            throw new InvalidOperationException("Methods with more than 7 arguments are not supported.");
        }
    }
}
