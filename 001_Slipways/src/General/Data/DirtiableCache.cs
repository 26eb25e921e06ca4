/*
 * Memoizes one value per key and invalidates values through a logical clock. Every MarkDirty
 * advances the clock and stamps the changed dependency with the new time, while each cached value
 * keeps the clock reading from when it was computed. Retrieve first resolves the key's dependency
 * list, which is computed once per key and kept until Clear. It then recomputes the value only if
 * some dependency was stamped after that reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.Data
{
    public class DirtiableCache<TKey, TDirtyKey, TValue>
    {
        private int _currentTime = 1;
        private Dictionary<TDirtyKey, int> _lastChanged = new Dictionary<TDirtyKey, int>();
        private Dictionary<TKey, (int, TValue)> _cachedValues = new Dictionary<TKey, (int, TValue)>();
        private Dictionary<TKey, TDirtyKey[]> _cachedDependencies = new Dictionary<TKey, TDirtyKey[]>();

        private Func<TKey, IEnumerable<TDirtyKey>> _keyToDependenciesFn;
        private Func<TKey, TDirtyKey[], TValue> _valueUpdateFn;

        public DirtiableCache(Func<TKey, IEnumerable<TDirtyKey>> keyToDependenciesFn, Func<TKey, TDirtyKey[], TValue> valueUpdateFn)
        {
            _keyToDependenciesFn = keyToDependenciesFn;
            _valueUpdateFn = valueUpdateFn;
        }

        public TValue this[TKey key] => Retrieve(key);

        public void Clear()
        {
            _cachedDependencies.Clear();
            _cachedValues.Clear();
            _lastChanged.Clear();
            // The clock can restart at 1 because all stamps and cached values are dropped together
            // with it.
            _currentTime = 1;
        }

        public TValue Retrieve(TKey key)
        {
            var dependencies = GetDependencies(key);
            if (!_cachedValues.ContainsKey(key))
            {
                return RecalculateAndStoreInCache(key, dependencies);

            }

            var (cacheTime, cachedValue) = _cachedValues[key];

            var cacheValid = true;
            foreach (var dependency in dependencies)
            {
                // A dependency that was never marked dirty reads as 0 here, which never exceeds a
                // stored time of 1 or more.
                _lastChanged.TryGetValue(dependency, out var lastChangeTime);
                // Example: a value computed at time 1, then MarkDirty(d) moves the clock to 2 and
                // stamps d with 2; since 2 > 1, the value is recomputed and stored with time 2.
                if (lastChangeTime > cacheTime)
                {
                    cacheValid = false;
                    break;
                }
            }

            if (!cacheValid)
            {
                return RecalculateAndStoreInCache(key, dependencies);
            }

            return cachedValue;
        }

        public void MarkDirty(TDirtyKey changedEntry)
        {
            _currentTime++;
            _lastChanged[changedEntry] = _currentTime;
        }

        private TValue RecalculateAndStoreInCache(TKey key, TDirtyKey[] dependencies)
        {
            var value = _valueUpdateFn(key, dependencies);
            _cachedValues[key] = (_currentTime, value);
            return value;
        }

        private TDirtyKey[] GetDependencies(TKey key)
        {
            _cachedDependencies.TryGetValue(key, out var dependencies);
            if (dependencies == null)
            {
                dependencies = _keyToDependenciesFn(key).ToArray();
                _cachedDependencies[key] = dependencies;
            }

            return dependencies;
        }
    }
}
