/*
 * Unity component holding a class name plus named object parameters; the Serializable struct lets
 * those pairs be stored with it.
 */
using System;
using Slipways.General.Configs;
using Slipways.Main.Things.Planets;
using UnityEngine;
using Random = System.Random;
using Engines = Slipways.Main.Generation.PlanetEngines;

namespace Slipways.Main.Generation;

public class EngineSpec : MonoBehaviour
{
    public string className;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public ConfigValue[] parameters = Array.Empty<ConfigValue>();

    [Serializable]
    public struct ConfigValue
    {
        public string name;
        public UnityEngine.Object value;
    }
}
