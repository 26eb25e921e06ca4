/*
 * Model behind the tutorial box view: it holds the current box contents, built from a Python
 * dictionary, and passes step completion, errors and checklist updates to the view as events or
 * animations. Update replaces the contents and triggers a change so the view redraws. Reset
 * reloads the autosave. While this model is a state source, it asks for game state overrides that
 * tuck the HUD shelf away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Animations;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Persistence;
using Slipways.Main.Scripts;
using Slipways.Main.States;
using Slipways.Main.Tutorials.Views;
using UnityEngine;

namespace Slipways.Main.Tutorials
{
    [Transient]
    [SpawnsView(typeof(VTutorialBox))]
    public class UIMTutorialBox : Model, IStateSource
    {
        public class TutorialBoxContents
        {
            public string Character { get; set; } = "droid";
            public string Pose { get; set; } = "neutral";
            public string Header { get; set; }
            public string Text { get; set; }
            public string Button { get; set; }
            public string ResetButton { get; set; }
            public Action WhenAdvanced { get; set; }
            public List<(string, string)> Checklist { get; set; }

            /// <summary>
            /// Fills properties from the script dictionary; only the "checklist" entry needs a
            /// custom conversion.
            /// </summary>
            public static TutorialBoxContents From(IDictionary<object, object> dict)
            {
                return ScriptHelpers.FillFieldsFromPythonDict(new TutorialBoxContents(), dict, conversions: new()
                {
                    ["checklist"] = (pyObj) =>
                    {
                        var output = new List<(string, string)>();
                        var list = (System.Collections.IList)pyObj;
                        // Each row that is a list becomes a pair of its first two elements as
                        // strings, and other items are skipped, so [["a","b"], "x"] yields the
                        // single pair ("a","b").
                        foreach (var item in list)
                        {
                            if (item is IList<object> itemsAsList)
                            {
                                var rowVals = itemsAsList.Select(i => i.ToString()).ToArray();
                                output.Add((rowVals[0], rowVals[1]));
                            }
                        }
                        return output;
                    }
                });
            }
        }

        public static class Events
        {
            public static readonly Event<string> ErrorAppeared = new("ErrorAppeared");
            public static readonly Event<Model> ErrorDismissed = new("ErrorDismissed");
            public static readonly Event<(string, bool)> ChecklistChange = new("ChecklistChange");
        }

        public TutorialBoxContents Contents { get; private set; }

        public void Update(IDictionary<object, object> newContents)
        {
            // Contents are rebuilt from a fresh object, so fields absent from the new dictionary
            // go back to their defaults, such as the "droid" character and the "neutral" pose.
            Contents = TutorialBoxContents.From(newContents);
            TriggerChange();
        }

        public void ShowCompletion()
        {
            AnimationEvents.TriggerAnimation(this, "step_complete");
        }

        public void Reset()
        {
            // Resets by reloading the autosave through SavingLoading, not by clearing the seen
            // tutorials.
            World.Only<SavingLoading>().LoadFromAutosave();
        }

        public void ShowError(string text)
        {
            Trigger(Events.ErrorAppeared, text);
        }

        public void DismissError()
        {
            Trigger(Events.ErrorDismissed, this);
        }

        public void UpdateChecklist(string checklistItem, bool isChecked)
        {
            Trigger(Events.ChecklistChange, (checklistItem, isChecked));
        }

        public GameStateOverrides DesiredGameState()
        {
            // Passes 20 to GameStateOverrides.Make as given and tucks the shelf part of the HUD.
            return GameStateOverrides.Make(20).Tuck(HUDPart.Shelf);
        }
    }
}
