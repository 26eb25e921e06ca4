/*
 * Passes config values to EngineConfig and adds no fields of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Generation.Custom;

public class CustomEngineConfig : EngineConfig
{
	public CustomEngineConfig(IReadOnlyDictionary<string, object> values) : base(values) { }
}
