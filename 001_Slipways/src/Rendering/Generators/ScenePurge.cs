using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Rendering.Generators;

/// <summary>
/// There's no good place to purge things we create.
/// So register them with this so they can be purged when the scene GCs.
/// </summary>
public class ScenePurge
{
    /// <summary>
    /// Static state shared by every caller until Purge runs.
    /// </summary>
    static HashSet<Object>  s_registeredObjects =     [];
    static List<Action>     s_cleanupFns = [];

    public static void Register (Object obj) => s_registeredObjects.Add(obj);
    public static void Register (IEnumerable<Object> objects) => s_registeredObjects.UnionWith(objects);
    public static void Register (params Object[] objects) => Register((IEnumerable<Object>)objects);
    public static void Register (Action cleanupFunction) => s_cleanupFns.Add(cleanupFunction);

    public static void Purge ()
    {
        // The set is swapped before destroying, so any objects registered during the purge go into
        // the new set.
        var oldRegisteredObjects = s_registeredObjects;
        s_registeredObjects = [];
        foreach (var obj in oldRegisteredObjects) Object.Destroy(obj);

        // Cleanup actions run after the swap so they see the fresh set. Actions registered during
        // the loop change the list and make the enumeration throw.
        foreach (var fn in s_cleanupFns) fn();// Fn needs to talk to the new static(s)
        s_cleanupFns = [];
    }
}
