using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Templates.Processors;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Meve.Utilities;
using UnityEngine;
using Meve.Extensions;
using Slipways.General.UI;

using static Slipways.General.Localizations.Localization;
using System;
using TMPro;

namespace Slipways.Toplevel.Preps.Views.Briefings
{
    public class BriefingBlocks
    {
        /// <summary>
        /// Consecutive "goal" entries are gathered and flushed as one checklist panel when a
        /// non-goal entry arrives, and "scoring" entries work the same way. Goals always flush
        /// before scoring when both are pending.
        /// </summary>
        public static IEnumerable<IUIBlock> Generate(
            IList spec, HVBriefingScreen.ItemType[] itemTypes, bool smaller)
        {
            var goalItems = new List<IDictionary<object, object>>();
            var scoringItems = new List<IDictionary<object, object>>();

            // A trailing "end" sentinel makes sure any goals or scoring still pending at the end
            // of the spec are flushed before the loop stops.
            var o = new Dictionary<object, object>() { { "type", "end" } };
            var extendedSpec = spec.OfType<IDictionary<object, object>>().Append(o);
        
            foreach (var dict in extendedSpec)
            {
                string type = (string)dict["type"];

                if (goalItems.Count > 0 &&
                    type != "goal")
                {
                    var goalType = itemTypes.First(it => it.key == "goals");

                    yield return ItemContainer(goalType.bg);
                    yield return ItemHeader(LS("mission.briefing.item_type.goals"), goalType);

                    var checklist = new BChecklist("padding", new Vector4(2, 3, 3, 6), "itemPrefab", "BlkGoalChecklistItem");
                    foreach (var goal in goalItems)
                    {
                        // A goal with a time_limit key is shown as plain coloured text outside the
                        // checklist, and is emitted before the checklist block itself.
                        if (goal.ContainsKey("time_limit"))
                        {
                            var timeLimit = goal["text"].ToString();
                            timeLimit = timeLimit.WithColor(goalType.fg);
                            yield return Block.Text(timeLimit);
                        }
                        else
                        {
                            var goalText = goal["text"].ToString();
                            // Goals without time_limit must provide "comment" (may be null or
                            // empty) and "complete", or the casts and lookups throw.
                            var comment = (string)goal["comment"];
                            bool complete = (bool)goal["complete"];

                            goalText = goalText.WithColor(goalType.fg);
                            if (!string.IsNullOrEmpty(comment))
                            {
                                goalText += " " + $"[s:TooltipLightComment]({comment})[/s]";
                            }

                            checklist.AddItem(goalText, goalText, complete);
                        }
                    }
                    yield return checklist;
                    yield return Block.End();

                    goalItems.Clear();
                }
                
                if (scoringItems.Count > 0 &&
                    type != "scoring")
                {
                    var goalType = itemTypes.First(it => it.key == "scoring");

                    yield return ItemContainer(goalType.bg);
                    yield return ItemHeader(LS("mission.briefing.item_type.scoring"), goalType);
                    foreach (var goal in scoringItems)
                    {
                        string text = goal["text"].ToString();
                        text = text.WithColor(goalType.fg);
                        yield return Block.Text(text);
                    }
                    yield return Block.End();

                    scoringItems.Clear();
                }

                if (type == "briefing_text")
                {
                    string text = dict["text"].ToString();
                    // Prepends a fully transparent alpha tag to the body text.
                    text = "<alpha=#00>" + text;

                    var textStyle = smaller
                        ? TextStyle.BriefingScreenTextSmall
                        : TextStyle.BriefingScreenText;

                    yield return new BText(text, style: textStyle, name: "main_text");
                    // Leaves 12 units of space after the text in the smaller layout and 20
                    // otherwise.
                    yield return Block.Space(smaller ? 12 : 20);
                }
                else if (type == "goal")
                {
                    goalItems.Add(dict);
                }
                else if (type == "scoring")
                {
                    scoringItems.Add(dict);
                }
                else if (type == "explain")
                {
                    string kind = dict["kind"].ToString();
                    string id = dict["id"].ToString();

                    // desc_args must be a list; without it the localized text is formatted with no
                    // arguments.
                    object[] args = dict.ContainsKey("desc_args")
                        ? ((IList<object>) dict["desc_args"]).ToArray()
                        : new object[0];

                    string headerText;
                    string text;
                    
                    if (kind == "custom")
                    {
                        headerText = LS(id + ".header");
                        text = LS(id + ".text", null, args);
                    }
                    else
                    {
                        var resolved = RefExpander.ResolveReference(kind, id);
                        headerText = LS("mission.briefing.item_type." + kind);
                        var descTitle = resolved.descriptionTitle;
                        // Prefers the full description and falls back to the short explanation; a
                        // description title becomes a bold "Title:" prefix.
                        var mainText = resolved.fullDescription ?? resolved.shortExplanation;
                        text = descTitle != null ? $"*{descTitle}:* {mainText}" : mainText;
                    }
                    
                    var goalType = itemTypes.First(it => it.key == "explain");
                    // itemTypes must contain "goals", "scoring" and "explain" keys for any spec
                    // that uses them, since First throws otherwise.
                    text = text.WithColor(goalType.fg);
                    
                    yield return ItemContainer(goalType.bg);
                    yield return ItemHeader(headerText, goalType);
                    yield return new BText(text);
                    yield return Block.End();
                }
                else if (type == "end")
                {
                    // Entries after a real "end" in the spec are ignored as well.
                    yield break;
                }
                else
                {
                    // Unknown types abort generation. Blocks already yielded stay emitted.
                    throw new ArgumentException($"Unrecognized briefing block: '{type}'.");
                }
            }
        }

        public static IUIBlock ItemHeader(string headerText, HVBriefingScreen.ItemType type)
        {
            // The header uses the item's foreground colour tinted 0.9 toward white.
            headerText = headerText.WithColor(type.fg.TintWhite(0.9f));
            headerText = headerText.Uppercase();
            return new BText(headerText, null, null, null, null, null, "BlkBriefingItemHeader");
        }

        public static IUIBlock ItemContainer(Color bg)
        {
            return new BGenericContainer("prefab", "BlkBriefingScreenItem", "bg", bg);
        }
    }
}
