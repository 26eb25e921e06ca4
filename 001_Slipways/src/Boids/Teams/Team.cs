/*
 * Groups one side's ships with its colour palette. Constructing a Team registers it with the
 * flock, and the returned slot becomes Index, which Flock uses to find the opposing team. Colour
 * getters index the palette by TeamColor value.
 */
namespace Slipways.Boids.Teams {

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Meve.Worlds.Models;

public class Team : Model
{
    public Flock Flock { get; }
    public List<VBoidShip> Ships { get; } = new List<VBoidShip>();
    public int Index { get; private set; }

    Color[] _colors;

    public Team(Flock flock, Color[] colors)
    {
        // Copied, so later edits to the caller's array do not change the palette.
        _colors = colors.ToArray();
        Flock = flock;
        Index = flock.Add(this);
    }

    public Color PrimaryColor => _colors[(int)TeamColor.Primary];
    public Color SecondaryColor => _colors[(int)TeamColor.Secondary];
    public Color TertiaryColor => _colors[(int)TeamColor.Tertiary];
    public Color LaserColor => _colors[(int)TeamColor.Laser];
    public Color ExplosionColor => _colors[(int)TeamColor.Explosion];

    public Color Color(TeamColor colorType)
    {
        return _colors[(int)colorType];
    }

    public void Add(VBoidShip ship)
    {
        Ships.Add(ship);
    }

    public void Remove(VBoidShip ship)
    {
        Ships.Remove(ship);
    }
}
}
