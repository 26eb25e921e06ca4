using System;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Technologies
{
    /// <summary>
    /// As an <see cref="T:Dorsadex.DataDrivens.IEffect">IEffect</see> is applied, it should return a new <see cref="T:Slipways.Main.Technologies.IEffectActivation">IEffectActivation</see> to when the
    /// costs are actually spent. If an effect needs to be reverted, call the revert action back to the applier, and
    /// the applier does exactly what the <see cref="T:Dorsadex.DataDrivens.IEffect">IEffect</see> told it to before.
    /// </summary>
    public interface IEffectActivation : IModel
    {
        /// <summary>
        /// Stores the action that undoes the effect; the applier calls it later to revert.
        /// </summary>
        void RevertMeWith(Action reverter);

        /// <summary>
        /// The data-driven definition this activation came from.
        /// </summary>
        DataDriven EffectSource { get; }
    }
}
