using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Tests.Start
{
    /// <summary>Keys typed while a test runs, as a player types them at the stand-in; -1 ends it.</summary>
    internal class Keyboard : TextReader
    {
        public readonly BlockingCollection<int> Keys = new();
        private int _typed, _read;

        public override int Read()
        {
            Interlocked.Increment(ref _read);
            return Keys.Take();
        }

        public void Type(string keys)
        {
            foreach (var key in keys)
            {
                Interlocked.Increment(ref _typed);
                Keys.Add(key);
            }
        }

        /// <summary>The engine's reader, a thread (which a busy machine delays), has passed on each key
        /// typed: the engine takes them, one a frame.</summary>
        public bool PassedOn => Volatile.Read(ref _read) > Volatile.Read(ref _typed);

        /// <summary>Types the keys and runs frames until the reader has passed them on, then until the
        /// game, taking them, has done what the condition asks (without one, the cap's frames); gives it.</summary>
        public bool Press(string keys, Func<bool> until = null, int cap = 30)
        {
            Type(keys);
            Xunit.Assert.True(Frames.RunUntil(() => PassedOn), "the keys were not read");
            return Frames.RunUntil(until ?? (() => false), cap) || until == null;
        }
    }
}
