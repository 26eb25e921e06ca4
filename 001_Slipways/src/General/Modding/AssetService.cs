/*
 * Keeps an index of assets that mod asset bundles supply and answers asset lookups from that index
 * first, falling back to the game's own Resources folder. LoadBundle opens a bundle, works out
 * each asset's kind from the prefix of its file name, and records it by kind and name; it also
 * records which keys each bundle added, so that UnloadBundle can take them back out. Lookups
 * (structure prefabs, sprites, sounds, generic FindBundledOrLoadResource) all go through
 * FindIndexed. UnloadEverything is registered with ScenePurge in OnInitialize.
 * PerformInitialization only sees TMP sprite assets from bundles loaded before it runs.
 */
using Meve.Collections;
using Meve.Worlds.Services;
using Slipways.General.Modding.API;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.Main.Things.Structures.Views;
using Slipways.Rendering;
using Slipways.Rendering.Generators;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Views;
using Meve.Utilities;
using System.Text.RegularExpressions;
using Slipways.Main.Things.Structures;
using Slipways.Main;
using TMPro;
using System.Collections;
using Meve.Extensions;
using UnityEngine;

namespace Slipways.General.Modding
{
    public class AssetService : Service
    {
        /// <summary>
        /// The "{1}" marker is filled by string.Replace, not string.Format, so no "{0}" argument is
        /// needed.
        /// </summary>
        const string
            StructureVisualBasePath = "Main/Structures/Structure{1}"
            ;

        /// <summary>
        /// Group 2 is the last path segment up to its first dot, e.g. "assets/mod/sprite_ship.png"
        /// gives "sprite_ship".
        /// </summary>
        static readonly Regex RBaseName = new Regex("(/|^)([^./]*)(\\..*)$");

        /// <summary>
        /// One item an asset contributes to the index; a sprite sheet yields one per sprite.
        /// </summary>
        private struct IndexEntry
        {
            public AssetKind kind;
            public string name;
            public UnityEngine.Object asset;

            /// <summary>
            /// Lets LoadBundle unpack entries as (kind, name, asset) in its foreach.
            /// </summary>
            public void Deconstruct(out AssetKind oKind, out string oName, out UnityEngine.Object oAsset)
            {
                oKind = kind;
                oName = name;
                oAsset = asset;
            }
        }

        /// <summary>
        /// Keyed by BundleSource.Path; a path already present is not loaded again.
        /// </summary>
        private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Per kind, maps index name to asset; a later bundle with the same kind and name
        /// overwrites the earlier entry.
        /// </summary>
        private Dictionary<AssetKind, Dictionary<string, object>> _indexedAssets = new Dictionary<AssetKind, Dictionary<string, object>>();
        /// <summary>
        /// The (kind, name) keys each bundle added, used by UnloadBundle to remove exactly those
        /// entries.
        /// </summary>
        private MultiMap<string, (AssetKind, string)> _assetsByBundle = new MultiMap<string, (AssetKind, string)>();

        public override void OnInitialize()
        {
            ScenePurge.Register(UnloadEverything);
        }

        public void LoadBundle(BundleSource ub)
        {
            UnityEngine.Debug.Log("Loading asset bundle " + ub.Path + "...");
            string fullPath = ub.Path;

            if (_loadedBundles.ContainsKey(fullPath))
            {
                return;
            }

            UnityEngine.AssetBundle result;

            using (Stream stream = ub.OpenFile())
            {
                result = AssetBundle.LoadFromStream(stream);
            }

            // A null bundle is a failure and throws before anything is recorded, so no state is
            // left half-filled.
            if (result == null)
            {
                throw new IOException("Unable to read bundle from '" + fullPath + "': Unity failed to read the bundle, maybe duplicate files with other mod?");
            }

            result.name = ub.Path;
            _loadedBundles[fullPath] = result;

            foreach (string loadableAssetPath in result.GetAllAssetNames())
            {
                // Assets whose name matches no known prefix are skipped without being loaded.
                AssetKind? detectedKind = DetermineKindFromPath(loadableAssetPath);

                if (detectedKind != null)
                {
                    UnityEngine.Object loadedAsset = result.LoadAsset(loadableAssetPath);
                    
                    foreach (var (kind, name, asset) in AssetContents(result, detectedKind.Value, loadedAsset, loadableAssetPath))
                    {
                        if (!_indexedAssets.ContainsKey(kind))
                        {
                            _indexedAssets[kind] = new Dictionary<string, object>();
                        }

                        _indexedAssets[kind][name] = asset;
                        _assetsByBundle.Add(fullPath, (kind, name));
                    }
                }
            }

            UnityEngine.Debug.Log($"Loaded successfully, {_assetsByBundle.GetValues(fullPath, true).Count} new assets.");
        }

