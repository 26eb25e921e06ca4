/*
 * Declares a model that reports completion, or an exception, to registered callbacks.
 */
using System;
using Meve.Worlds.Events;
using Meve.Worlds.Models;

namespace Slipways.General.Timing
{
    public interface IAwaiter : IModel
    {
        void OnComplete(Action action);
        void OnError(Action<Exception> action);
    }
}
