/*
 * Holds one team's movable goal point with a radius and the mouse button that moves it; Move
 * raises a change so views can follow.
 */
namespace Slipways.Boids {

using UnityEngine;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Teams;

[SpawnsView(typeof(VGoal))]
public class Goal : Model
{
    public Vector3 InitialPosition { get; }
    
    public Vector3 Position { get; private set; }
    public float Radius { get; private set; }
    
    public Team Team { get; }
    
    public int MouseButton { get; }

    public Goal(Team team, int button, Vector3 position, float radius)
    {
        Team = team;
        MouseButton = button;
        Position = InitialPosition = position;
        Radius = radius;
    }

    public void Move(Vector3 to)
    {
        Position = to;
        TriggerChange();
    }

    /// <summary>
    /// Returns a point two radii from the goal, along the negated, normalized cross product of the
    /// ship-to-goal offset with (1, 0, 1).
    /// </summary>
    public Vector3 TargetFor(Vector3 shipPosition, Quaternion shipFacing)
    {
        var fwd = -Vector3.Cross(Position - shipPosition, new Vector3(1, 0, 1)).normalized;
        return Position + Radius * 2 * fwd;
    }
}
}
