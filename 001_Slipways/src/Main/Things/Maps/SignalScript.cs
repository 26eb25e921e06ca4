/*
 * Groups optional rule callbacks for map signals and the potentials they become. Each field is
 * marked OptionalRule, so a rule set may leave any of them null. Most are before or after
 * notifications, and the last three return values.
 */
using System;
using System.Collections;
using Slipways.Main;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Potentials;

namespace Slipways.Main.Things.Maps
{
    public class SignalScript
    {
        [OptionalRule]
        public Action<MapSignal> initializeSignal;

        [OptionalRule]
        public Action<MapSignal> beforeBecomesPotential;

        [OptionalRule]
        public Action<MapSignal, Potential> afterBecomesPotential;

        [OptionalRule]
        public Action<Potential> initializePotential;

        [OptionalRule]
        public Action<Potential> beforePotentialScanned;

        [OptionalRule]
        public Action<Potential, INode> afterPotentialScanned;

        [OptionalRule]
        public Func<Potential, string, string> infoPotentialTooltipHeader;

        [OptionalRule]
        public Func<Potential, string, string> infoPotentialTooltip;

        /// <summary>
        /// Returns an untyped IList, so the element type is not fixed here.
        /// </summary>
        [OptionalRule]
        public Func<Potential, IList> potentialChrome;
    }
}
