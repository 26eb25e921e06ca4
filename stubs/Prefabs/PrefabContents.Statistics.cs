// Stand-in content of the game's prefabs (see PrefabContents.cs): the statistics window and its blocks.
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Checkboxes;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.LayoutExtensions;
using Slipways.Main.Achievements.Views;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing;
using UnityEngine;
using UnityEngine.UI;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>
        /// The statistics window (the fullscreen tabbed window), as big as the screen, whose blocks its
        /// own group lays out; and its blocks, each as big as what it holds, which its own group lays
        /// out: a window's contents, a combobox's texts (the combobox its own button), the tab contents'
        /// list (flexible, as the tab asks), the run and achievement filters' lists, a row's blocks, the
        /// achievement list, a run list's runs and a run's summary; so the D-pad moves from the tab
        /// chooser down through a tab to the close button. The tab chooser is as wide as its text (not
        /// lined up with the close button below the tab), and a checkbox lays out its mark and label
        /// and is its own pad area.
        /// </summary>
        private static void Statistics()
        {
            Placeholders.Contents<HVFullscreenTabbedWindow>(window =>
            {
                window.mainTransform = (RectTransform)window.transform;
                window.mainTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
                window.blockHost = Host(window, window.blockHost);
            });
            Placeholders.Contents<BlkWindow>(window => window.targetContainer = (RectTransform)window.transform);
            Placeholders.Contents<BlkHVCombobox>(combo =>
            {
                combo.unityButton = Own<Button>(combo, combo.unityButton);
                combo.gameObject.AddComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
            });
            Placeholders.Contents<BlkHVCheckbox>(checkbox =>
            {
                checkbox.gameObject.AddComponent<HorizontalLayoutGroup>();
                Object.Destroy(checkbox.gamepadArea.gameObject);
                checkbox.gamepadArea = checkbox.transform;
            });
            Placeholders.Contents<BlkHVTabContents>(tabs =>
            {
                tabs.contentsHost = Host(tabs, tabs.contentsHost);
                tabs.layout = Own<LayoutElement>(tabs, tabs.layout);
            });
            Placeholders.Contents<BlkHVFilteringSelections>(filters => filters.contents = Host(filters, filters.contents));
            Placeholders.Contents<BlkHVFilteringAchievements>(filters => filters.contents = Host(filters, filters.contents));
            Placeholders.Contents<BlkHorizontal>(row =>
            {
                Object.Destroy(row.container.gameObject);
                row.container = (RectTransform)row.transform;
                row.hGroup = Own<HGroup>(row, row.hGroup);
                row.layout = Own<LayoutElement>(row, row.layout);
            });
            Placeholders.Contents<BlkHVAchievementList>(list => list.contentHost = Host(list, list.contentHost));
            Placeholders.Contents<BlkHVRunList>(runs => runs.runHost = Host(runs, runs.runHost));
            Placeholders.Contents<HVRunView>(run => run.summaryHost = Host(run, run.summaryHost));
        }

        /// <summary>The block itself, whose own group lays out what it holds, in place of the blank host
        /// the placeholder gave it.</summary>
        private static RectTransform Host(Component block, Component blank)
        {
            Own<VerticalLayoutGroup>(block, blank).childForceExpandHeight = false;
            return (RectTransform)block.transform;
        }

        /// <summary>The block's own component in place of the blank one the placeholder gave it.</summary>
        private static T Own<T>(Component block, Component blank) where T : Component
        {
            Object.Destroy(blank.gameObject);
            return block.gameObject.AddComponent<T>();
        }
    }
}
