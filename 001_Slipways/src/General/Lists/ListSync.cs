using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using UnityEngine;

namespace Slipways.General.Lists
{
    /// <summary>
    /// Performs various kinds of synchronization between a "real" collection of elements
    /// and a "weightless" reference enumeration of elements.
    /// </summary>
    public static class ListSync
    {
        /// <summary>
        /// Synchronize a real list to a reference list in a way that maintains element ordering.
        ///
        /// Returns <c>true</c> if the actual list was modified.
        /// </summary>
        /// <remarks>
        /// This algorithm is part of a general category of algorithms that are used to solve
        /// Longest Common Subsequence (LCS). Such algorithms are ubiquitous in modern computing.
        ///
        /// A good description and implementation in C# can be found here:
        /// <a href="https://itecnote.com/tecnote/c-identifying-insertions-deletions-and-modifications-in-a-list/"></a>
        /// </remarks>
        public static bool Sync<TElem, TRef>
        (
            this IList<TElem>                    actualList,
            IEnumerable<TRef>               reference,
            Func<TElem, TRef, bool>         compareFn,
            Func<TRef, TElem>               createFn,
            Action<TElem>                   disposeFn
        )
        {
            // The reference is materialized once because the list overload indexes it repeatedly
            // and reads Count twice.
            var referenceList = reference.ToList();
            return Sync(
                actualList, referenceList, compareFn, createFn, disposeFn
            );
        }

        /// <summary>
        /// Synchronize a real list to a reference list in a way that maintains element ordering.
        ///
        /// Returns <c>true</c> if the actual list was modified.
        /// </summary>
        /// <remarks>
        /// This algorithm is part of a general category of algorithms that are used to solve
        /// Longest Common Subsequence (LCS). Such algorithms are ubiquitous in modern computing.
        ///
        /// A good description and implementation in C# can be found here:
        /// <a href="https://itecnote.com/tecnote/c-identifying-insertions-deletions-and-modifications-in-a-list/"></a>
        /// </remarks>
        public static bool Sync<TElem, TRef>
        (
            this IList<TElem>                    actualList,
            IReadOnlyList<TRef>             referenceList,
            Func<TElem, TRef, bool>         compareFn,
            Func<TRef, TElem>               createFn,
            Action<TElem>                   disposeFn
        )
        {
            // Two passes: first collect every index to remove, then insert whatever is still
            // missing. Equal lists make neither pass touch the list and the result is false.
            var modified = false;
            var removedIndices = new List<int>();

            // Track common subsequence missing in the reference list (i.e., elements that
            // we need to remove from the actual list).
            var i = 0;
            var j = 0;
            var istop = actualList.Count;
            var jstop = referenceList.Count;
            while (i < istop && j < jstop) {
                var expected = actualList[i];
                var next = referenceList[j];

                // See if the left lists match current indices.
                if (compareFn(expected, next)) {
                    i++;
                    j++;
                    continue;
                }

                // Find the earliest matching element in the right side.
                // Most important condition here: the match is valid if it's the earliest
                // left element that matches ANY right element. A more naive algorithm
                // would only compare the earliest left element with any later right element
                // which would never match if intervening removals were required. This is a
                // bug that would lead to performance traps (e.g., in the loop of this method)
                // and in the presence of e.g. Transforms leak memory.
                var matchIndex = -1;
                // The reference side is peeked in lockstep with the actual side, so the actual
                // element i is compared against reference j+1, j+2 ... while actual i+1, i+2 ...
                // is compared against reference j.
                var peekNext = j + 1;
                for (var peekLeft = i + 1; peekLeft < istop;) {
                    // If the current actual element shows up later in the reference before the
                    // reference element shows up later in the actual list, the reference element
                    // is treated as an insertion and nothing is removed.
                    if (peekNext < jstop && compareFn(expected, referenceList[peekNext])) {
                        // We find that this peek'ed element ALSO has a match in the reference
                        // list. Therefore, we disregard the current match candidate – which is
                        // likely a match later in the reference list, much further away.
                        matchIndex = -1;
                        break;
                    }
                    if (compareFn(actualList[peekLeft], next)) {
                        matchIndex = peekLeft;
                        break;
                    }

                    peekLeft++;
                    peekNext++;
                }
                // An unmatched reference element is skipped here; the insertion pass creates it
                // later.
                if (matchIndex < 0) {
                    // Nothing to do for this reference element, since it's never used.
                    j++;
                    continue;
                }

                // Remove from the left until but NOT including the found match.
                for (var k = i; k < matchIndex; ++k) {
                    removedIndices.Add(k);
                }
                // The matched actual element is kept, so scanning resumes just past it.
                i = matchIndex + 1;
                j++;
            }

            // Remove any remaining unused elements on the left side.
            if (i < istop) {
                // Trailing actual elements with no reference partner are all dropped, including
                // everything when the reference is empty.
                for (var k = i; k < istop; ++k) {
                    removedIndices.Add(k);
                }
            }

            // Get rid of any leftovers in the actual list.
            var removed = 0;
            // removedIndices is ascending, so each earlier RemoveAt shifts later entries down by
            // one. Example: indices 2 and 5 become removals at 2 and then 4.
            foreach (var actualIndex in removedIndices) {
                modified = true;

                // The "actual" index needs to be adjusted by the number of removals since
                // ---unintuitively--- the removal indices are in reference to the UNPROCESSED
                // right side.
                var index = actualIndex - removed;

                // Dispose of actual element & remove it.
                var obsolete = actualList[index];
                // The element is disposed before it leaves the list, so disposeFn still sees it in
                // place.
                disposeFn(obsolete);
                actualList.RemoveAt(index);
                removed++;
            }

            // Reset iterator since we may have invalidated indices.
            i = 0;
            j = 0;
            // Counts are reread because the removals shrank the actual list.
            istop = actualList.Count;
            jstop = referenceList.Count;

            // Insert any missing elements.
            while (j < jstop) {
                var expected = referenceList[j];
                // Once the surviving actual elements are used up, every remaining reference
                // element is appended.
                if (i < istop) {
                    var next = actualList[i];
                    if (compareFn(next, expected)) {
                        i++;
                        j++;
                        continue;
                    }
                }

                modified = true;
                
                // We know the expected element is not in the left list now, so we create it
                // and inject it into the iterator position. Then we advance all iterators.
                var real = createFn(expected);
                actualList.Insert(i, real);

                i++;
                // istop grows with each insert so that i keeps pointing at the same unprocessed
                // actual element.
                istop++;
                j++;
            }

            return modified;
        }

