/*
 * Sends file requests to the registered resolvers whose path prefix matches the canonicalized
 * path, trying them in registration order. Make and Delegate build the list fluently. FileExists
 * and OpenForReading stop at the first matching resolver that actually has the file, so a later
 * resolver can fill gaps left by an earlier one. Listings instead collect results from every
 * matching resolver. With removePrefix, the prefix is stripped before a path is forwarded and put
 * back on listed results.
 */
#nullable enable
using System.Collections.Generic;
using System.IO;

namespace Slipways.General.GameData.Files
{
    /// <summary>
    /// A file resolver that matches against a set of prefixes, then delegates further file resolution.
    /// </summary>
    /// <note>
    /// This file resolver is used internally to dispatch against path prefixes.
    /// </note>
    public class BranchedFileResolver : IFileResolver
    {
        public static BranchedFileResolver Make() => new BranchedFileResolver();

        /// <summary>
        /// Returns this for chaining. Call order matters, because delegations are tried in the
        /// order added, and an empty prefix matches every path.
        /// </summary>
        public BranchedFileResolver Delegate(string pathPrefix, IFileResolver resolver, bool removePrefix = false)
        {
            _delegations.Add(new Delegation
            {
                prefix = pathPrefix, resolver = resolver, removePrefix = removePrefix
            });
            return this;
        }

        #region implementation

        public bool FileExists(string relativePath)
        {
            var rel = FileResolvers.CanonicalizePath(relativePath);
            foreach (var d in _delegations)
            {
                // The prefix test runs on the canonical form, so backslashes or "dir/../" segments
                // in the request do not stop a match.
                if (!rel.StartsWith(d.prefix)) continue;
                if (d.resolver.FileExists(AdjustPath(d, relativePath))) return true;
            }

            return false;
        }

        public Stream OpenForReading(string relativePath)
        {
            var normalizedPath = FileResolvers.CanonicalizePath(relativePath);
            foreach (var d in _delegations)
            {
                if (!normalizedPath.StartsWith(d.prefix)) continue;
                var adjustedPath = AdjustPath(d, relativePath);
                // The existence check lets a matching delegate that lacks the file fall through to
                // later ones. With "localization/" followed by "", a localization file missing
                // from the first resolver is still looked up in the second.
                if (d.resolver.FileExists(adjustedPath))
                    return d.resolver.OpenForReading(adjustedPath);
            }

            throw new FileNotFoundException(
                $"Could not find this file in any registered resolver: '{normalizedPath}'.");
        }

        public IEnumerable<string> ListFiles(string relativePath)
        {
            var path = FileResolvers.CanonicalizePath(relativePath);
            foreach (var d in _delegations)
            {
                if (!path.StartsWith(d.prefix)) continue;
                // Results from all matching delegates are yielded one after another, and duplicate
                // names are not merged.
                foreach (var r in d.resolver.ListFiles(AdjustPath(d, relativePath)))
                    yield return DeadjustPath(d, r);
            }
        }

        public IEnumerable<string> ListDirectories(string relativePath)
        {
            var path = FileResolvers.CanonicalizePath(relativePath);
            foreach (var d in _delegations)
            {
                if (!path.StartsWith(d.prefix)) continue;
                foreach (var r in d.resolver.ListDirectories(AdjustPath(d, relativePath)))
                    yield return DeadjustPath(d, r);
            }
        }

        private string AdjustPath(Delegation d, string relativePath)
        {
            var output = relativePath;
            // With prefix "mods/", the path "mods/a.txt" is forwarded as "a.txt".
            if (d.removePrefix) output = output.Substring(d.prefix.Length);
            return output;
        }

        private string DeadjustPath(Delegation d, string insidePath)
        {
            // Reverses AdjustPath for listing results: "a.txt" comes back as "mods/a.txt".
            if (d.removePrefix) return d.prefix + insidePath;
            return insidePath;
        }

        private struct Delegation
        {
            public string prefix;
            public IFileResolver resolver;
            public bool removePrefix;
        }

        private readonly List<Delegation> _delegations = new List<Delegation>();

        #endregion
    }
}
