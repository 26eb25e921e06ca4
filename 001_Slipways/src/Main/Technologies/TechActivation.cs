using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.General.GameData.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorsadex;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Technologies
{
  /// <summary>
  /// Links an invented tech to its instantiated effects.
  /// </summary>
  [Transient]
  public class TechActivation : Element<TechSystem>, IEffectActivation
  {
    public TechKind Kind { get; private set; }
    /// <summary>
    /// Active while no other activation suppresses it; one suppressor is enough.
    /// </summary>
    public bool IsActive => !RelatedList(Relations.SuppressedBy).Any();

    /// <summary>
    /// Remembers whether effects are currently applied, so a repeated change event with the same
    /// state does nothing.
    /// </summary>
    Latch<bool> _effectsApplied = false;
    List<Action> _effectReverters = new List<Action>();

    // ReSharper disable once UnusedMember.Local
    TechActivation() { }

    public TechActivation (TechKind kind)
    {
      Kind = kind;
    }

    // Initialization /////////////////////////////////////////////////////

    /// <summary>
    /// Sets up tracking for whether this activation gets suppressed.
    /// </summary>
    protected override void OnInitialize ()
    {
      ListenTo(Relations.SuppressedBy.Events.Changed, ReactToStateChange, this);
      // Runs once straight away so effects apply at creation without waiting for a relation event.
      ReactToStateChange();
    }

    /// <summary>
    /// Clean up: unapply effects when the tech activation goes away.
    /// </summary>
    protected override void OnDiscard ()
    {
      // Reverters run even when the activation was suppressed, in which case the list is already
      // empty and nothing happens.
      DeactivateEffects();
    }

    // Activation

    void ReactToStateChange ()
    {
      if (_effectsApplied.WasNot(IsActive))
      {
        if (IsActive)
           ActivateEffects();
        else DeactivateEffects();
      }
    }

    void ActivateEffects ()
    {
      // Each effect is expected to call RevertMeWith, which is how DeactivateEffects can undo it
      // later.
      foreach (var effect in Kind.Effects)
        effect.Apply(this);
    }

    void DeactivateEffects ()
    {
      _effectReverters.ForEach(r => r());
      // Clearing after running the reverters keeps a second deactivation from undoing effects
      // twice.
      _effectReverters.Clear();
    }

    public DataDriven EffectSource => Kind;
    public void RevertMeWith (Action reverter) => _effectReverters.Add(reverter);

    // Relations

    public static class Relations
    {
      public static readonly RelationPair<TechActivation, TechActivation>
        Suppressing = new RelationPair<TechActivation, TechActivation>(typeof(Relations),
          Arity.Many, "Suppresses", Arity.Many, "SuppressedBy");

      /// <summary>
      /// The tech activation suppresses another tech.
      /// </summary>
      public static readonly Relation<TechActivation, TechActivation> Suppresses =
        Suppressing.LeftToRight;

      /// <summary>
      /// The activation is suppressed by one or more other techs.
      /// </summary>
      public static readonly Relation<TechActivation, TechActivation> SuppressedBy =
        Suppressing.RightToLeft;
    }
  }
}
