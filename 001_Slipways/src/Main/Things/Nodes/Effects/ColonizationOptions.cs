/*
 * Node effect that edits a list of industry kinds. The private constructors store either an array
 * of kinds, a filter or a replacer, together with an operation, and the static factories choose
 * the pairing; the string overloads look kinds up in IndustryKind.All by ID. ApplyTo then runs the
 * stored operation on the given list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public class ColonizationOptions : INodeEffect
{
    private enum ListOperation
    {
        Add,
        Remove,
        AddFirst,
        RemoveAll,
        RemoveMatching,
        ReplaceMatching,
    }
    
    /// <summary>
    /// Set only by the kind-based constructors; null when the effect was built from a filter or a
    /// replacer.
    /// </summary>
    public IndustryKind[] Kinds { get; }
    private ListOperation Operation { get; }

    /// <summary>
    /// Used only by RemoveMatching, just as Replacer is used only by ReplaceMatching.
    /// </summary>
    public Func<IndustryKind, bool> Filter { get; }
    
    public Func<IndustryKind, IndustryKind> Replacer { get; }

    private ColonizationOptions(IndustryKind kind, ListOperation op)
    {
        Kinds = new[] { kind };
        Operation = op;
    }

    private ColonizationOptions(IEnumerable<IndustryKind> kinds, ListOperation op)
    {
        Kinds = kinds.ToArray();
        Operation = op;
    }

    private ColonizationOptions(Func<IndustryKind, bool> filter, ListOperation op)
    {
        Filter = filter;
        Operation = op;
    }

    private ColonizationOptions(Func<IndustryKind, IndustryKind> replacer, ListOperation op)
    {
        Replacer = replacer;
        Operation = op;
    }


    public static ColonizationOptions Add(string kindId)
    {
        return Add(IndustryKind.All[kindId]);
    }
    
    public static ColonizationOptions AddFirst(string kindId)
    {
        return AddFirst(IndustryKind.All[kindId]);
    }
    
    public static ColonizationOptions Remove(string kindId)
    {
        return Remove(IndustryKind.All[kindId]);
    }


    public static ColonizationOptions Add(IndustryKind kind)
    {
        return new ColonizationOptions(kind, ListOperation.Add);
    }
    
    public static ColonizationOptions AddFirst(IndustryKind kind)
    {
        return new ColonizationOptions(kind, ListOperation.AddFirst);
    }
    
    public static ColonizationOptions Remove(IndustryKind kind)
    {
        return new ColonizationOptions(kind, ListOperation.Remove);
    }

    public static ColonizationOptions RemoveAll()
    {
        // Carries an empty kinds array; ApplyTo just clears the list.
        return new ColonizationOptions(new IndustryKind[0], ListOperation.RemoveAll);
    }

    /// <summary>
    /// The IDs are resolved when the effect is built, because the constructor copies the lookups
    /// into an array.
    /// </summary>
    public static ColonizationOptions RemoveMany(params string[] kinds)
    {
        return new ColonizationOptions(kinds.Select(k => IndustryKind.All[k]), ListOperation.Remove);
    }

    public static ColonizationOptions RemoveMatching(Func<IndustryKind, bool> filter)
    {
        return new ColonizationOptions(filter, ListOperation.RemoveMatching);
    }

    public static ColonizationOptions ReplaceMatching(Func<IndustryKind, IndustryKind> replacer)
    {
        return new ColonizationOptions(replacer, ListOperation.ReplaceMatching);
    }
    
    
    public void ApplyTo(System.Collections.Generic.List<IndustryKind> industries)
    {
        if (Operation == ListOperation.Add)
        {
            foreach (var ik in Kinds)
            {
                // Skips kinds already present, so adding never creates duplicates.
                if (!industries.Contains(ik))
                {
                    industries.Add(ik);
                }
            }
        } else if (Operation == ListOperation.AddFirst)
        {
            // Walks the kinds in reverse while inserting at the front, so they end up in their
            // original order: kinds [A, B] on list [C] insert B, then A, giving [A, B, C].
            foreach (var ik in Kinds.Reverse())
            {
                if (!industries.Contains(ik))
                {
                    industries.Insert(0, ik);
                }
            }
        } else if (Operation == ListOperation.Remove)
        {
            foreach (var ik in Kinds)
            {
                // List.Remove drops only the first occurrence of each kind and ignores kinds that
                // are not present.
                industries.Remove(ik);
            }
        } else if (Operation == ListOperation.RemoveAll)
        {
            industries.Clear();
        } else if (Operation == ListOperation.RemoveMatching)
        {
            industries.RemoveAll(ik => Filter(ik));
        } else if (Operation == ListOperation.ReplaceMatching)
        {
            for (var i = 0; i < industries.Count; i++)
            {
                var orig = industries[i];
                // A null from the replacer keeps the original kind.
                industries[i] = Replacer(orig) ?? orig;
            }
        }
    }
    public string ShortText => null;
    public int EffectHash => 0;
}
