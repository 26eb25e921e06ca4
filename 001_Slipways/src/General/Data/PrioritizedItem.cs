/*
 * Base for items ordered by a short priority, with ties broken by creation order so that no two
 * distinct items compare equal.
 */
using System;

namespace Slipways.General.Data {
    public abstract class PrioritizedItem : IComparable<PrioritizedItem>, IComparable {
        private static long s_tieBreaker;
        public long Priority { get; }

        protected PrioritizedItem(short priority) {
            // The priority fills the top 16 bits and a global counter the low 48. Priority 1 with
            // counter 5 gives 0x0001000000000005. A negative priority sets the sign bit and sorts
            // first.
            long priorityLong = ((long)priority) << 48;
            long tieBreaker = s_tieBreaker++;
            Priority = priorityLong | (tieBreaker & 0x0000FFFFFFFFFFFF);
        }

        public int CompareTo(PrioritizedItem other) {
            if (ReferenceEquals(this, other)) {
                return 0;
            } else if (other == null) {
                return 1;
            }
            // Distinct items never return 0.
            return Priority <= other.Priority ? -1 : 1;
        }

        public int CompareTo(object obj) {
            if (obj == null) {
                return 1;
            } else if (ReferenceEquals(this, obj)) {
                return 0;
            } else {
                var prioritizedItem = obj as PrioritizedItem;
                if (prioritizedItem == null) {
                    throw new ArgumentException("Object must be of type PrioritizedItem");
                }

                return CompareTo(prioritizedItem);
            }
        }
    }
}
