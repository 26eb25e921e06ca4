/*
 * Collects every TechKind ordered by localized name and builds one block per tech: a separator,
 * the name and its effects description. It runs each block through templating, strips markup tags
 * with RTags and writes the result to the given file, or to the Unity log when no filename is
 * given.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.Main.Technologies;
using UnityEngine;

namespace Slipways.Debugging
{
    public static class InfoLoggers
    {
        /// <summary>
        /// The lazy match stops at the first '&gt;', so "&lt;b&gt;x&lt;/b&gt;" becomes "x" rather
        /// than the whole span being removed.
        /// </summary>
        public static readonly Regex RTags = new Regex(@"<.*?>");

        public static void LogAllTechDescriptions(string filename = null)
        {
            var list = StackedDataDriven<TechKind>.All.Values.OrderBy(t => t.LName);
            StringBuilder sb = new StringBuilder();
            foreach (TechKind tech in list)
            {
                string allText = "\n\n============\n" + tech.LName + ":\n" + tech.LEffectsDescription + "\n";
                allText = G.Templating.ProcessString(allText, null);
                allText = RTags.Replace(allText, "");
                sb.Append(allText);
            }

            if (filename != null)
            {
                System.IO.File.WriteAllText(filename, sb.ToString());
            }
            else
            {
                UnityEngine.Debug.Log(sb.ToString()); 
            }
        }
    }
}
