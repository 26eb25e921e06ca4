using System.Collections.Generic;
using Meve.Worlds.Models;
using static Slipways.Toplevel.Persistent.PersistenceHelpers;

namespace Slipways.Toplevel.Persistent;

/// <summary>
/// Keeps a set of registered models that can be serialized together into a string
/// and later restored into this model's world.
/// Only models can be registered.
/// </summary>
public class Keepsakes : Model
{
	/// <summary>
	/// A set, so registering the same model twice stores it once.
	/// </summary>
	private HashSet<IModel> _savedModels = new();

	public void Register(IModel model)
	{
		_savedModels.Add(model);
	}

	/// <summary>
	/// Serializes the registered models into a string and returns it.
	/// </summary>
	public string SaveAll()
	{
		// Uses the shared persister, so all keepsakes share one settings instance.
		return GetPersister().StashObjects(World, _savedModels);
	}

	/// <summary>
	/// Restores the models stored in the given string into "World".
	/// </summary>
	public void RestoreAll(string storedString)
	{
		// Restored models are added to this model's world, not a fresh one.
		GetPersister().UnstashInto(World, storedString);
	}
}