        /// <summary>
        /// Synchronize a real list to a reference list in a way that maintains element ordering.
        ///
        /// This algorithm uses an over-relaxed recursive approach, which will usually yield
        /// a better result than the "naive" LCS algorithm.
        ///
        /// Returns <c>true</c> if the actual list was modified.
        /// </summary>
        public static bool RecursiveSync<TElem, TRef>
        (
            IList<TElem>                actualList,
            IReadOnlyList<TRef>         referenceList,
            Func<TElem, TRef, bool>     compareFn,
            Func<TRef, TElem>           createFn,
            Action<TElem>               disposeFn
        )
        {
            // A breadth-first search over insert/remove sequences, capped at 256 dequeued states;
            // each state can enqueue up to two children, so the queue is never empty within the
            // budget.
            const int kBudget = 256;
            var queue = new Queue<PossibleList>();
            var bestList = default(PossibleList);

            // Existing elements start with refIndex -1 and are compared through compareFn;
            // inserted placeholders carry no actual element and match only by refIndex.
            queue.Enqueue(new PossibleList {
                ops = new SyncOp[] {},
                candidate = actualList.Select(e => new ElementReference {
                    actual = e,
                    refIndex = -1
                }).ToArray(),
            });

            // NOTE: If this function fails to run within a certain budget of iterations,
            //       we simply fall back to a quick but ultimately worse algorithm that
            //       just evicts everything and starts fresh.
            var budget = kBudget;
            // If the budget runs out, the loop ends with budget at -1; a winner found on the last
            // allowed iteration leaves it at 0.
            while (budget-- > 0) {
                var next = queue.Dequeue();
                var breakpoint =
                    FindBreakingPointInList(next, referenceList, compareFn);

                // No breaks - winner is found.
                if (breakpoint == -1) {
                    bestList = next;
                    break;
                }

                // Branch one inserts the reference element at the breakpoint. This is only
                // possible while the breakpoint is still inside the reference list.
                if (breakpoint < referenceList.Count) {
                    // Insertion into candidate:
                    var nextOps = next.ops.Append(new SyncInsert {
                        insertIndex = breakpoint,
                        refIndex = breakpoint
                    }).ToArray();
                    var nextCandidate = new ElementReference[next.candidate.Length + 1];
                    Array.Copy(next.candidate, 0, nextCandidate, 0, breakpoint);
                    nextCandidate[breakpoint] = new ElementReference { refIndex = breakpoint };
                    Array.Copy(
                        next.candidate, breakpoint,
                        nextCandidate, breakpoint + 1,
                        next.candidate.Length - breakpoint
                    );

                    queue.Enqueue(new PossibleList {
                        candidate = nextCandidate,
                        ops = nextOps
                    });
                }

                // Branch two evicts the candidate element at the breakpoint. This is only possible
                // while the breakpoint is still inside the candidate.
                if (breakpoint < next.candidate.Length) {
                    // Possible evict:
                    var nextOps = next.ops.Append(new SyncRemove {
                        removeIndex = breakpoint
                    }).ToArray();
                    var nextCandidate = next.candidate.Take(breakpoint)
                        .Concat(next.candidate.Skip(breakpoint + 1)).ToArray();

                    queue.Enqueue(new PossibleList {
                        candidate = nextCandidate,
                        ops = nextOps
                    });
                }
            }

            // NOTE: Fall back to another algorithm that is faster but generates worse results.
            //       Since real runs should not hit this, we emit a warning.
            if (budget < 0) {
                Debug.LogWarning("Had to employ fallback in ListSync.RecursiveSync().");
                // The copy lets disposeFn run without iterating the list that is about to be
                // cleared.
                foreach (var elem in actualList.ToList()) disposeFn(elem);
                actualList.Clear();
                foreach (var refElem in referenceList) actualList.Add(createFn(refElem));
                
                return true;
            }

            // Apply all operations.
            foreach (var op in bestList.ops) {
                if (op is SyncInsert insert) {
                    var created = createFn(referenceList[insert.refIndex]);
                    actualList.Insert(insert.insertIndex, created);
                } else if (op is SyncRemove remove) {
                    var evicted = actualList[remove.removeIndex];
                    disposeFn(evicted);
                    actualList.RemoveAt(remove.removeIndex);
                }
            }
            
            // An empty op list means the initial candidate already matched the reference.
            return bestList.ops.Length > 0;
        }

