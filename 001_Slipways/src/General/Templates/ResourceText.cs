/*
 * Builds TextMeshPro rich text that shows resources as sprite icons, either as an input-to-output
 * recipe, as a plain list, or as a signed amount. StringifyInputOutput joins two lists with a plus
 * or arrow sprite. StringifyResources first writes each entry's position within its run of equal
 * resources back into the list. It then either compresses a uniform run of a compressible icon
 * into a count plus one icon, or emits every icon with overlap and vertical offset from
 * DetermineSpacing. SpacingRules holds the em values that differ between the default, input-tag
 * and output-tag layouts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.UI;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.General.Templates
{
    public class ResourceText
    {
        /// <summary>
        /// All amounts are in em. The horizontal ones are subtracted before an icon by writing a
        /// negative space.
        /// </summary>
        public class SpacingRules
        {
            /// <summary>
            /// Vertical shift per position within a run of the same icon. It is zero by default, so
            /// only InputTagSpacing stacks icons.
            /// </summary>
            public float sameTypeVertical;
            public float neutralSpacing = 0.3f;
            public float sameType = 0.5f;
            public float sameTypeBothDimmed = 0.7f;
            public float sameTypePreviousDimmed = 0.6f;
            /// <summary>
            /// Each entry is compared against the lowercased icon name of the first resource.
            /// </summary>
            public string[] compressibleIcons = new string[0];
        }
     
        /// <summary>
        /// Indexed by the tint bits of a resource's flags masked with TintMask, so the masked value
        /// must be 0 to 4. Index 0 adds no tint attribute.
        /// </summary>
        public static readonly string[] TintStrings = {"", "color=\"#666666ff\"", "color=\"#ff6666ff\"", "color=\"#ffffff00\"", "color=\"#888888ff\""};
        public static readonly SpacingRules DefaultSpacing = new SpacingRules();
        /// <summary>
        /// Packs identical input icons tighter and shifts each later one by -0.2em per position.
        /// </summary>
        public static readonly SpacingRules InputTagSpacing = new SpacingRules {sameType = 0.845f, sameTypeVertical = -0.2f};
        /// <summary>
        /// Only runs of these two icons may collapse into a count plus a single icon.
        /// </summary>
        public static readonly SpacingRules OutputTagSpacing = new SpacingRules {compressibleIcons = new[] {"res_s", "res_h"}};
        
        public static string StringifyInputOutput(
            ICollection<DisplayedResource> inputs, 
            ICollection<DisplayedResource> outputs, 
            SpacingRules inputRules = null, 
            SpacingRules outputRules = null, 
            ResourceIOFlags flags = ResourceIOFlags.NormalStyle)
        {
            // The forced arrow needs at least one non-empty side, so two empty lists still produce
            // an empty string.
            bool forceArrow = (flags.HasFlag(ResourceIOFlags.AlwaysShowArrow) && (inputs.Count > 0 || outputs.Count > 0));
            inputRules = inputRules ?? DefaultSpacing;
            outputRules = outputRules ?? DefaultSpacing;

            var finalString = new StringBuilder();

            // Outputs with no inputs get a leading plus sprite instead of an arrow, unless the
            // arrow is forced.
            if (inputs.Count == 0 && outputs.Count > 0 && !forceArrow)
                finalString.Append("<sprite name=\"plus\"><space=-0.1em>");

            finalString.Append(StringifyResources(inputs, inputRules));

            // The arrow separates two non-empty sides, or is drawn with one side empty when
            // forced.
            if ((inputs.Count > 0 && outputs.Count > 0) || forceArrow)
            {
                bool dashed = flags.HasFlag(ResourceIOFlags.DashedArrow);
                finalString.Append($"<sprite name=\"{(dashed ? "dashedarrow" : "arrow")}\">");
            }

            finalString.Append(StringifyResources(outputs, outputRules));

            var final = finalString.ToString();

            return final;
        }
        
        public static string StringifyResources(IEnumerable<DisplayedResource> resources, SpacingRules rules = null)
        {
            rules = rules ?? DefaultSpacing;

            // The list is materialized so it can be indexed and so group data can be written back
            // into it.
            var resourceList = resources.ToList();
            // This must run before DetermineSpacing, which reads groupSize.
            CountGroupsAndUpdateDRs(resourceList);
            
            // If there are 3 or more of the same compressible resource...
            if (resourceList.Count >= 3 
                && rules.compressibleIcons.Contains(resourceList[0].icon.ToLowerInvariant())
                && resourceList.All(r => r.icon == resourceList[0].icon))
            {
                var both = resourceList[0];
                // The first entry's tint is used for the whole compressed run.
                var tintTag = TintStrings[(int) (both.flags & ResourceDisplayFlags.TintMask)];
                var countString = resourceList.Count.ToString();
                countString += both.resource.Suffix;
                // The count text takes the resource's text color tinted 40% toward white.
                countString = TextStyle.ResourceCount.Apply(countString.WithColor(both.resource.TextColor.TintWhite(0.4f)));

                // then return a simple "5***" representation instead.
                return countString + $"<sprite name=\"{both.icon}\" {tintTag}>";
            }
                        
            // Otherwise, return the whole buncha spaces & icons that the game expects
            StringBuilder resourceTag = new StringBuilder();
            
            for (int i = 0; i < resourceList.Count; i++)
            {
                DisplayedResource current = resourceList[i];
                // For example, with InputTagSpacing the third identical icon gets 0.845em of
                // overlap and a -0.4em offset.
                var (letterSpacing, spriteVoffset) = DetermineSpacing(rules, current, resourceList, i);
                
                // Add spacing before
                if (letterSpacing > 0)
                    resourceTag.Append($"<space=-{letterSpacing.ToString(CultureInfo.InvariantCulture)}em>");
 
                // Add tint for this resource
                var tintTag = TintStrings[(int) (current.flags & ResourceDisplayFlags.TintMask)];
                string sprite = $"<sprite name=\"{current.icon}\" {tintTag}>";
                // The sprite is wrapped in voffset only when the offset is non-zero, which keeps
                // untagged output free of extra tags.
                if (spriteVoffset != 0)
                {
                    var vOffsetStr = spriteVoffset.ToString(CultureInfo.InvariantCulture);
                    sprite = $"<voffset={vOffsetStr}em>{sprite}</voffset>";
                }
                resourceTag.Append(sprite);

                // The crossed-out and locked overlays are appended after the icon, in that order.
                if(current.flags.HasFlag(ResourceDisplayFlags.CrossedOut))
                    resourceTag.Append("<sprite name=\"crossout\">");
                
                if (current.flags.HasFlag(ResourceDisplayFlags.Locked))
                    resourceTag.Append("<sprite name=\"locked\">");
            }

            return resourceTag.ToString();
        }

        /// <summary>
        /// Marks runs of consecutive entries whose Resource compares equal with !=. Looping up to
        /// drs.Count with a null resource acts as a sentinel, so the last run is also flushed.
        /// Starting groupStart at 10000 means the change at i=0 updates nothing. For example, with
        /// A, A, B: at i=2 both A entries get groupSize 2 and indices 0 and 1, and at i=3 B gets
        /// groupSize 1.
        /// </summary>
        private static void CountGroupsAndUpdateDRs(List<DisplayedResource> drs)
        {
            int groupStart = 10000;
            Resource groupResource = null;
            
            for (int i = 0; i <= drs.Count; ++i)
            {
                var resource = i >= drs.Count ? null : drs[i].resource;
                if (resource != groupResource)
                {
                    var groupSize = i - groupStart;
                    for (int j = groupStart; j < i; ++j)
                    {
                        // DisplayedResource is a struct, since the code uses it as a nullable, so
                        // it is copied, changed and stored back.
                        var updatedDr = drs[j];
                        updatedDr.indexInGroup = j - groupStart;
                        updatedDr.groupSize = groupSize;
                        drs[j] = updatedDr;
                    }

                    groupStart = i;
                    groupResource = resource;
                }
            }
        }
        
        /// <summary>
        /// Returns the overlap before an icon and its vertical offset, based on the previous entry
        /// and how many identical icons come directly before it.
        /// </summary>
        private static (float letterSpacing, float spriteVoffset) DetermineSpacing(SpacingRules rules, DisplayedResource current, List<DisplayedResource> list, int index)
        {
            DisplayedResource? previous = index <= 0 ? (DisplayedResource?) null : list[index - 1];
            // The first entry gets no overlap and no offset.
            if (previous == null)
                return (0f, 0f); // No change
            var pr = previous.Value;

            // A change of icon gets neutral spacing and no vertical stacking.
            if (current.icon != pr.icon)
                return (rules.neutralSpacing, 0f); // Different icon types, just do neutral spacing

            // An entry counts as dimmed only when its tint bits equal GrayedOut exactly.
            var currDim = (current.flags & ResourceDisplayFlags.TintMask) == ResourceDisplayFlags.GrayedOut;
            var prevDim = (pr.flags & ResourceDisplayFlags.TintMask) == ResourceDisplayFlags.GrayedOut;
            // Counts how many entries directly before this one share its icon. For example, the
            // third icon in a run gets 2. This count goes by icon, while groupSize goes by
            // resource.
            int currentIndex = 0;
            for (int i = index - 1; i >= 0; --i, ++currentIndex)
            {
                if (list[i].icon != current.icon)
                    break;
            }

            var vOffset = rules.sameTypeVertical;
            // For runs longer than 4 the step is scaled down so the stack stays close to four
            // steps high. For example, with groupSize 8 a step of -0.2 becomes -0.1.
            if (current.groupSize > 4)
                vOffset *= 4 / (float) current.groupSize;
            
            // Both dimmed is checked first. When only the current entry is dimmed, the plain
            // sameType spacing is used.
            if (prevDim && currDim)
                return (rules.sameTypeBothDimmed, vOffset * currentIndex);
            if (prevDim)
                return (rules.sameTypePreviousDimmed, vOffset * currentIndex);
            return (rules.sameType, vOffset * currentIndex);
        }
        
        public static string StringifyResources(IEnumerable<Resource> resources)
        {
            // Wraps plain resources with default flags and the default spacing rules.
            return StringifyResources(resources.Select(r => new DisplayedResource{resource = r, icon = r.Icon}));
        }
        
        public static string Delta(Resource resource, float amount, float whiteTint = 0, float blackTint = 0)
        {
            var color = resource.TextColor;
            color = color.TintWhite(whiteTint);
            color = color.TintBlack(blackTint);
            // The format always shows a sign: 2.5 gives "+2.5", -1 gives "-1", 0 gives "+0", and
            // 0.5 gives "+.5" because "#.#" drops the leading zero.
            var colorized = $"{amount:+#.#;-#.#;+0}{resource.Suffix}".WithColor(color);
            // nobr keeps the amount and its icon on one line.
            return $"<nobr>{colorized} <space=-0.1em>{resource.SpriteText}</nobr>";
        }
        
        public static string StringifyResource(Resource resource)
        {
            return $"<sprite name=\"{resource.Icon}\">";
        }
    }
}
