/*
 * Gathers strings that still need translating into CSV files under Raws/Localization, by one of
 * three routes: running an external batch script and pruning what it writes, introspecting every
 * game event, or walking data-driven definitions described by per-type settings objects. Each
 * route first empties the directory. WriteCsv then appends key,"value" rows to
 * data-driven-<sheet>.csv, so several settings that share a sheet name end up in one file. Keys
 * that Localization.IsTranslated reports as known are filtered out on every route, so the files
 * hold only new strings. Progress and totals go to Unity's debug log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Slipways.General.GameData;
using Slipways.General.Strings;
using Meve.Enums;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Events;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Structures;
using Slipways.Main;
using Slipways.Main.Technologies;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.General.Localizations;

public static class LocalizationExports
{
    /// <summary>
    /// Deletes only the files directly inside Raws/Localization, not subdirectories, using a path
    /// relative to the process working directory. Every export calls this first because WriteCsv
    /// appends, and stale rows from an earlier run would otherwise stay.
    /// </summary>
    public static void ClearLocalizationDir()
    {
        foreach (var file in new DirectoryInfo("Raws/Localization").GetFiles())
        {
            file.Delete();
        }
    }

    public static void ExportFromCode()
    {
        ClearLocalizationDir();

        // Runs update_localization.bat through cmd.exe /C with Tooling/Localization as the working
        // directory, and blocks until the script exits.
        Process process = new();
        ProcessStartInfo startInfo = new();
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        startInfo.FileName = "cmd.exe";
        startInfo.WorkingDirectory = Path.GetFullPath("Tooling/Localization");
        startInfo.Arguments = "/C update_localization.bat";
        process.StartInfo = startInfo;
        process.Start();
        process.WaitForExit();
        // A non-zero exit code stops here, so a failed run leaves whatever the script wrote
        // unpruned.
        if (process.ExitCode != 0)
        {
            UnityEngine.Debug.Log($"Code export script failed with exit code = {process.ExitCode}.");
            return;
        }

        // Now prune our exports so we only get strings that haven't already been translated.
        DirectoryInfo di = new DirectoryInfo("Raws/Localization");
        int totalExports = 0;
        int newExports = 0;
        // Each file the script left is pruned in place; found counts every row read and added
        // counts the rows kept as untranslated.
        foreach (var file in di.GetFiles())
        {
            var (found, added) = PruneCsv(file.FullName);
            totalExports += found;
            newExports += added;
        }

        if (newExports > 0)
        {
            UnityEngine.Debug.Log($"Gathered localization strings from code: {totalExports} found, {newExports} new.");
        }
        else
        {
            UnityEngine.Debug.Log("No new localization strings found in code.");
        }
    }

    /// <summary>
    /// IntrospectEvent hands each event to the callback, which records its title, its optional text
    /// and each choice's text. Keying the dictionary by string ID means an ID shared by several
    /// events is exported once, with the last fallback text seen.
    /// </summary>
    public static void ExportEventText(INode hostNode)
    {
        ClearLocalizationDir();
        var events = hostNode.World.Only<GameEvents>();
        Dictionary<string, string> translations = new Dictionary<string, string>();
        foreach (var id in events.GetAllAvailableIDs())
        {
            events.IntrospectEvent(hostNode, id, (evt) =>
            {
                translations[evt.LTitle.ID] = evt.LTitle.FallbackText;
                if (evt.LSText != null)
                {
                    translations[evt.LSText.ID] = evt.LSText.FallbackText;
                }

                foreach (var choice in evt.Choices)
                {
                    translations[choice.LText.ID] = choice.LText.FallbackText;
                }
            });
        }

        var toExport = translations
            .Where(kvp => !Localization.IsTranslated(kvp.Key))
            .Select(kvp => (kvp.Key, kvp.Value))
            .ToArray();

        // The sheet name produces the file data-driven-event-contents.csv.
        var exported = WriteCsv("event-contents", toExport);
        if (exported > 0)
        {
            UnityEngine.Debug.Log($"Wrote new event strings: {exported} total.");
        }
        else
        {
            UnityEngine.Debug.Log("No new event strings to write.");
        }
    }

    public class DataDrivenExportSettings
    {
    }

    /// <summary>
    /// dataFn supplies an ID-to-item map, and each subKeys entry yields one string per item, with
    /// ID idPrefix + "." + item ID + suffix. For example, a structure with ID "x" yields
    /// "structure.x" from LName and "structure.x.desc" from LDescription.
    /// </summary>
    public class DataDrivenExportSettings<T> : DataDrivenExportSettings
    {
        public Func<IReadOnlyDictionary<string, T>> dataFn;

        /// <summary>
        /// Sheet being appended to
        /// </summary>
        public string sheetName;

        /// <summary>
        /// Prefix prepended to the data-driven ID.
        /// </summary>
        public string idPrefix;

        /// <summary>
        /// Subkey suffix, to actual value.
        /// </summary>
        public Dictionary<string, Func<T, string>> subKeys = new Dictionary<string, Func<T, string>>();
    }

    public static readonly DataDrivenExportSettings<StructureKind> DDESStructures =
        new DataDrivenExportSettings<StructureKind>()
        {
            dataFn = () => StackedDataDriven<StructureKind>.All,
            subKeys =
            {
                [""] = (s) => s.LName,
                [".desc"] = (s) => s.LDescription
            },
            idPrefix = "structure",
            sheetName = "structures"
        };
    
    public static readonly DataDrivenExportSettings<ScriptedActionSpec> DDESActions =
        new DataDrivenExportSettings<ScriptedActionSpec>()
        {
            dataFn = () => StackedDataDriven<ScriptedActionSpec>.All,
            subKeys =
            {
                [""] = (a) => a.LName,
                [".desc"] = (a) => a.LDescription
            },
            idPrefix = "action",
            sheetName = "actions"
        };
    public static readonly DataDrivenExportSettings<Resource> DDESResources =
        new DataDrivenExportSettings<Resource>()
        {
            dataFn = () => StackedDataDriven<Resource>.All,
            subKeys =
            {
                [""] = (r) => r.LName
            },
            idPrefix = "resource",
            sheetName = "resources"
        };
    public static readonly DataDrivenExportSettings<PlanetKind> DDESPlanetKinds =
        new DataDrivenExportSettings<PlanetKind>()
        {
            dataFn = () => StackedDataDriven<PlanetKind>.All,
            subKeys =
            {
                [""] = (pk) => pk.LName
            },
            idPrefix = "planet_kind",
            sheetName = "planets"
        };

    public static readonly DataDrivenExportSettings<Race> DDESRaces =
        new DataDrivenExportSettings<Race>()
        {
            dataFn = () => StackedDataDriven<Race>.All,
            subKeys =
            {
                [""] = (r) => r.LName
            },
            idPrefix = "race",
            sheetName = "races"
        };
    /// <summary>
    /// Industries whose ID contains "_default" return null for both subkeys, so
    /// ExtractTranslatedKeys skips them. A missing description becomes an empty string, so it is
    /// still exported as an empty value.
    /// </summary>
    public static readonly DataDrivenExportSettings<IndustryKind> DDESIndustries =
        new DataDrivenExportSettings<IndustryKind>()
        {
            dataFn = () => StackedDataDriven<IndustryKind>.All,
            subKeys =
            {
                [""] = (i) => i.ID.Contains("_default") ? null : i.LName,
                [".desc"] = (i) => i.ID.Contains("_default") ? null : i.LDescription ?? ""
            },
            idPrefix = "industry",
            sheetName = "industries"
        };

    /// <summary>
    /// Projects, perks and flow categories all use the sheet name "conditions", so their rows are
    /// appended to the same data-driven-conditions.csv.
    /// </summary>
    public static readonly DataDrivenExportSettings<ProjectKind> DDESProjects =
        new DataDrivenExportSettings<ProjectKind>()
        {
            dataFn = () => StackedDataDriven<ProjectKind>.All,
            subKeys =
            {
                [""] = (p) => p.LName
            },
            idPrefix = "project",
            sheetName = "conditions"
        };

    public static readonly DataDrivenExportSettings<TechKind> DDESTechnologies =
        new DataDrivenExportSettings<TechKind>()
        {
            dataFn = () => StackedDataDriven<TechKind>.All,
            subKeys =
            {
                [""] = (t) => t.LName
            },
            idPrefix = "tech",
            sheetName = "techs"
        };
    public static readonly DataDrivenExportSettings<PerkKind> DDESPerks =
        new DataDrivenExportSettings<PerkKind>()
        {
            dataFn = () => StackedDataDriven<PerkKind>.All,
            subKeys =
            {
                [""] = (t) => t.LName
            },
            idPrefix = "perk",
            sheetName = "conditions"
        };

    /// <summary>
    /// Flow categories come from the rich enum values, keyed by their snake-cased enum name,
    /// instead of from the stacked data store.
    /// </summary>
    public static readonly DataDrivenExportSettings<FlowCategory> DDESFlowCategories =
        new DataDrivenExportSettings<FlowCategory>()
        {
            dataFn = () => RichEnumDictionary<FlowCategory>(),
            subKeys =
            {
                [""] = (fc) => fc.LName
            },
            idPrefix = "flow_category",
            sheetName = "conditions"
        };

    // So we have these funcs that go through a lot of data-defined stuff and export it to CSV,
    // so it's easier to translate.
    public static void ExportAllDataDriven()
    {
        ClearLocalizationDir();
        // The array is built eagerly, so every ExportKeys call runs even when earlier ones return
        // zero. The order here fixes the row order inside shared sheet files.
        int total = new[]
        {
            ExportKeys(DDESStructures),
            ExportKeys(DDESActions),
            ExportKeys(DDESResources),
            ExportKeys(DDESPlanetKinds),
            ExportKeys(DDESRaces),
            ExportKeys(DDESIndustries),
            ExportKeys(DDESTechnologies),
            ExportKeys(DDESPerks),
            ExportKeys(DDESProjects),
            ExportKeys(DDESFlowCategories)
        }.Sum();
        if (total > 0)
        {
            UnityEngine.Debug.Log($"Exported {total} new localization keys in total.");
        }
        else
        {
            UnityEngine.Debug.Log($"No new localization keys to export.");
        }
    }

    /// <summary>
    /// ExtractTranslatedKeys is lazy, so the data is read and filtered only while WriteCsv
    /// enumerates it; the returned count is the number of rows written.
    /// </summary>
    public static int ExportKeys<T>(DataDrivenExportSettings<T> settings)
    {
        // find out what's new:
        var newlyExported = ExtractTranslatedKeys(settings);

        // write it!
        int count = WriteCsv(settings.sheetName, newlyExported);
        if (count > 0)
        {
            UnityEngine.Debug.Log($"Exported localization keys for '{settings.idPrefix}' ({count} new).");
        }

        return count;
    }

    /// <summary>
    /// The key is written unescaped and the value is quoted; each row ends with a bare \n. The file
    /// is only touched when at least one row exists, so no empty sheet files are created.
    /// </summary>
    public static int WriteCsv(string sheetName, IEnumerable<(string key, string val)> translatedPairs)
    {
        StringBuilder sb = new StringBuilder();
        int total = 0;
        foreach (var (key, val) in translatedPairs)
        {
            sb.Append(key);
            sb.Append(",");
            sb.Append(EscapeStringForCsv(val));
            sb.Append("\n");
            total++;
        }

        if (total > 0)
        {
            File.AppendAllText($"Raws/Localization/data-driven-{sheetName}.csv", sb.ToString(), Encoding.UTF8);
        }

        return total;
    }

    /// <summary>
    /// Doubles embedded quotes and wraps the result in quotes; for example, He said "hi" becomes
    /// "He said ""hi""".
    /// </summary>
    public static string EscapeStringForCsv(string rawString)
    {
        string quotedQuotes = rawString.Replace("\"", "\"\"");
        return $"\"{quotedQuotes}\"";
    }

    /// <summary>
    /// Iterator: dataFn runs only when enumeration starts. The translation check comes before the
    /// subkey function is called, and a null result drops the entry. One pair of surrounding
    /// parentheses is stripped, so "(Hidden)" becomes "Hidden" and "()" becomes an empty string.
    /// </summary>
    public static IEnumerable<(string ID, string fallbackText)> ExtractTranslatedKeys<T>(DataDrivenExportSettings<T> settings)
    {
        var data = settings.dataFn();
        string idPrefix = settings.idPrefix;
        var subKeys = settings.subKeys;
        foreach (var dataDrivenID in data.Keys)
        {
            string stringBaseID = idPrefix + "." + dataDrivenID;
            foreach (var subKey in subKeys)
            {
                string subKeyID = stringBaseID + subKey.Key;
                if (!Localization.IsTranslated(subKeyID))
                {
                    string val = subKey.Value(data[dataDrivenID]);
                    if (val is not null)
                    {
                        if (val.StartsWith("(") && val.EndsWith(")"))
                        {
                            val = val.Substring(1, val.Length - 2);
                        }

                        yield return (subKeyID, val);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each row must contain a comma, because the key is taken as the text before the first one;
    /// quoted values may span lines because CsvLines only splits outside quotes.
    /// </summary>
    public static (int found, int added) PruneCsv(string path)
    {
        // Remove any "untranslated" strings that have been translated.
        string contents = File.ReadAllText(path, System.Text.Encoding.UTF8);
        var newContents = new StringBuilder();
        int nFound = 0;
        int nAdded = 0;

        foreach (var line in CsvLines(contents))
        {
            string key = line.Substring(0, line.IndexOf(","));
            nFound += 1;
            if (!Localization.IsTranslated(key))
            {
                // Kept rows are rejoined with AppendLine, which uses Environment.NewLine rather
                // than the \n that WriteCsv writes.
                newContents.AppendLine(line);
                nAdded += 1;
            }
            else
            {
                UnityEngine.Debug.Log($"{key} already known.");
            }
        }

        // Write new file or erase old file if things changed.
        string strContents = newContents.ToString();
        // When every row was already translated the file is deleted instead of being left empty.
        // WriteAllText without an encoding writes UTF-8 without a byte order mark.
        if (strContents.Length > 0)
        {
            File.WriteAllText(path, strContents);
        }
        else
        {
            File.Delete(path);
        }

        return (nFound, nAdded);
    }

    /// <summary>
    /// Basic CSV parsing that handles newlines correctly.
    /// </summary>
    /// <param name="input">Contents of a CSV file to parse</param>
    /// <returns>Each line, still escaped_like_this.</returns>
    private static IEnumerable<string> CsvLines(string input)
    {
        // A doubled quote inside a value toggles inQuotes twice and so leaves the state unchanged.
        // A newline inside a quoted value therefore does not end the row.
        int start = 0;
        bool inQuotes = false;
        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];
            if (c == '"')
            {
                inQuotes = !inQuotes;
            }

            if (c == '\n' && !inQuotes)
            {
                // Trim also removes the \r of CRLF endings, and blank lines are skipped.
                string line = input.Substring(start, i - start).Trim();
                if (line != "")
                {
                    yield return line;
                }

                start = i + 1;
            }
        }

        start = Math.Min(start, input.Length);
        // Any text after the last unquoted newline is yielded as the final row.
        string endLine = input.Substring(start, input.Length - start).Trim();
        if (endLine != "")
        {
            yield return endLine;
        }
    }

    private static Dictionary<string, T> RichEnumDictionary<T>() where T : RichEnum
    {
        var dict = new Dictionary<string, T>();
        foreach (T val in RichEnum.AllValuesOfType<T>())
        {
            // If two values give the same snake-cased name, the later one overwrites the earlier.
            string key = val.EnumName.ToSnake();
            dict[key] = val;
        }

        return dict;
    }
}
