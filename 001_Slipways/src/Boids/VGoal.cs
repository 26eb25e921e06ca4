/*
 * Shows a goal as a translucent sphere tinted with its team's secondary colour (alpha 0.2). It
 * moves the goal to the clicked point when the goal's mouse button is pressed, and repositions
 * itself whenever the goal model reports a change.
 */
namespace Slipways.Boids {

using Meve.BuiltinServices;
using Meve.Randomizing;
using UnityEngine;
using Meve.Worlds.Models;
using Meve.Worlds.Views;

public class VGoal : View<Goal>
{
    public MeshRenderer sphereRenderer;

    protected override void OnInitialize()
    {
        InitializeView();
        
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(Target.MouseButton)) {
            // Projects the mouse onto the plane at the goal's initial z, then jitters z by up to 2
            // either way.
            var posAt0 = Services.Get<CameraService>().WorldPositionFromScreenAtZ(Input.mousePosition, Target.InitialPosition.z);
            posAt0.z += Randomness.Float(-2, 2);
            Target.Move(posAt0);
        }
    }

    void InitializeView()
    {
        var teamColor = Target.Team.SecondaryColor;
        teamColor.a = 0.2f;
        sphereRenderer.material.SetColor("_BaseColor", teamColor);
        UpdateView();
    }

    void UpdateView()
    {
        transform.position = Target.Position;
    }
}
}
