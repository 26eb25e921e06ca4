/*
 * Turns one package file entry into the bundles, Excel data sources or Python scripts it stands
 * for, picked by the path's extension. Each producer expands the path through
 * ResolveWildcardPaths. All are lazy iterators, so nothing is resolved, opened or read until
 * enumerated.
 */
namespace Slipways.General.GameData;

using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Platforms;
using Slipways.Main.Scripts;
using Dorsadex;
using Dorsadex.Excel;
using Meve;
using Slipways.General.Modding;
using Slipways.General.GameData.Files;

public struct PackagedFile
{
    public readonly GamePackage package;
    public readonly string path;
    
    public PackagedFile(GamePackage package, string path)
    {
        this.package = package;
        this.path = path;
    }

    /// <summary>
    /// Expands every asterisk, so "data*.xlsx" yields "data.xlsx", then "data-2.xlsx",
    /// "data-3.xlsx" and so on while each exists.
    /// </summary>
    public IEnumerable<string> ResolveWildcardPaths(string path)
    {
        if (!path.Contains("*"))
        {
            yield return package.ResolvePath(path);
            yield break;
        }

        // The unsuffixed path is yielded without an existence check, as is a path with no
        // asterisk.
        yield return package.ResolvePath(path.Replace("*", ""));
        var duplicate = 2;
        while (true)
        {
            var pathWithDupeSuffix = path.Replace("*", $"-{duplicate}");
            var duplicateWithSuffix = package.ResolvePath(pathWithDupeSuffix);
            // Numbering stops at the first gap, so a "-4" after a missing "-3" is never found.
            if (package.Resolver.FileExists(duplicateWithSuffix))
            {
                yield return duplicateWithSuffix;
                duplicate++;
            }
            else
            {
                break;
            }
        }
    }

    public IEnumerable<BundleSource> Bundles()
    {
        if (!path.EndsWith(PlatformDependent.ModBundleExtension)) yield break;
        foreach (var resolvedPath in ResolveWildcardPaths(path))
        {
            yield return new BundleSource(package.Resolver, resolvedPath);
        }
    }

    public IEnumerable<IDataSource> Data()
    {
        if (path.EndsWith(".xls") || path.EndsWith(".xlsx"))
        {
            foreach (var resolvedPath in ResolveWildcardPaths(path))
            {
                // A reading stream is opened for each resolved workbook as it is enumerated.
                yield return new ExcelDataSource(resolvedPath, package.Resolver.OpenForReading(resolvedPath));
            }
        }
    }

    public IEnumerable<Script> Scripts()
    {
        if (!path.EndsWith(".py")) yield break;
        foreach (var resolvedPath in ResolveWildcardPaths(path))
        {
            // Prefixing the package name keeps same-named scripts from different packages apart.
            yield return new Script(){
                fileName = package.Name + ":" + resolvedPath,
                contents = FileResolvers.ReadTextFile(package.Resolver, resolvedPath),
            };
        }
    }
}
