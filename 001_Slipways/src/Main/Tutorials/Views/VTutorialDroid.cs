/*
 * Shows the droid portrait for a tutorial box. Poses are preloaded on initialization, and a new
 * portrait is spawned and blinked only when the requested pose differs from the last one.
 */
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Tutorials.Views;

[UsesPrefab("Tutorials/VTutorialDroid")]
public class VTutorialDroid : View<UIMTutorialBox>, ITutorialCharacterView
{
    public RectTransform droidHost;

    private Latch<string> _droidPose = new Latch<string>(null);

    protected override void OnInitialize()
    {
        DVDroidPortrait.PreloadPoses();
    }

    public void Pose(string pose)
    {
        if (_droidPose.WasNot(pose))
        {
            // Clears the previous portrait so only one stays under droidHost.
            droidHost.DestroyAllChildrenSafely();

            DVDroidPortrait.Spawn(droidHost, pose)
                           .Blink(1.5f, 0.3f);
        }
    }
}
