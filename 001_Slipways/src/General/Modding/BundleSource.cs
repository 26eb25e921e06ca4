/*
 * Pairs a bundle path with the file resolver that opens it for reading.
 */
using Slipways.General.GameData.Files;
using System.IO;

namespace Slipways.General.Modding
{
    public class BundleSource
    {
        private IFileResolver Resolver { get; }
        public string Path { get; }

        public BundleSource(IFileResolver resolver, string path)
        {
            Resolver = resolver;
            Path = path;
        }

        public Stream OpenFile() => Resolver.OpenForReading(Path);
    }
}
