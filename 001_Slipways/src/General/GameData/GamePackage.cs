/*
 * Loads a package by running its "<id>.pkg.py" script in a private scripting scope and then
 * reading variables from that scope. The "name" variable becomes the package name. The "contents"
 * list, filtered by the active variants, becomes PackagedFile entries, and their data sources,
 * scripts and bundles are exposed as flattened sequences. Starting conditions and mutators are
 * read from the same scope on demand, through the same filtering. Each mutator entry is evaluated
 * as a script command and must yield a dictionary. Packages compare equal by ID alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Microsoft.Scripting.Hosting;
using Slipways.General.GameData.Files;
using Slipways.General.Modding;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Scripts;
using Dorsadex;

namespace Slipways.General.GameData
{
	public class GamePackage
	{
		public IFileResolver Resolver { get; }
		public string PackageID { get; }
		public string DirectoryPath { get; }
		public string PackageFilePath { get; }
		private ScriptingService _scripting;
		public List<PackagedFile> Contents { get; private set; }

		private ScriptScope Scope { get; }
		public string Name { get; private set; }
		
		internal PackageHooks Hooks { get; set; }

		public GamePackage(ScriptingService scripting, IFileResolver resolver, string packageID, IEnumerable<string> activatedVariants)
		{
			Resolver = resolver;
			PackageID = packageID;
			// The ID is a path without an extension; for example "core/base" gives the script
			// "core/base.pkg.py", and that script's directory anchors relative paths in
			// ResolvePath.
			PackageFilePath = packageID + ".pkg.py";
			DirectoryPath = System.IO.Path.GetDirectoryName(PackageFilePath);
			_scripting = scripting;

			var script = FileResolvers.Script(resolver, PackageFilePath);
			// The scope is kept because every variable read below goes through it.
			Scope = scripting.RunInPrivateScope(script, PackageFiltering.Filters.FilterFunctions());
			ParseScope(Scope, activatedVariants.ToArray());
		}

		/// <summary>
		/// These sequences are rebuilt from the current Contents each time they are enumerated.
		/// </summary>
		public IEnumerable<IDataSource> DataSources => Contents.SelectMany(file => file.Data());
		public IEnumerable<Script> Scripts => Contents.SelectMany(file => file.Scripts());
		public IEnumerable<BundleSource> Bundles => Contents.SelectMany(file => file.Bundles());

		public IEnumerable<T> GetListVariable<T>(string variableName)
		{
			if (!Scope.ContainsVariable(variableName))
			{
				return Enumerable.Empty<T>();
			}

			// Items that are not of type T are dropped silently rather than causing an error.
			return Scope.GetVariable<IEnumerable<object>>(variableName).OfType<T>();
		}

		public T GetVariableOr<T>(string variableName, T defaultValue = default(T))
		{
			var (value, has) = GetVariable<T>(variableName);
			if (!has)
			{
				return defaultValue;
			}

			return value;
		}
		
		/// <summary>
		/// The flag separates a missing variable from one whose value happens to be the default.
		/// </summary>
		public (T value, bool has) GetVariable<T>(string variableName)
		{
			if (!Scope.ContainsVariable(variableName))
			{
				return (default(T), false);
			}

			return (Scope.GetVariable<T>(variableName), true);
		}
		
		public IEnumerable<string> GetStartingConditions(IReadOnlyCollection<string> enabledVariants)
		{
			return PackageFiltering.ReadPackageList(this, enabledVariants, "starting_conditions");
		}

		public IEnumerable<MutatorSpec> GetMutators(IReadOnlyCollection<string> enabledVariants)
		{
			var list = PackageFiltering.ReadPackageList(this, enabledVariants, "mutators");
			foreach (var spec in list)
			{
				// Each entry is run as a script command. A dictionary result becomes a
				// MutatorSpec, and any other result throws during enumeration.
				var result = G.Scripting.RunCommand(spec);
				if (result is IDictionary<object, object> dict)
				{
					var mutatorSpec = MutatorSpec.From(dict);
					yield return mutatorSpec;
				}
				else
				{
					throw new ArgumentException($"Mutator spec '{spec}' return a {result.GetType()}, expected a dict.");
				}
			}
		}

		private void ParseScope(ScriptScope scope, string[] activeVariants)
		{
			// Unlike the helper methods above, this read does not check whether the variable
			// exists first.
			Name = scope.GetVariable<string>("name");

			var files = PackageFiltering.ReadPackageList(this, activeVariants, "contents");
			// ToList builds the files once, so later reads of DataSources, Scripts and Bundles
			// reuse the same PackagedFile objects.
			Contents = files.Select(entry => new PackagedFile(this, entry)).ToList();
		}

		public string ResolvePath(string packageRelativePath)
		{
			// A leading "/" makes the path relative to the root: "/data/x.csv" becomes
			// "data/x.csv". Any other path is joined to the package directory.
			if (packageRelativePath.StartsWith("/"))
			{
				return packageRelativePath.Substring(1);
			}
			
			return System.IO.Path.Combine(DirectoryPath, packageRelativePath);
		}

		protected bool Equals(GamePackage other)
		{
			return PackageID == other.PackageID;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != this.GetType()) return false;
			return Equals((GamePackage) obj);
		}

		public override int GetHashCode()
		{
			// The hash uses only PackageID, matching Equals; a null ID hashes to 0.
			return PackageID?.GetHashCode() ?? 0;
		}
	}
}
