/*
 * Python dictionary and list subclasses that can be built directly from C# values. A dictionary
 * comes either from an existing key/value map or from an alternating key, value argument list, and
 * a list comes from any sequence or argument array. The static Dict and Lst helpers wrap the
 * variadic constructors for short call sites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IronPython.Runtime;
using IronPython.Runtime.Operations;
using Meve.Extensions;
using Slipways.Main.Scripts.Consoles;
using UnityEngine;

namespace Slipways.Main.Scripts.Compat
{
    /// <summary>
    /// Intended to provide Pythonic compatibility between python-defined dicts and lists and c#-defined ones.
    /// Specifically, it
    /// - bypasses StringOps encoding.
    /// </summary>
    public class ShDict : PythonDictionary
    {
        public ShDict()
        {
        }

        public ShDict(IDictionary<object, object> dictionary)
        {
            // Indexer assignment copies every entry of the source map, replacing any value already
            // held under the same key.
            foreach (var kv in dictionary)
                this[kv.Key] = kv.Value;
        }

        public ShDict(params object[] pairs)
        {
            // An odd count would leave the last key without a value, so the call fails before
            // anything is added; ("a", 1, "b") throws.
            if ((pairs.Length & 1) == 1)
                throw new ArgumentException(
                    "Mismatched key value pair list - odd length means something is incorrect.");

            // Walks the list two at a time: the even index is the key and the next index is its
            // value, so ("a", 1, "b", 2) yields a→1 and b→2.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                var key = pairs[i];
                var value = pairs[i + 1];
                // Bypass StringOps wrapping
                this.Add(key, value);
            }
        }

        public static ShDict Dict(params object[] pairs) => new ShDict(pairs);
    }

    public class ShList : PythonList
    {
        public ShList()
        {
        }

        public ShList(IEnumerable<object> collection)
        {
            foreach (var value in collection)
                Add(value);
        }

        /// <summary>
        /// The cast selects the sequence constructor instead of this array overload.
        /// </summary>
        public ShList(object[] values) : this((IEnumerable<object>) values)
        {
        }

        public static ShList Lst(params object[] elements) => new ShList(elements);
    }
}
