/*
 * Stopwatch-based helpers that measure a delegate's run time in milliseconds: two log it with a
 * tag, and one returns it.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace Slipways.Debugging
{
    public static class Timing
    {
        
        public static T TimedValue<T>(string tag, Func<T> creator)
        {
            Stopwatch sw = Stopwatch.StartNew();
            
            T result = creator();
            
            // Ticks × 1000 ÷ ticks per second gives milliseconds, e.g. 20,000 ticks at 10 MHz is 2
            // ms. The stopwatch is read right after creator returns, so the logging is not
            // counted.
            double ms = (sw.ElapsedTicks * 1000.0) / Stopwatch.Frequency;
            UnityEngine.Debug.Log($"Time [{tag}]: {ms:F2}ms");

            return result;
        }

        public static void Time(string tag, Action action)
        {
            Stopwatch sw = Stopwatch.StartNew();
            action();
            double ms = (sw.ElapsedTicks * 1000.0) / Stopwatch.Frequency;
            UnityEngine.Debug.Log($"Time [{tag}]: {ms:F2}ms");
        }
        
        
        public static float PerformWithTimeMeasured(Action action)
        {
            Stopwatch sw = Stopwatch.StartNew();
            action();
            return (float)(sw.ElapsedTicks * 1000.0) / Stopwatch.Frequency;
        }
    }
}
