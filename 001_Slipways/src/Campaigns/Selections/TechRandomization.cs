using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Elements;
using Slipways.Main.Empires.Races;
using Slipways.General.Data;
using Slipways.General.GameData;
using GameData = Slipways.General.GameData;
using Slipways.Main.Technologies;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Slipways.Campaigns.Selections
{
    /// <summary>
    /// Picks random tech kinds that have not been invented or unlocked yet, for a given race and tier, loosening the
    /// requirements when nothing matches.
    /// </summary>
    public class TechRandomization: Element<TechSystem>
    {
        /// <summary>
        /// Gets an eventually empty list of already found/incompatible techs.
        /// </summary>
        /// <param name="explicitlyExcluded">The techs to exclude.</param>
        /// <returns>A set that contains the techs to be ignored.</returns>
        private HashSet<TechKind> Exclusions(IEnumerable<TechKind> explicitlyExcluded)
        {
            // A copy, so the caller's collection is never changed.
            var set = new HashSet<TechKind>();
            set.UnionWith(explicitlyExcluded);
            
            foreach (var tech in ParentModel.AllInstantiated)
            {
                // Upgrades are skipped; only base techs count as found.
                if (tech.IsUpgrade) 
                    continue;
                if (tech.Status == TechStatus.Invented)
                {
                    set.Add(tech.Kind);
                }
                else if (tech.Status == TechStatus.Unlocked)
                {
                    set.Add(tech.Kind);
                    // Descendants of an unlocked tech are excluded as well.
                    foreach (var child in tech.DescendantTechs)
                    {
                        set.Add(child);
                    }
                }
            }

            return set;
        }

        /// <summary>
        /// Generates a random sequence of tech kinds. The sequence to generate is specified in the parameter <paramref
        /// name="levelPattern"/> (e.g. "132" means to generate for levels 1, 3 and 2).
        /// </summary>
        /// <param name="parameters">The race and (fixed or ranged) tier to be picked.</param>
        /// <param name="levelPattern">A string of digits.</param>
        /// <param name="avoidThese">The list of tech kinds to avoid using (can be for example an empty list).</param>
        /// <param name="rng">The random number generator used to pick.</param>
        /// <returns>A list of tech kinds.</returns>
        public List<TechKind> RandomTechs(TechParameters parameters, string levelPattern, IList<object> avoidThese, IRNG rng = null)
        {
            return RandomTechs(parameters, levelPattern, avoidThese.OfType<TechKind>(), rng);
        }

        /// <summary>
        /// Generates a random sequence of tech kinds. The sequence to generate is specified in the parameter <paramref
        /// name="levelPattern"/> (e.g. "132" means to generate for levels 1, 3 and 2).
        /// </summary>
        /// <param name="parameters">The race and (fixed or ranged) tier to be picked.</param>
        /// <param name="levelPattern">A string of digits.</param>
        /// <param name="avoidThese">The list of tech kinds to avoid using (can be for example an empty list).</param>
        /// <param name="rng">The random number generator used to pick.</param>
        /// <returns>A list of tech kinds.</returns>
        public List<TechKind> RandomTechs(TechParameters parameters, string levelPattern, IEnumerable<TechKind> avoidThese, IRNG rng = null)
        {
            rng = Ensure(rng);
            var exclusions = Exclusions(avoidThese);
	        
            var fragment = new List<TechKind>();
            foreach (char c in levelPattern)
            {
                int level = c - '0';
                // Each digit replaces the tier, so a digit over 9 or a non-digit gives a
                // meaningless tier, and any tier range is ignored.
                parameters.Tier = level;
                var tech = RandomLockedTech(parameters, exclusions, rng);
                // One failed pick drops the whole sequence rather than returning a partial one.
                if (tech == null)
                {
                    return null;
                }

                fragment.Add(tech);
                // Picked techs are excluded so the sequence has no duplicates.
                exclusions.Add(tech);
            }

            return fragment;
        }
        
        /// <summary>
        /// Generates a random tech kind that has not been invented yet.
        /// </summary>
        /// <param name="parameters">The race and (fixed or ranged) tier to be picked.</param>
        /// <param name="avoidThese">The tech kinds to avoid; entries of other types are ignored.</param>
        /// <param name="rng">The random number generator used to pick.</param>
        /// <returns>A tech kind, or null if none could be found.</returns>
        public TechKind RandomLockedTech(TechParameters parameters, IList<object> avoidThese, IRNG rng = null)
        {
            return RandomLockedTech(parameters, avoidThese.OfType<TechKind>().ToList(), rng);
        }
        
        public TechKind RandomLockedTech(TechParameters parameters, ICollection<TechKind> avoidThese, IRNG rng = null)
        {
            rng = Ensure(rng);
        	// Tries 1 to 19 allow lenience 0 to 2, each time with a freshly rolled race and tier
        	// if left open; only the 20th also allows lenience 3, any tech for any race.
        	for (var i = 1; i <= 20; i++)
            {
                var p = parameters.Clone();
                if (p.Race == null) 
                    p.Race = Randomness.Pick(rng, GameData.StackedDataDriven<Race>.All.Values.ToArray());
                if (p.Tier == null) 
                    p.Tier = p.TierRange?.RandomNumber(rng) ?? Randomness.Int(rng, 1, 4);
	            
                var tech = RandomLockedTech(p.Race, p.Tier.Value, avoidThese, rng,
                    0, i < 20 ? 3 : 4);
                if (tech != null) return tech;
            }
            
            return null;
        }

        public TechKind RandomLockedTech(Race race, int techLevel, ICollection<TechKind> avoidThese, IRNG rng = null,
            int initialLenience = 0, int maxLenience = 3)
        {
            rng = Ensure(rng);
            // Found techs are added to the exclusions again here, as the caller may pass only its
            // own avoid list.
            var exclusions = Exclusions(avoidThese);
            var possible = new TechKind[0] as IEnumerable<TechKind>;

            // Requirements loosen step by step: exact tier, tier within one, any tier, and finally
            // any race.
            for (int lenience = initialLenience; lenience < maxLenience; lenience++)
            {
                possible = PossibleTechs(race, techLevel, exclusions, lenience).ToArray();
                if (possible.Count() > 0)
                    break;
            }

            if (possible.Count() == 0)
            {
                return null;
            }
            
            return Randomness.Pick(rng, possible.ToList());
        }
        
        private IEnumerable<TechKind> PossibleTechs(Race race, int lv, ICollection<TechKind> alreadyUsed, int lenience)
        {
            if (lenience == 0)
            {
                return GameData.StackedDataDriven<TechKind>.All.Values
                    .Where(tk => tk.BaseTier == lv && tk.Races.Contains(race) && !alreadyUsed.Contains(tk));
            } else if (lenience == 1)
            {
                return GameData.StackedDataDriven<TechKind>.All.Values
                    .Where(tk => Math.Abs(tk.BaseTier - lv) <= 1 && tk.Races.Contains(race) && !alreadyUsed.Contains(tk));
            }
            else if (lenience == 2)
            {
                return GameData.StackedDataDriven<TechKind>.All.Values
                    .Where(tk => tk.Races.Contains(race) && !alreadyUsed.Contains(tk));
            }
            else if (lenience == 3)
            {
                return GameData.StackedDataDriven<TechKind>.All.Values
                    .Where(tk => !alreadyUsed.Contains(tk));
            }
            // Reached for any lenience other than 0 to 3.
            throw new InvalidOperationException("Lenience must be in the 0-4 range.");
        }

        /// <summary>
        /// A missing generator is replaced by the default one, with a warning each time this
        /// happens.
        /// </summary>
        private IRNG Ensure(IRNG provided)
        {
            if (provided == null)
            {
                UnityEngine.Debug.LogWarning("Using default RNG.");
                return Randomness.DefaultRNG();
            }

            return provided;
        }
    }

    /// <summary>
    /// Provides parameters to tech random generation subroutines. These structures can be cloned to be modified before
    /// re-calling the subroutine (which for example has a built-in retry mechanism in the case of <see cref="TechRandomization.RandomLockedTech(TechParameters,System.Collections.Generic.ICollection{TechKind},IRNG)"/>).
    /// </summary>
    public struct TechParameters
    {
        /// <summary>
        /// The tier of tech to pick for. If a value is provided for both this and <see cref="TierRange"/>, this one wins.
        /// </summary>
        public int? Tier { get; set; }
        /// <summary>
        /// The tier of tech to pick for. If a value is provided for both this and <see cref="Tier"/>, Tier wins.
        /// </summary>
        public IntRange? TierRange { get; set; }
        /// <summary>
        /// The race to pick for.
        /// </summary>
        public Race Race { get; set; }

        public TechParameters Clone()
        {
            // A struct is already copied on assignment, so this copies the value and the object's
            // reference to the same Race.
            return (TechParameters)this.MemberwiseClone();
        }
    }
}
