/*
 * A model that reports costs on demand through a supplied resolver and raises CostsChanged when
 * told, so listeners know to call GetReportedCosts again.
 */
using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using JetBrains.Annotations;

namespace Slipways.Main.Costs
{
    [Transient]
    public class ReportsCost : Model, IReportsCost
    {
        public static class Events
        {
            public static readonly Event<IReportsCost> CostsChanged = new Event<IReportsCost>("CostsChanged");
        }

        private System.Func<IEnumerable<ISingleCost>> _resolver;

        public ReportsCost([NotNull] System.Func<IEnumerable<ISingleCost>> resolver)
        {
            _resolver = resolver;
        }

        public void SignalChange()
        {
            Trigger(Events.CostsChanged, this);
        }

        public IEnumerable<ISingleCost> GetReportedCosts()
        {
            // The resolver runs on every call; nothing is cached.
            return _resolver();
        }
    }
}
