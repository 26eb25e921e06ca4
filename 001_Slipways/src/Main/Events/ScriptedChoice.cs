/*
 * Builds one choice of a scripted event from a line of text and then answers questions about it:
 * whether it is shown or locked, what it costs, and how it is described and tooltipped. Parse
 * strips parts off the line in a fixed order: leading `[condition]` blocks, then `-> effect` tails
 * from the right, then leading `(cost)` blocks, and the rest becomes the localized name.
 * Conditions and effects are bound to the choice as they are added. Apply runs every effect,
 * issues a payment command for each cost, and may make the starting command implicit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using UnityEngine;

#nullable disable

namespace Slipways.Main.Events
{
    /// <summary>
    /// Represents one choice in a <see cref="ScriptedEvent"/>'s master script.
    /// </summary>
    public class ScriptedChoice
    {
        /// <summary>
        /// Choices are made only through Parse, so each one belongs to an owner event from the
        /// start.
        /// </summary>
        private ScriptedChoice(ScriptedEvent owner)
        {
            Owner = owner;
        }

        
        public List<ScriptedCondition> Conditions { get; private set; }
            = new List<ScriptedCondition>();

        public ScriptedEvent Owner { get; private set; }

        public CompoundCost BaseCost { get; private set; } = new CompoundCost();

        public List<ScriptedEffect> Effects { get; private set; } 
            = new List<ScriptedEffect>();

        public string ChoiceID { get; private set; }

        public LocalizedString LText { get; set; }

        public static ScriptedChoice Parse(ScriptedEvent owner, string expr)
        {
            var choice = new ScriptedChoice(owner);

            var conditions = new List<ScriptedCondition>();
            var effects = new List<ScriptedEffect>();
            // The order matters because the condition and cost regexes only match at the start of
            // the text. For `[c()] (x) Take it -> a() -> b()`, conditions take `[c()]`, effects
            // take `b()` and then `a()`, costs take `x`, and `Take it` is left as the name.
            expr = ExtractConditions(expr, conditions);
            expr = ExtractEffects(expr, effects);
            expr = ExtractCosts(expr, choice);
            expr = ExtractName(expr, choice);

            foreach (var cond in conditions)
                choice.AddCondition(cond);

            // Effects are read right to left, back to front.
            // We need to reverse this to get them in the expected order.
            effects.Reverse();
            foreach (var eff in effects)
            {
                choice.AddEffect(eff);

                // An effect may carry its own condition; it is added after that effect, so it
                // follows all the parsed conditions.
                var tieCond = eff.TiedCondition();
                if (tieCond != null)
                    choice.AddCondition(tieCond);
            }

            return choice;
        }

        private static string ExtractConditions(string expr, List<ScriptedCondition> conditions)
        {
            Match match;
            // Because of the `^` anchor, each pass removes only the leading bracket block, and the
            // loop stops at the first text that is not a bracket.
            while ((match = RCondition.Match(expr)).Success)
            {
                var condComp = match.Groups[1].Value;
                conditions.Add(ScriptedCondition.Parse(condComp));
                expr = RCondition.Replace(expr, "");
            }

            return expr;
        }

        private static string ExtractEffects(string expr, List<ScriptedEffect> effects)
        {
            int lastArrow;
            // Splitting at the last arrow each time collects effects from right to left, which is
            // why Parse reverses the list afterwards.
            while ((lastArrow = expr.LastIndexOf("->", StringComparison.Ordinal)) > -1)
            {
                var effectComp = expr.Substring(lastArrow + 2).Trim();
                effects.Add(ScriptedEffect.Parse(effectComp));

                expr = expr.Substring(0, lastArrow).Trim();
            }

            return expr;
        }

        private static string ExtractCosts(string expr, ScriptedChoice choice)
        {
            Match match;
            // Each leading parenthesised block may hold several costs, all of which are added to
            // BaseCost.
            while ((match = RCost.Match(expr)).Success)
            {
                var costExpr = match.Groups[1].Value;
                foreach (var cost in Cost.ParseMultiple(costExpr))
                    choice.AddCost(cost);

                expr = RCost.Replace(expr, "");
            }

            return expr;
        }

        private static string ExtractName(string expr, ScriptedChoice choice)
        {
            // Whatever text is left, trimmed, is the English name; the localization key is derived
            // from it with the "choice" prefix, so renaming the text changes ChoiceID.
            var name = expr.Trim();
            var key = Localization.TextToID("choice", name);
            choice.ChoiceID = key;
            choice.LText = Localization.LS(key, name);
            return name;
        }

        /// <summary>
        /// Refers to the choice listed just before this one in the owning
        /// <see cref="ScriptedEvent"/>'s choices.
        /// </summary>
        public ScriptedChoice? Previous
        {
            get
            {
                // This is null for the first choice, and also when this choice is not in its
                // owner's list, because IndexOf then returns -1.
                int index = Owner.Choices.IndexOf(this);
                if (index <= 0)
                    return null;
                return Owner.Choices[index - 1];
            }
        }

        /// <summary>
        /// Refers to <see cref="ScriptedEvent.Choices"/>[i-n].
        /// </summary>
        public ScriptedChoice? NthAbove(int n)
        {
            int index = Owner.Choices.IndexOf(this);
            // For example, at index 3 with n=2 this returns Choices[1], and n=0 returns this
            // choice. A choice missing from the list gives -1, so any n of 0 or more returns null.
            if (index < n)
                return null;
            return Owner.Choices[index - n];
        }

        public IEnumerable<ScriptedChoice> AllAbove()
        {
            var index = Owner.Choices.IndexOf(this);
            // Take with -1 yields nothing, so a choice missing from the list has no choices above
            // it.
            return Owner.Choices.Take(index);
        }

        /// <summary>
        /// Each access re-runs every condition's script check; only a Hidden result makes the
        /// choice unavailable.
        /// </summary>
        public bool IsAvailable
            => Conditions.All(c => c.Check().status != ConditionResult.Status.Hidden);

        public bool IsLocked
            => Conditions.Any(c => c.Check().status == ConditionResult.Status.Locked);

        /// <summary>
        /// Collects the reason given by each condition that currently reports Locked.
        /// </summary>
        public IEnumerable<LocalizedString> LockedReasons =>
            Conditions
                .Select(c => c.Check())
                .Where(r => r.status == ConditionResult.Status.Locked)
                .Select(r => r.lockedBecause)!;

        /// <summary>
        /// Modifiers are applied on every call, so the result follows the current modifier state
        /// rather than a stored value.
        /// </summary>
        public CompoundCost GetCost() => BaseCost
            .IncludingModifiers("everything");

        /// <summary>
        /// Returns the sprite of the last visible condition of this choice that has one.
        /// </summary>
        public Sprite? GetConditionSprite() => Conditions
            .Aggregate<ScriptedCondition, Sprite?>(null, (spr, cnd) =>
            {
                // Status values above zero are Locked and Unlocked. A later visible condition with
                // a sprite replaces an earlier one's sprite.
                var result = cnd.Check();
                return (result.status > 0 && result.sprite != null)
                    ? result.sprite
                    : spr;
            });

        public string? GetCostsDescription()
        {
            var result = GetCost()
                .Costs
                .Select(c => c.Description(CostDescriptionFlags.SkipZero | CostDescriptionFlags.LongForm))
                .Where(d => !string.IsNullOrEmpty(d))
                .Select(Localization.MakeSentence)
                .JoinToString(" ")
                .Trim();

            // Null stands for "no cost to describe", which happens when every cost describes as
            // empty with SkipZero set.
            return string.IsNullOrEmpty(result) ? null : result;
        }

        public string? GetEffectsDescription()
        {
            // Unlike the cost description, this returns an empty string when no effect has a
            // description, not null.
            var result = Effects.Select(e => e.LDescription)
                .Where(d => d != null)
                .Select(Localization.MakeSentence)
                .JoinToString(" ");

            return result;
        }

        public IEnumerable<IUIBlock> GetTooltip()
        {
            // The list is built when enumeration starts; blank split labels are placed only
            // between blocks, so three tooltips give block, label, block, label, block.
            var blocks = Effects
                .Select(e => e.LTooltipText)
                .Where(tt => tt != null)
                .Select(text => Block.Text(text))
                .Cast<IUIBlock>()
                .ToList();

            bool first = true;
            foreach (var blk in blocks)
            {
                if (!first)
                    yield return new BSplitLabel("");

                yield return blk;
                first = false;
            }
        }

        public void Apply(ScriptedEventOp op)
        {
            if (!Effects.Any())
            {
                // The event did not have any effects, including any optional ones.
                // To make sure the player sees the event still (with it pausing
                // again), we need to leave it unresolved despite making a choice.
                Owner.LeaveUnresolved();
            }

            // Effects run before any cost is paid, each through the command issuer.
            var world = Owner.World;
            Effects.ForEach(e => e.Apply(world));

            
            foreach (var cost in this.GetCost().Costs)
                world.Only<CommandIssuer>().Issue(new PayCost(world, cost));

            // This also runs when there are no effects. The starting command is cast directly to
            // RunEvent, so any other command type would throw an invalid cast.
            if (!Effects.Any(e => e.IsConsequential))
                ((Commands.Explicit.RunEvent)op.StartingCommand).MakeImplicit();
        }

        /// <summary>
        /// Wraps a raw scripting object; the fluent return allows chained adds.
        /// </summary>
        public ScriptedChoice AddEffect(object pyEffect)
        {
            AddEffect(new ScriptedEffect(pyEffect));
            return this;
        }

        public void AddEffect(ScriptedEffect effect)
        {
            Effects.Add(effect);
            // Bind comes after Add, so the script sees a choice that already lists this effect.
            effect.Bind(this);
        }

        public ScriptedChoice AddCondition(object pyCondition)
        {
            AddCondition(new ScriptedCondition(pyCondition));
            return this;
        }

        public void AddCondition(ScriptedCondition cond)
        {
            Conditions.Add(cond);
            cond.Bind(this);
        }

        private static readonly Regex RCondition =
            new Regex(@"^\s*\[(.+?)\]");

        private static readonly Regex REffect =
            new Regex(@"->\s+(.+?)\s*$");

        private static readonly Regex RCost =
            new Regex(@"^\s*\((.+?)\)");

        /// <summary>
        /// Adds <paramref name="newCost"/> to this choice's cost to apply.
        /// </summary>
        public ScriptedChoice AddCost(ISingleCost newCost)
        {
            // Costs accumulate via CompoundCost's + operator; modifiers are applied only later, in
            // GetCost.
            BaseCost += newCost;
            return this;
        }
    }
}
