using System.Collections.Concurrent;
using System.IO;

namespace Tests.Start
{
    /// <summary>Keys typed while a test runs, as a player types them at the stand-in; -1 ends it.</summary>
    internal class Keyboard : TextReader
    {
        public readonly BlockingCollection<int> Keys = new();

        public override int Read() => Keys.Take();
    }
}
