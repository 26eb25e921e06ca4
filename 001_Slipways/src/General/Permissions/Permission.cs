/*
 * Represents a yes-or-no answer with optional reasons, where each reason is turned into text as
 * soon as a permission is built. Factory methods create allowed or refused values, From refuses
 * when any reason is present, and Disallow and CombineWith fold more reasons or permissions into a
 * new value. The implicit bool conversion lets a permission be tested directly in a condition.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Slipways.General.Localizations;

namespace Slipways.General.Permissions {
    public struct Permission {
        public bool Allowed { get; private set; }

        public List<string> Reasons { get; private set; }

        private Permission(bool allowed, IEnumerable<Reason> reasons) {
            Reasons = reasons != null
                ? reasons.Select(r => r.Format()).ToList()
                : null;
            Allowed = allowed;
        }

        /// <summary>
        /// Always refuses, keeping any reasons already on p and appending the new one; if p has a
        /// list, that same list object is reused and grows.
        /// </summary>
        private Permission(Permission p, Reason newReason) {
            Allowed = false;
            Reasons = p.Reasons ?? new List<string>();
            p.Reasons = null;
            Reasons.Add(newReason.Format());
        }

        /// <summary>
        /// Allowed only if both are; reasons run p1's then p2's, appended into p1's list when both
        /// exist, otherwise whichever list exists, or null.
        /// </summary>
        private Permission(Permission p1, Permission p2) {
            Allowed = p1.Allowed && p2.Allowed;
            if (p1.Reasons != null && p2.Reasons != null) {
                Reasons = p1.Reasons;
                Reasons.AddRange(p2.Reasons);
            } else {
                Reasons = p1.Reasons ?? p2.Reasons;
            }

            p1.Reasons = null;
            p2.Reasons = null;
        }

        public static Permission Yes() {
            return new Permission(true, null);
        }

        public static Permission YesWithReasons(params Reason[] reasons) {
            return new Permission(true, reasons);
        }

        public static Permission YesWithReason(LocalizedString str) {
            return YesWithReasons(new Reason(str));
        }

        public static Permission No(LocalizedString str) {
            return No(new Reason(str));
        }

        public static Permission No(params Reason[] reasons) {
            return new Permission(false, reasons);
        }

        public static Permission NoWithNoReason() {
            return new Permission(false, null);
        }

        public static Permission From(IList<object> reasons) {
            // Each element must be a boxed Reason or null, otherwise the cast throws
            // InvalidCastException during enumeration.
            return From(reasons.Cast<Reason?>());
        }

        public static Permission From(IEnumerable<Reason?> reasons) {
            // Nulls are skipped: [null, r] refuses with r's text, while [null] or an empty
            // sequence allows with no reasons.
            var realReasons = reasons.Where(r => r.HasValue)
                                     .Select(r => r.Value).ToList();
            if (realReasons.Count > 0) {
                return new Permission(false, realReasons);
            }

            return new Permission(true, null);
        }

        public Permission Disallow(Reason reason) {
            return new Permission(this, reason);
        }

        public Permission CombineWith(Permission other) {
            return new Permission(this, other);
        }

        public static implicit operator bool(Permission p) {
            return p.Allowed;
        }

        /// <summary>
        /// Lets a LocalizedString be returned where a Permission is expected, and it always becomes
        /// a refusal.
        /// </summary>
        public static implicit operator Permission(LocalizedString reason) {
            return No(reason);
        }

        public override string ToString() {
            // An allowed value prints only the marker even when it carries reasons; a refusal
            // without reasons prints an empty string.
            return Allowed
                ? "[allowed]"
                : Reasons?.JoinToString("\n") ?? "";
        }
    }

    public struct Reason {
        private readonly LocalizedString _localizedString;

        public Reason(LocalizedString localizedString) {
            _localizedString = localizedString;
        }

        public string Format() {
            return _localizedString.ToString();
        }

        public override string ToString() {
            return Format();
        }

        public static implicit operator Reason(LocalizedString ls) {
            return new Reason(ls);
        }
    }
}
