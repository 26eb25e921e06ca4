/*
 * Tutorial character view that shows an alien race in place of the droid portrait, spawning a race
 * preview for the character named in the tutorial box contents.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.GameData;
using Slipways.Main.Empires.Races;
using Slipways.Toplevel.Preps.Views.Races;
using UnityEngine;

namespace Slipways.Main.Tutorials.Views
{
    [UsesPrefab("Tutorials/VTutorialAlien")]
    public class VTutorialAlien : View<UIMTutorialBox>, ITutorialCharacterView
    {
        public RectTransform portraitHost;

        protected override void OnInitialize()
        {
            DVDroidPortrait.PreloadPoses();
        }

        protected override void OnMount()
        {
            var character = Target.Contents.Character;

            // The Character string is looked up as a key in the Race data; the preview is placed
            // in portraitHost at 0.75 scale without race info.
            HVRacePreview.Spawn(ViewSystem,
                new HVRacePreview.Settings { Parent = portraitHost, Race = StackedDataDriven<Race>.All[character], Scale = 0.75f, ShowRaceInfo = false });
        }

        public void Pose(string pose)
        {
        }
    }
}
