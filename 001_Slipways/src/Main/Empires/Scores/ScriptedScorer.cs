/*
 * Wraps a script object as one scoring rule. OnInitialize binds the script's functions to the
 * Script delegates and reads the kind and the optional order once. GetScore then calls the script
 * on each evaluation and tags the result with this scorer as its source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.General.Localizations;
using UnityEngine;


namespace Slipways.Main.Empires.Scores
{
    [Transient]
    public class ScriptedScorer : Element<Scoring>
    {
        /// <summary>
        /// Delegates are filled from the script; fields marked OptionalRule may stay null.
        /// </summary>
        public class Script
        {
            public Func<string> id;
            public Func<ScoreKind> kind;
            public Func<LocalizedString> title;
            public Func<string> description;
            public Func<float, Score> calculateScore;

            [OptionalRule]
            public Func<IList> tags;

            [OptionalRule]
            public Func<Int16> order;
        }

        private Script _rules;
        
        private object _pyRules;
        
        private int _order;
        public ScoreKind Kind { get; private set; }
        /// <summary>
        /// Multipliers get 1000 added, so for orders below 1000 they sort after every addition.
        /// </summary>
        public int Order => (Kind == ScoreKind.Multiplier ? 1000 : 0) + _order;

        private ScriptedScorer() {}
        
        /// <param name="pyRules">The script to run the scoring logic.</param>
        public ScriptedScorer(object pyRules)
        {
            _pyRules = pyRules;
        }
        
        protected override void OnInitialize()
        {
            var scripting = Services.Get<ScriptingService>();

            _rules = scripting.SetupMethodAccess(new Script(), _pyRules);
            Kind = _rules.kind();

            // A missing order counts as 0.
            _order = _rules.order?.Invoke() ?? 0;
        }

        public LocalizedString Title => _rules.title();
        public string Description => _rules.description();
        /// <summary>
        /// Missing tags give an empty sequence.
        /// </summary>
        public IEnumerable<string> Tags => _rules.tags?.Invoke()?.Cast<string>() ?? Enumerable.Empty<string>();
        public Score GetScore(float fraction = 1f)
        {
            // The fraction is passed to the script unchanged; a null result means no score this
            // time.
            var score = _rules.calculateScore(fraction);
            if (score != null)
            {
                score.Source = this;
            }

            return score;
        }
    }
    
}