        /// <summary>
        /// Finds the first breaking index where the candidate elements diverges from
        /// the reference list.
        /// </summary>
        private static int FindBreakingPointInList<TElem, TRef>(
            PossibleList                first,
            IReadOnlyList<TRef>         referenceList,
            Func<TElem, TRef, bool>     compareFn)
        {
            for (var i = 0; i < first.candidate.Length; ++i) {
                var possibleMatch = first.candidate[i];

                // Matches the end of the reference list - but not of the candidate list.
                // Indicates a removal.
                if (i >= referenceList.Count) {
                    // The candidate is longer than the reference, so the extra element has to be
                    // evicted.
                    return i;
                }
                var refElem = i < referenceList.Count ? referenceList[i]! : default;
                if (possibleMatch.actual is { } cBase
                    ? !compareFn((TElem) cBase, refElem)
                    : possibleMatch.refIndex != i)
                {
                    // Matches candidate - but not reference list.
                    // Indicates an insertion, but only if this reference element
                    // isn't also in the candidate list somewhere else.
                    return i;
                }
            }

            // The candidate is a prefix of the reference; the first missing position is its
            // length.
            if (referenceList.Count > first.candidate.Length) {
                return first.candidate.Length;
            }

            // Full match! No breakpoint.
            return -1;
        }

