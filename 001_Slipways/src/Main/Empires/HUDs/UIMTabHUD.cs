/*
 * Tracks which in-game menu tab is open and creates or discards that tab's model as the player
 * switches. A tab's index is its position in Tabs. Open, Close and ToggleTab all change state
 * through ToggleTab, which discards the current tab before creating the next. TabDiscarded resets
 * the state when the tracked tab goes away by other means. The HUD also recomputes a badge for the
 * technology tab whenever the empire's state or the tech system changes.
 */
using System;
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Localizations;
using Slipways.Main.Empires.Views;
using Slipways.Main.Stats;
using Slipways.Main.States;
using Slipways.Main.Things.Structures;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Tutorials;
using Slipways.Main.Tutorials.HowTo;
using Slipways.Menus.InteractivePages;

namespace Slipways.Main.Empires.HUDs
{
    [Transient]
    [SpawnsView(typeof(VTabHUD))]
    public class UIMTabHUD : Model
    {
        /// <summary>
        /// Order matters because Badge and ToggleTab address tabs by index. Each type needs a
        /// parameterless constructor, since ToggleTab creates it through Activator.CreateInstance.
        /// </summary>
        public readonly static Type[] Tabs = new Type[]
        {
            typeof(UIMIngameMenuTab),
            typeof(UIMStructuresTab),
            typeof(UIMTechnologyTab),
            typeof(UIMStatusTab),
            typeof(UIMHowToPlay),
        };

        public int? OpenedTabIndex { get; private set; }
        public IModel OpenedTab { get; private set; }

        private Latch<HUDBadge> _techBadge = default(HUDBadge);


        protected override void OnInitialize()
        {
            World.Only<Empire>().ListenTo(Empire.Events.StateChanged, UpdateBadges, this);
            World.Only<TechSystem>().ListenTo(Model.Events.AfterChanged, UpdateBadges, this);
            UpdateBadges();
        }

        public HUDBadge Badge(int index)
        {
            // Index 2 is UIMTechnologyTab in Tabs; every other tab returns no badge.
            if (index == 2)
            {
                return _techBadge.Value;
            }
            return null;
        }

        void UpdateBadges()
        {
            // Skips the update until a TechSystem exists and reports IsReady, so an early event
            // leaves the badge unchanged.
            if (World.Any<TechSystem>() == null || !World.Only<TechSystem>().IsReady)
            {
                return;
            }

            // A change notice is sent only when the latch's WasNot check returns true for the
            // newly computed badge.
            if (_techBadge.WasNot(DetermineTechBadge()))
            {
                TriggerChange();
            }
        }

        HUDBadge DetermineTechBadge()
        {
            // total counts initialized techs that pass CanBeInvented(false); visible counts those
            // that also pass CanBeInvented(true). With 4 and 1 the badge reads "1", with 3 and 3
            // it is the important "!", and with no visible techs there is no badge.
            int total = 0, visible = 0;
            foreach (KnownTech knownTech in World.Only<TechSystem>().AllUnlocked)
            {
                if (knownTech.IsInitialized && knownTech.CanBeInvented(false))
                {
                    total++;
                    if (knownTech.CanBeInvented(true))
                    {
                        visible++;
                    }
                }
            }
            if (visible == 0)
            {
                return null;
            }
            if (visible == total)
            {
                return new HUDBadge()
                {
                    important = true,
                    text = "!",
                };
            }
            else
            {
                return new HUDBadge()
                {
                    text = $"{visible}",
                };
            }
        }

        public void Open(Type tabType)
        {
            // Opens every matching index; a type not listed in Tabs does nothing.
            for (int i = 0; i < Tabs.Length; ++i)
            {
                if (Tabs[i] == tabType)
                {
                    Open(i);
                }
            }
        }

        public void Open(int tabIndex)
        {
            if (OpenedTabIndex == tabIndex)
            {
                return;
            }

            ToggleTab(tabIndex);
        }
        public void Close()
        {
            if (OpenedTabIndex != null)
            {
                ToggleTab(OpenedTabIndex.Value);
            }
        }

        public void ToggleTab(int tabIndex)
        {
            // Captured before Discard, because discarding can reach TabDiscarded and clear
            // OpenedTabIndex. The comparison below must use the index that was open on entry.
            int? previousIndex = OpenedTabIndex;
            if (previousIndex != null)
            {
                OpenedTab?.Discard();
            }

            // Choosing the index that is already open only closes it, which is how Close works.
            if (tabIndex != previousIndex)
            {
                // If the entry is null, the index is still recorded but no model is created.
                if (Tabs[tabIndex] != null)
                {
                    Trigger(GameState.Events.UIDismissed, this);

                    IModel tab = (IModel)Activator.CreateInstance(Tabs[tabIndex]);
                    World.Add(tab);
                    OpenedTab = tab;
                    tab.ListenTo(Model.Events.AfterDiscarded, TabDiscarded, this);
                }

                OpenedTabIndex = tabIndex;
                G.Audio.Play(SoundRequest.For(SoundCue.TabOpened).Exclude("ui", 0));
            }
            else
            {
                OpenedTabIndex = null;
            }
            TriggerChange();
        }

        public void TabDiscarded(IModel tab)
        {
            // Reacts only to the tab it currently tracks, so a tracked tab that is discarded from
            // elsewhere clears the open index and plays the closing sound.
            if (tab == OpenedTab)
            {
                G.Audio.Play(SoundRequest.For(SoundCue.TabClosed).Exclude("ui", 0));
                OpenedTab = null;
                OpenedTabIndex = null;
                TriggerChange();
            }
        }
    }
}