        /// <summary>
        /// Index entries are removed before Unload(true), which also destroys the objects loaded
        /// from the bundle.
        /// </summary>
        public void UnloadBundle(BundleSource ub)
        {
            foreach (var entry in _assetsByBundle[ub.Path])
            {
                var (kind, name) = entry;
                _indexedAssets[kind].Remove(name);
            }

            _assetsByBundle.RemoveAll(ub.Path);
            _loadedBundles[ub.Path].Unload(true);
            _loadedBundles.Remove(ub.Path);
        }

        public void UnloadEverything()
        {
            // Copied to an array before the loop so unloading cannot disturb the collection being
            // iterated.
            foreach (var bundle in _loadedBundles.Values.ToArray())
            {
                bundle.Unload(true);
            }

            _loadedBundles.Clear();
            _indexedAssets.Clear();
        }

        /// <summary>
        /// This overload calls kind.ModelID(), so kind must not be null here.
        /// </summary>
        public SWStructureVisual InstantiateStructureVisual(StructureKind kind, Transform parent, Meve.Worlds.Models.IModel onBehalfOf = null)
        {
            return InstantiateStructureVisual(kind, kind.ModelID(), parent, onBehalfOf);
        }

        public SWStructureVisual InstantiateStructureVisual(StructureKind kind, string id, Transform parent, Meve.Worlds.Models.IModel onBehalfOf = null)
        {
            // Lookup order is bundled prefab by raw id, then Resources "Main/Structures/Structure"
            // plus the upper-camel id, then the "Unknown" prefab with a warning.
            string capsIdentifier = IdentifierStyles.ToUpperCamel(id);
            UnityEngine.GameObject prefab = FindIndexed<UnityEngine.GameObject>(AssetKind.StructureVisual, id);

            if (prefab == null)
            {
                prefab = Resources.Load<UnityEngine.GameObject>(StructureVisualBasePath.Replace("{1}", capsIdentifier));
            }

            if (prefab == null)
            {
                UnityEngine.Debug.LogWarning("Structure type " + id + " does not have a corresponding prefab.");
                prefab = Resources.Load<UnityEngine.GameObject>(StructureVisualBasePath.Replace("{1}", "Unknown"));
            }

            // Instantiated with worldPositionStays false and then zeroed, so the model sits at the
            // parent's origin.
            UnityEngine.GameObject result = UnityEngine.Object.Instantiate(prefab, parent, false);
            result.name = capsIdentifier + "Model";
            result.transform.localPosition = UnityEngine.Vector3.zero;

            // Only views implementing IAdaptableStructureVisuals are adapted, and only when a kind
            // was given.
            if (result.GetComponent<Meve.Worlds.Views.IView>() is IAdaptableStructureVisuals vis && kind is not null)
            {
                vis.AdaptVisuals(Services.Get<Meve.Worlds.World>(), kind, onBehalfOf);
            }

            // Returns the first SWStructureVisual found on the instance or its children, or null
            // if there is none.
            return result.GetComponentInChildren<SWStructureVisual>();
        }

        public UnityEngine.Sprite GetStructureIcon(StructureKind kind)
        {
            // Bundled key example: a file "sprite_structure_mine.png" is indexed as
            // "structure_mine", matching "structure_" + ID for ID "mine".
            string typeBasedPath = "Main/Structures/Icons/Sprite_Structure_" + IdentifierStyles.ToUpperCamel(kind.ID);
            return GetSprite("structure_" + kind.ID, typeBasedPath) ?? Resources.Load<UnityEngine.Sprite>("Main/Structures/Icons/Sprite_Structure_Unknown");
        }

        public UnityEngine.Sprite GetSprite(string spriteName, string resourceFallbackPath)
        {
            return GetBundledIcon(spriteName) ?? Resources.Load<UnityEngine.Sprite>(resourceFallbackPath);
        }

        public UnityEngine.Sprite GetBundledIcon(string iconName)
        {
            return FindIndexed<UnityEngine.Sprite>(AssetKind.Sprite, iconName);
        }

        public UnityEngine.AudioClip GetSound(string soundName)
        {
            return FindIndexed<UnityEngine.AudioClip>(AssetKind.Sound, soundName);
        }

