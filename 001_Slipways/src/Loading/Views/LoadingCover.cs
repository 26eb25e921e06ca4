/*
 * Models a loading cover that binds itself to the VLoadingCover found in the scene. While it
 * exists, it asks for a game state with every action and map scrolling disabled. Callers push
 * labels keyed by id, each with a priority, and the label with the highest priority is shown.
 * Every push or pop raises a change so the view refreshes. Loading counts as finished once the
 * scene root reports that setup completed with no errors.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Extensions;
using Slipways.General;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using System.Collections.Generic;

namespace Slipways.Loading.Views
{
    /// <summary>
    /// Model representing a loading screen for deferred loading of content.
    /// </summary>
    [Transient]
    public class LoadingCover : Model, IStateSource
    {
        private List<LoadingLabel> _labels = new List<LoadingLabel>();

        private class LoadingLabel
        {
            public string id;
            public string text;
            public int priority;
        }

        protected override void OnCreate()
        {
            var cover = UnityEngine.Object.FindObjectOfType<VLoadingCover>();
            // Binds the first VLoadingCover in the scene as this model's main view.
            Services.Get<Meve.Worlds.Views.ViewSystem>().BindView(this, cover, isMain:true);
        }

        public bool CheckIfLoaded()
        {
            if (!G.SceneRoot.SetupFinishedWithNoErrors) return false;
            return true;
        }

        public void PushLabel(string id, string label, int priority)
        {
            // Pushing an id that already exists replaces its label instead of adding a duplicate.
            PopLabel(id);
            _labels.Add(new LoadingLabel { id = id, text = label, priority = priority });
            TriggerChange();
        }

        public void PopLabel(string id)
        {
            _labels.RemoveAll(l => l.id == id);
            TriggerChange();
        }

        /// <summary>
        /// The label with the highest priority is shown; with no labels the text is empty.
        /// </summary>
        public string CurrentLabel => _labels.MaxByOrDefault(l => l.priority)?.text ?? "";

        /// <summary>
        /// Requests these overrides at priority 100.
        /// </summary>
        public GameStateOverrides DesiredGameState() => 
            GameStateOverrides.Make(priority: 100).DisableAllActions().Disable(InteractionLayer.MapScrolling);
    }
}
