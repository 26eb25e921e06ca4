using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IronPython.Runtime;
using Meve.Extensions;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Method = IronPython.Runtime.Method;


namespace Slipways.Main.Scripts {
  public static class ScriptHelpers {
    // converts a python object into a C# object of a requested type, and put it into the matching field in the C# object
    public static T FillFieldsFromPythonDict<T>(this T settingsObject, IDictionary<object, object> pythonDict,
                                                bool ignoreMissingFields = false,
                                                IEnumerable<string> skippedFields = null,
                                                Dictionary<string, string> fieldMap = null,
                                                Dictionary<string, Func<object, object>> conversions = null) {
      var skipped = skippedFields?.ToSet() ?? new HashSet<string>();
      var type = settingsObject.GetType();

      foreach (var kv in pythonDict) {
        var pyName = kv.Key.ToString();
        var pyNameConverted = IdentifierStyles.ToUpperCamel(pyName);
        // A mapped name is used verbatim, without UpperCamel conversion.
        if (fieldMap?.ContainsKey(pyName) == true) {
          pyName = fieldMap[pyName];
          pyNameConverted = pyName;
        }

        // Both the raw and the converted name are checked, so skippedFields may list either form.
        if (skipped.Contains(pyName) || skipped.Contains(pyNameConverted))
          continue;

        var field = type.GetField(pyName, BindingFlags.Instance | BindingFlags.Public);
        var property = type.GetProperty(pyNameConverted, BindingFlags.Instance | BindingFlags.Public);

        if (field == null && property == null) {
          if (ignoreMissingFields)
            continue;
          else
            throw new InvalidOperationException($"Unrecognized setting key: '{pyName}'.");
        } else {
          var convertedType = field?.FieldType ?? property.PropertyType;
          var value = kv.Value;

          // Custom conversions are keyed by the mapped name and run before the list and number
          // handling below.
          if (conversions?.ContainsKey(pyName) == true)
              value = conversions[pyName](value);

          // it's a list
          if (value is IList<object> pyList) {
            // A target that can take IList<object> as is keeps the python list; otherwise it must
            // have exactly one generic argument, which is used as the element type.
            if (!convertedType.IsAssignableFrom(typeof(IList<object>))) {
              // deserialize a typed list from the python list
              if (convertedType.GetGenericArguments().Length != 1)
                throw new InvalidOperationException($"Settings '{pyName}' cannot accept a list.");
              var selector = convertedType.GetGenericArguments()[0];

              value = G.Scripting.CoerceList(pyList, selector);
            }
          }

          // it's a single value -> python returns int/double, we need conversion
          else {
            // Python numbers arrive as int or double and must be cast explicitly, since reflection
            // SetValue does not convert them to float.
            if (value is double dbl && (convertedType == typeof(float) || convertedType == typeof(float?)))
              value = (float)dbl;
            else if (value is int i && (convertedType == typeof(float) || convertedType == typeof(float?)))
              value = (float)i;
            else if (value is LocalizedString lstr && convertedType == typeof(string))
              value = lstr.ToString();
            else if (value is PythonFunction || value is Method) {
              // Script functions become delegates of the target type, then Func/Action ones are
              // wrapped so script errors are guarded.
              value = G.Scripting.ResolveToDelegate(value, convertedType);
              if (convertedType.Name.StartsWith("Func") || convertedType.Name.StartsWith("Action"))
                value = RuleWrapping.WrapUnknownRule(G.Scripting, value, convertedType);
            }
          }

          // If both a field and a property match, both are set.
          field?.SetValue(settingsObject, value);
          property?.SetValue(settingsObject, value);
        }
      }

      return settingsObject;
    }

    /// <summary>
    /// Builds a conversion that turns a python list of dicts into a List&lt;T&gt; using the given
    /// converter per element.
    /// </summary>
    public static Func<object, object> NestedListConversion<T>(Func<IDictionary<object, object>, T> converter) {
      return (object o) => ((System.Collections.IList)o).Cast<IDictionary<object,object>>().Select(converter).ToList();
    }

    public static float ToFloat(object pyNumber) {
        switch (pyNumber) {
            case int i: return (float)i;
            case double d: return (float)d;
            case float f: return f;
            // A null pyNumber would throw a NullReferenceException here rather than this
            // ArgumentException.
            default: throw new ArgumentException($"Cannot convert {pyNumber.GetType()} to float.");
        }
    }
  }
}
