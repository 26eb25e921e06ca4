/*
 * Splits the slipgate loop volume across the planet's connections and lowers ambience as their
 * number grows; both values are computed once at initialization.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Audio;
using Slipways.Main.Zooms.Planets;
using UnityEngine;

#nullable enable

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

[Transient]
public class CloseupSoundBalance : Meve.Worlds.Elements.Element<PlanetZoom>
{
    public float IndividualSlipgateVolume { get; private set; }
    public float AmbienceVolume           { get; private set; }

    protected override void OnInitialize()
    {
        int count = ParentModel.Planet.Connections.Count;

        if (count == 0)
        {
            AmbienceVolume           = 1;
            IndividualSlipgateVolume = 0;
            return;
        }

        // One connection gives 1, two give 2.02 (1.01 each), and the total approaches 4. Ambience
        // drops 0.2 per extra connection and reaches 0 at six connections.
        float totalSlipgateVolume = 4 - 3 * Mathf.Pow(0.66f, count - 1);

        AmbienceVolume           = Mathf.Clamp01(1 - (count - 1) * 0.2f);
        IndividualSlipgateVolume = totalSlipgateVolume / count;
    }
}
