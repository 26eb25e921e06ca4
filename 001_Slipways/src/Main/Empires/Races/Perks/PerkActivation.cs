/*
 * Applies a perk's effects to the game for as long as this model lives in the world. Only the perk
 * is saved, so effects are applied again both on creation and after a world is restored. Each
 * effect hands back its own undo action through RevertMeWith, and discarding the model runs all of
 * them.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.GameData.Effects;
using Slipways.Main.Technologies;
using System;
using System.Collections.Generic;
using UnityEngine;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Empires.Races.Perks
{
  public class PerkActivation : Model, IEffectActivation
  {
    private PerkActivation() { }
    public PerkActivation(PerkKind perk)
    {
      Perk = perk;
    }

    [Saved] public PerkKind Perk { get; private set; }

    protected override void OnCreate()
    {
      ActivateEffects();
    }

    protected override void OnWorldRestored()
    {
      // The reverter list is not saved, so effects are reapplied after loading to rebuild both the
      // effects and their reverters.
      ActivateEffects();
    }

    private List<Action> _effectReverters = new List<Action>();
    protected override void OnDiscard()
    {
      // Runs, in the order they were registered, the reverters that the effects passed to
      // RevertMeWith.
      _effectReverters.ForEach(r => r());
    }

    private void ActivateEffects()
    {
      foreach (var effect in Perk.Effects)
      {
        effect.Apply(this);
      }
      // Asks the empire to react once all effects are in place, passing an empty node set.
      World.Only<Empire>().React(new HashSet<Things.Nodes.INode>());
    }

    public void RevertMeWith(Action reverter)
    {
      _effectReverters.Add(reverter);
    }

    public DataDriven EffectSource => Perk;
  }
}