        public void HandleScriptedView(Meve.Worlds.Models.IModel model, UnityEngine.GameObject gob)
        {
            // Objects without an SWDynamicView get no scripted view host.
            if (gob.GetComponent<SWDynamicView>() is not SWDynamicView component)
            {
                return;
            }

            VScriptedViewHost.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), model, component);
        }

        public void PerformInitialization()
        {
            TMP_SpriteAsset rootAsset = Services.Get<CommonAssetsService>().rootTMPSpriteAsset;
            AugmentRootTMPSpriteAsset(rootAsset);
        }

        private void AugmentRootTMPSpriteAsset(TMP_SpriteAsset rootAsset)
        {
            // Collects index names only for the log line; modNames stays null when no TMP sprite
            // asset was bundled.
            string modNames = _indexedAssets.GetOrDefault(AssetKind.TMPSpriteAsset)?.Keys.Select((string name) => $"  {name}").JoinToString("\n");
            if (modNames != null)
            {
                UnityEngine.Debug.Log("Utilizing bundled TMP sprite assets:\n" + modNames);
            }

            IEnumerable<object> assets = (_indexedAssets.GetOrDefault(AssetKind.TMPSpriteAsset)?.Values) ?? Enumerable.Empty<object>();
            // Replaces the root asset's fallback list outright, so it becomes empty when no
            // bundled TMP sprite assets are indexed.
            rootAsset.fallbackSpriteAssets = assets.Cast<TMP_SpriteAsset>().ToList();
        }

        /// <summary>
        /// Returns null when the kind or name is missing, or when the stored object is not a T; the
        /// latter also logs a warning.
        /// </summary>
        private T FindIndexed<T>(AssetKind kind, string name) where T : class
        {
            object v = _indexedAssets.GetOrDefault(kind)?.GetOrDefault(name);

            if (v == null)
            {
                return null;
            }

            try
            {
                return (T)v;
            }
            catch (InvalidCastException)
            {
                UnityEngine.Debug.LogWarning($"Modded asset '{kind}:{name}' was of the wrong type: {v.GetType().Name} instead of {typeof(T).Name}");
                return null;
            }
        }

        /// <summary>
        /// A bundled asset wins; otherwise Resources.Load decides the result.
        /// </summary>
        public T FindBundledOrLoadResource<T>(AssetKind kind, string bundleName, string resourcePath)
            where T : UnityEngine.Object
        {
            T a = FindIndexed<T>(kind, bundleName);
            if (a != null) return a;

            return UnityEngine.Resources.Load<T>(resourcePath);
        }

        private static IEnumerable<IndexEntry> AssetContents(AssetBundle bundle, AssetKind detectedKind, UnityEngine.Object loadedAsset, string assetPath)
        {
            // Sprite sheets are split into their individual sprites; every other kind is indexed
            // as one asset.
            if (detectedKind == AssetKind.SpriteSheet) return IndexSpritesheet(bundle, assetPath);
            else return IndexSelf(detectedKind, loadedAsset, assetPath);
        }

        private static IEnumerable<IndexEntry> IndexSelf(AssetKind detectedKind, UnityEngine.Object loadedAsset, string assetPath)
        {
            string name = AssetIndexName(assetPath);

            if (name == null)
            {
                UnityEngine.Debug.LogWarning("Unindexable asset found in bundle: " + assetPath);
            }
            else
            {
                yield return new IndexEntry()
                {
                    asset = loadedAsset,
                    kind = detectedKind,
                    name = name
                };
            }
        }

        private static IEnumerable<IndexEntry> IndexSpritesheet(AssetBundle bundle, string assetPath)
        {
            // Sprites from a sheet keep their own names, which AssetBaseName does not lowercase.
            Sprite[] sprites = bundle.LoadAssetWithSubAssets<Sprite>(assetPath);

            foreach (Sprite sprite in sprites)
            {
                yield return new IndexEntry()
                {
                    asset = sprite,
                    kind = AssetKind.Sprite,
                    name = sprite.name
                };
            }
        }

        private static AssetKind? DetermineKindFromPath(string assetPath)
        {
            // The first Mapping entry whose key prefixes the lowercased base name wins.
            string name = AssetBaseName(assetPath);

            foreach (var kv in RecognizedAssetKind.Mapping)
            {
                if (name.StartsWith(kv.Key))
                {
                    return kv.Value;
                }
            }

            return null;
        }

        private static string AssetBaseName(string assetPath)
        {
            var match = RBaseName.Match(assetPath);

            if (!match.Success)
            {
                throw new ArgumentException("Unable to extract base asset name from '" + assetPath + "'.");
            }

            return match.Groups[2].ToString().ToLowerInvariant();
        }

        private static string AssetIndexName(string assetPath)
        {
            string name = AssetBaseName(assetPath);
            // The index name is everything after the first underscore, e.g. "sound_alarm_long"
            // gives "alarm_long"; with no underscore the asset is not indexed.
            int sep = name.IndexOf('_');

            if (sep < 0)
            {
                return null;
            }

            return name.Substring(sep + 1);
        }
    }
}