        /// <summary>
        /// Synchronize a list in a very unsophisticated way, but guarantee to adhere to a
        /// complicated preference function.
        /// </summary>
        public static bool SafeSync<TElem, TRef>
        (
            this IList<TElem>                actualList,
            IReadOnlyList<TRef>         referenceList,
            Func<TElem, TRef, bool>     compareFn,
            Func<TRef, TElem>           createFn,
            Action<TElem>               disposeFn,
            Comparison<TElem>           preferenceFn,
            Func<IList<TElem>, TRef, int>? findMatchingIndexFn = null,
            Action<TElem, TRef>?        reconcileFn = null
        )
        {
            // Quick check to see if the lists differ in any way. We can short-circuit
            // everything in this case.
            var anyDifferences = actualList.Count != referenceList.Count;
            // Cheap pairwise check so that lists which are already equal are returned untouched,
            // without sorting or reconcile calls.
            if (!anyDifferences) {
                for (var k = 0; k < actualList.Count; ++k) {
                    if (!compareFn(actualList[k], referenceList[k])) {
                        anyDifferences = true;
                        break;
                    }
                }
            }
            if (!anyDifferences) {
                return false;
            }

            var candidateList = new List<TElem>(actualList);
            // Every existing element is pulled into a pool and the list is rebuilt in reference
            // order. The pool is sorted by preferenceFn, so among several matches the most
            // preferred one is taken first.
            actualList.Clear();
            if (preferenceFn != null) {
                candidateList.Sort(preferenceFn);
            }

            // By default the first matching pool element is used, which after sorting is the
            // preferred one.
            findMatchingIndexFn ??=
                (elems, refElem) => elems.IndexWhere(e => compareFn(e, refElem));

            foreach (var refElem in referenceList) {
                var index = findMatchingIndexFn(candidateList, refElem);
                if (index >= 0) {
                    var candidate = candidateList[index];
                    reconcileFn?.Invoke(candidate, refElem);

                    actualList.Add(candidate);
                    // Each pool element is used at most once, so duplicate reference entries
                    // consume separate matches or get created.
                    candidateList.RemoveAt(index);
                    continue;
                }

                var created = createFn(refElem);
                actualList.Add(created);
            }

            // Only unmatched pool elements are disposed; reused ones were moved into actualList.
            foreach (var leftover in candidateList) {
                disposeFn(leftover);
            }

            return true;
        }

        /// <summary>
        /// Synchronizes a value cache.
        /// </summary>
        public static void SyncCache<TElem, TRef>
        (
            IDictionary<TRef, TElem>    dictionary,
            IReadOnlyCollection<TRef>   reference,
            Func<TRef, TElem>           createFn,
            Action<TElem>?              disposeFn = null
        )
        {
            // Missing entries are created first; only after that are stale keys collected.
            foreach (var refElem in reference) {
                if (!dictionary.ContainsKey(refElem)) {
                    dictionary[refElem] = createFn(refElem);
                }
            }

            List<TRef>? removed = null;
            // Stale keys go into a separate list because removing from a dictionary while
            // enumerating its Keys throws.
            foreach (var tuple in dictionary.Keys) {
                if (!reference.Contains(tuple)) {
                    removed ??= new List<TRef>();
                    removed.Add(tuple);
                }
            }

            if (removed != null) {
                foreach (var refElem in removed) {
                    disposeFn?.Invoke(dictionary[refElem]);
                    dictionary.Remove(refElem);
                }
            }
        }
        
        /// <summary>
        /// The possible operations to apply to the list.
        /// </summary>
        private class SyncOp {};
        private class SyncInsert : SyncOp {
            /// <summary>The actual(!) index to insert at.</summary>
            public int insertIndex;
            /// <summary>The index in the candidate list to evaluate and process.</summary>
            public int refIndex;
        };
        private class SyncRemove : SyncOp {
            /// <summary>The candidate(!) index to remove.</summary>
            public int removeIndex;
        };

        /// <summary>
        /// An element in the candidate list.
        /// </summary>
        private struct ElementReference {
            /// <summary>
            /// Null for placeholders inserted by the search; otherwise it holds the existing
            /// element, boxed.
            /// </summary>
            public object   actual;
            public int      refIndex;
        }

        /// <summary>
        /// A possible candidate list (and the operations required to get there).
        /// </summary>
        private struct PossibleList
        {
            public ElementReference[]   candidate;
            public SyncOp[]             ops;
        }
    }
}
