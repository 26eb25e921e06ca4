/*
 * Transient decoration on a planned structure that highlights whatever lies within Radius of it.
 * On initialize it adds a PotentialHighlighter child and repeats the highlight each time the
 * parent structure reports a change. On discard it clears the highlights.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Probes;
using Slipways.Main.Things.Structures.Views;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing.Decorations {
  [Transient]
  [SpawnsView(typeof(VSensorRangeRing), true)]
  public class SensorRangeRing : Element<PlannedStructure> {
    private PotentialHighlighter _highlighter;
    public float Radius { get; }

    public SensorRangeRing(float radius) {
      Radius = radius;
    }

    protected override void OnInitialize() {
      ParentModel.ListenTo(Model.Events.AfterChanged, UpdatePosition);
      _highlighter = AddElement(new PotentialHighlighter());
    }

    protected override void OnDiscard() {
      _highlighter.Clear();
    }

    public void UpdatePosition() {
      _highlighter.HighlightInRange(ParentModel.Position, Radius);
      TriggerChange();
    }
  }
}
