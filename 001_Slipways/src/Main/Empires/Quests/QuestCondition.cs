/*
 * Keeps an empire's active quests as child elements, one NewStyleQuest per registered
 * GlobalCondition. Register wraps a condition in a new quest and adds it. Deregister finds the
 * first quest wrapping that same condition and discards it, and throws if none matches. On
 * initialization each quest reads its council member from the condition's script object, and
 * QuestsAssignedTo filters on that member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General.Animations;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using static Slipways.General.G;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Views;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.NewViews;
using Slipways.Main.Technologies;

using Meve.Randomizing;
using Slipways.Main.Empires.Races.Views;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Empires.Quests {
    // Permanent element container that keeps track of the player's active quests.
    public class NewStyleQuests : Element<Empire> {
        public IEnumerable<NewStyleQuest> ActiveQuests => Elements<NewStyleQuest>();

        public IEnumerable<NewStyleQuest> QuestsAssignedTo(CouncilMember member) {
            // Member is only set once a quest's OnInitialize has run, so only such quests can
            // match.
            return Elements<NewStyleQuest>().Where(q => q.Member == member);
        }

        /// <summary>
        /// Duplicates are not checked, so registering one condition twice adds two quests.
        /// </summary>
        public void Register(GlobalCondition questCondition) {
            AddElement<NewStyleQuest>(new NewStyleQuest(questCondition));
        }
        
        public void Deregister(GlobalCondition questCondition) {
            // Matches by equality on the condition, and only the first match is removed.
            var e = Elements<NewStyleQuest>().FirstOrDefault(q => q.QuestCondition == questCondition);
            if (e == null) {
                throw new InvalidOperationException("The provided condition to be removed does not match a registered quest.");
            }
            e.Discard();
        }
    }
    
    [Transient]
    public class NewStyleQuest : Element<NewStyleQuests> {
        public GlobalCondition QuestCondition { get; }

        public NewStyleQuest(GlobalCondition questCondition) {
            QuestCondition = questCondition;
        }
        /// <summary>
        /// Set from the script in OnInitialize, not in the constructor.
        /// </summary>
        public CouncilMember Member { get; private set; }
        public CondInfo Info => QuestCondition.Info;

        protected override void OnInitialize() {
            // Reads the "_member" property of the condition's Python object.
            Member = Scripting.GetPropertyOf<CouncilMember>(QuestCondition.PythonObject, "_member");
        }
    }

}
