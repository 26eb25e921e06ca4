/*
 * Manages the set of races sitting on the council, each held as a CouncilMember element of this
 * model. Membership is built either from a named preset or by drawing random races that no active
 * member already has. Adding or removing a member raises a change notification. Clearing does not
 * raise one. Deactivated members stay stored as elements: only Members filters them out, while
 * Member(race) still finds them.
 */
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using Slipways.Toplevel.Persistent;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Races
{
  public class Council : Model
  {
    /// <summary>
    /// Only members whose IsActive flag is set; inactive elements are kept but hidden here.
    /// </summary>
    public IEnumerable<CouncilMember> Members => Elements<CouncilMember>().Where(m => m.IsActive);

    protected override void OnInitialize()
    {
      // Registers with the world's single Keepsakes instance as soon as the council is
      // initialized.
      World.Only<Keepsakes>().Register(this);
    }

    public bool HasActiveMember(Race race) => Members.Any(m => m.Race == race);
    /// <summary>
    /// Searches every element, active or not, and returns null when the race was never added.
    /// </summary>
    public CouncilMember Member(Race race) => Elements<CouncilMember>().FirstOrDefault(m => m.Race == race);

    public void UsePreset(string preset)
    {
      // Both known presets do the same thing, seating three random races; any other name throws.
      if (preset == "default" || preset == "tutorial")
      {
        AddRandomRaces(3);
      }
      else
      {
        throw new System.InvalidOperationException($"Unknown preset: {preset}.");
      }
    }

    public void Clear() => RemoveAllElements();

    public List<CouncilMember> AddRandomRaces(int count)
    {
      // Materialized up front so that adding members below cannot change the candidate set. A race
      // held only by an inactive member counts as free and can be drawn again.
      var left = Race.All.Values.Where(r => Members.All(m => m.Race != r)).ToArray();
      if (left.Length < count)
      {
        throw new System.InvalidOperationException($"There aren't enough races left.");
      }
      // ToList forces the lazy Select, so every picked race is actually added, and each Add raises
      // its own change.
      return Randomness.PickMany(left, count).Select(Add).ToList();
    }

    public CouncilMember Add(Race race)
    {
      var member = AddElement(new CouncilMember(race));
      TriggerChange();
      return member;
    }

    public void Remove(Race race)
    {
      RemoveElement(Member(race));
      TriggerChange();
    }

    public void RemoveAll()
    {
      // Like Clear, this removes elements without calling TriggerChange.
      RemoveAllElements();
    }
  }
}
