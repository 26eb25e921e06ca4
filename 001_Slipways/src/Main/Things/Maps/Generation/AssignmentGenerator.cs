/*
 * Assigns a string tag to each item of a sequence by weighted random draws, with rejection rules
 * able to veto a draw and force a redraw. Weights come from SetOptions and rules come from
 * AddRule, both before Generate runs. Generate then walks the sources once and hands each chosen
 * tag to a callback. The randomizer and the probabilistic rule checks draw from the same IRNG, so
 * the number and order of rule evaluations affect every later pick.
 */
using Meve.Randomizing;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Generating;

namespace Slipways.Main.Things.Maps.Generation
{
    public class AssignmentGenerator<TSource>
    {
        IRNG _rng;
        WeightedRandom<string> _randomizer;
        List<RejectionRule> _rejectionRules;

        public AssignmentGenerator(IRNG rng)
        {
            _rng = rng;
            _randomizer = new WeightedRandom<string>(rng);
            _rejectionRules = new List<RejectionRule>();
        }

        public void SetOptions(Dictionary<string, int> options)
        {
            // A fresh randomizer replaces the old one, so earlier options are dropped while the
            // rules stay.
            _randomizer = new WeightedRandom<string>(_rng);
            _randomizer.AddOptions(options);
        }

        public void SetOptions(IDictionary<object,object> pyDict)
        {
            // Python dictionaries arrive untyped, so every key must be a string and every value an
            // int, or the cast throws. Their order follows string hashes, which vary per process:
            // the options are added by name so a seed gives the same picks in every run.
            SetOptions(pyDict.OrderBy(kvp => (string)kvp.Key, System.StringComparer.Ordinal)
                .ToDictionary(kvp => (string)kvp.Key, kvp => (int)kvp.Value));
        }

        public void AddRule(RejectionRule rule)
        {
            _rejectionRules.Add(rule);
        }

        /// <summary>
        /// A rule allows the tag by returning null or a value at or below 0. It rejects the tag by
        /// returning 1 or more, and any value in between is the chance of rejecting it.
        /// </summary>
        public delegate double? RejectionRule(TSource source, string assignedTag, object context);
        public delegate void AssignAction(TSource source, string assignedTag);
        public void Generate(IEnumerable<TSource> sources, object context, AssignAction onAssign)
        {
            // These settings scale with the option count: with 4 options, repeatPrevention is 0.75
            // and repeatCooldown is 0.5.
            _randomizer.Configure(new WeightedRandom<string>.Settings()
            {
                outlierPrevention = 0.5f,
                repeatPrevention = 1f - (1f / _randomizer.OptionCount),
                repeatCooldown = 2f / _randomizer.OptionCount
            });

            foreach(TSource source in sources)
            {
                // If all 30 draws are rejected, the loop ends and the last drawn tag is still
                // assigned.
                int tries = 30;
                string tag = null;
                while (tries-- > 0)
                {
                    tag = _randomizer.Next();
                    // Any stops at the first rule that rejects, so later rules are not called and
                    // draw no random numbers for this try.
                    bool drop = _rejectionRules.Any(rule =>
                    {
                        double? prob = rule(source, tag, context);
                        if (prob == null) return false;
                        if (prob <= 0) return false;
                        if (prob >= 1) return true;
                        return _rng.WithProbability((float)prob);
                    });
                    if (!drop) break; else _randomizer.ReturnLastResult();
                }
                onAssign?.Invoke(source, tag);
            }
        }
    }
}
