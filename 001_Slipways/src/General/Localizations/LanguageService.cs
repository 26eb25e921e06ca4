/*
 * Builds the list of selectable languages by running every localization package script in the data
 * folder, and adds each language's font files to TextMesh Pro fallback chains so its glyphs can
 * render. AvailableLanguages triggers ScanAvailable, which reads each script's variables into a
 * Language and then calls AddFontFallbacks, which loads font files through CreateAsset. The result
 * is cached in a static list, so the scan and the fallback insertions happen once per process even
 * when several service instances exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Services;
using Microsoft.Scripting.Hosting;
using Slipways.General.Platforms;
using Slipways.Main.Scripts;
using TMPro;
using UnityEngine;

namespace Slipways.General.Localizations {
    public class LanguageService : MonoBehaviourService {
        public TMP_FontAsset[] regularAssets;
        public TMP_FontAsset[] lightAssets;

        /// <summary>
        /// Null until the first scan finishes; shared by all instances, so a later call returns
        /// early.
        /// </summary>
        private static List<Language> s_scanned;

        public IEnumerable<Language> AvailableLanguages() {
            ScanAvailable();
            return s_scanned;
        }

        public void ScanAvailable() {
            if (s_scanned != null) {
                return;
            }

            var languages = new List<Language>();

            var directory = new DirectoryInfo(PlatformDependent.DataFilePath("localization"));
            // One package per file; only names ending in ".pkg.py" are picked up.
            var languageScriptFiles = directory.GetFiles("*.pkg.py");

            foreach (var file in languageScriptFiles) {
                var script = new Script {
                    fileName = file.Name,
                    contents = File.ReadAllText(file.FullName, System.Text.Encoding.UTF8)
                };

                // Each script runs in its own scope, so variables from one language do not carry
                // into the next. "name" must be defined, while "font" and "font_light" may be
                // absent.
                ScriptScope vars = G.Scripting.RunInPrivateScope(script, null);

                var name = vars.GetVariable<string>("name");
                var font = vars.ContainsVariable("font") ? vars.GetVariable<string>("font") : null;
                var fontLight = vars.ContainsVariable("font_light") ? vars.GetVariable<string>("font_light") : null;

                // The ID is the file name with the suffix removed, e.g. "de.pkg.py" gives "de".
                Language language = new Language {
                    ID = file.Name.Replace(".pkg.py", ""),
                    Label = name,
                    Font = font,
                    FontLight = fontLight
                };

                languages.Add(language);

                AddFontFallbacks(language);
            }

            // Assigned only after every file has been read, so an exception partway through leaves
            // the cache null and the next call scans again.
            s_scanned = languages;

            Debug.Log("Available languages: " + s_scanned.Select(l => l.ID).JoinToString(", "));
        }
        
        /// <summary>
        /// A language without a font changes nothing. Otherwise the new asset goes in at index 1 of
        /// every regular asset's fallback table, so entry 0 is still tried first, and each later
        /// language inserts at 1 too, landing ahead of earlier ones. Each table needs at least one
        /// entry for that insert.
        /// </summary>
        private void AddFontFallbacks(Language language) {
            if (language.Font != null) {
                Debug.Log("Loading localized font: '" + language.Font + "'");
                TMP_FontAsset newAsset = CreateAsset(language.Font);

                foreach (var regularAsset in regularAssets) {
                    regularAsset.fallbackFontAssetTable.Insert(1, newAsset);
                }

                // Light text falls back to the regular localized font unless the package names a
                // separate light font.
                TMP_FontAsset newLightAsset = newAsset;
                if (language.FontLight != null) {
                    Debug.Log("Loading separate light font: '" + language.FontLight + "'");
                    newLightAsset = CreateAsset(language.FontLight);
                }

                foreach (var lightAsset in lightAssets) {
                    lightAsset.fallbackFontAssetTable.Insert(1, newLightAsset);
                }
            }
        }

        /// <summary>
        /// Dynamic asset built from a file under the localization folder: sampling size 60, padding
        /// 15, antialiased SDF glyphs in 2048x2048 atlases, with multi-atlas support so glyphs
        /// added at runtime can spill into further atlas textures.
        /// </summary>
        private TMP_FontAsset CreateAsset(string fontFile) {
            return TMP_FontAsset.CreateFontAsset(
                new Font(PlatformDependent.DataFilePath("localization/" + fontFile)),
                60,
                15,
                UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA,
                2048,
                2048,
                AtlasPopulationMode.Dynamic,
                true
            );
        }
    }
}
