/*
 * Lists the context keys an id matches: the id itself, then one copy per dot-separated part with
 * that part replaced by "*". For example, "planet.earth" gives "planet.earth", "*.earth" and
 * "planet.*".
 */
using System.Collections.Generic;

namespace Slipways.General.GameData.Effects
{
    public static class Wildcards
    {
        public static IEnumerable<string> ApplicableContexts(string id)
        {
            yield return id;
            var elements = id.Split('.');
            for (int i = 0; i < elements.Length; i++)
            {
                var element = elements[i];
                elements[i] = "*";
                yield return string.Join(".", elements);
                elements[i] = element;
            }
        }
    }
}
