/*
 * Base for config objects that fill their public instance fields by reflection from a dictionary
 * keyed by field name. A GameObject value is replaced with its component when the field's type is
 * a Component.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Slipways.General.Configs {
    public abstract class Config {
        protected Config(IReadOnlyDictionary<string, object> values) {
            ConfigureFrom(values);
        }

        protected void ConfigureFrom(IReadOnlyDictionary<string, object> values) {
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                if (values.ContainsKey(f.Name)) {
                    object value = values[f.Name];
                    if (value is GameObject asGameObject && typeof(Component).IsAssignableFrom(f.FieldType)) {
                        value = asGameObject.GetComponent(f.FieldType);
                    }
                    // A value whose ToString is "null" is skipped, and the field keeps its value.
                    // A true C# null is still assigned.
                    if (value?.ToString() != "null") {
                        f.SetValue(this, value);
                    }
                } else {
                    // A missing key only logs a warning, and the field keeps its initializer
                    // value.
                    Debug.LogWarning($"{GetType().Name} config is missing a key: '{f.Name}'.");
                }
            }
        }
        
        protected T ExtractValueOfType<T>(object value) => (T)ExtractValueOfType(value, typeof(T));
        protected object ExtractValueOfType(object value, Type expectedType) {
            if (value is GameObject asGameObject && typeof(Component).IsAssignableFrom(expectedType)) {
                value = asGameObject.GetComponent(expectedType);
            }
            return value;
        }
    }
}
