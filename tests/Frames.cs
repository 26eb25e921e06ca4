using System;
using System.Threading;
using UnityEngine;

/// <summary>The frame loop, run until what a test goes on with is there: the game works on other threads
/// (the keyboard's reader, the sector's generation, tasks), which a busy machine slows.</summary>
internal static class Frames
{
    /// <summary>Runs frames until the condition holds, at most the cap; past a few hundred frames each
    /// frame leaves the other threads a millisecond. Gives the condition.</summary>
    internal static bool RunUntil(Func<bool> done, int cap = 3000)
    {
        for (int frame = 0; frame < cap && !done(); frame++)
        {
            EngineHost.RunFrame();
            if (frame > 300) Thread.Sleep(1);
        }
        return done();
    }
}
