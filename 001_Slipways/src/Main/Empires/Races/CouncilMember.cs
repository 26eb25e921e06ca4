/*
 * Holds one race's seat on the council: its race, satisfaction level, active flag and chosen
 * perks, all saved. Selected perks only take effect when ActivatePerks puts a PerkActivation model
 * into the world for each one. DeactivatePerks discards every activation whose perk belongs to
 * this race. Status changes fire a CouncilMemberStatusChanged trigger as well as a change
 * notification. Level advancement goes through the command issuer rather than changing state here.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;

namespace Slipways.Main.Empires.Races
{
  public class CouncilMember : Element<Council>
  {
    /// <summary>
    /// The parameterless constructor also starts the member as active.
    /// </summary>
    private CouncilMember() { IsActive = true; }
    public CouncilMember(Race race) 
    {
      Race = race;
      IsActive = true;
    }

    [Saved] public Race Race { get; private set; }
    [Saved] public int SatisfactionLevel { get; private set; }
    /// <summary>
    /// Include makes sure a false value is written out; if it were left out, loading would keep the
    /// constructor's true.
    /// </summary>
    [Saved, JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool IsActive { get; private set; }
    [Saved] public List<PerkKind> SelectedPerks { get; private set; } = new List<PerkKind>();
    
    /// <summary>
    /// By default this replaces the selection, so the member holds a single perk. Passing false
    /// appends, and nothing stops the same perk being added twice.
    /// </summary>
    public void SelectPerk(PerkKind perk, bool deselectOthers = true)
    {
      if (deselectOthers)
      {
        DeselectAllPerks();
      }
      SelectedPerks.Add(perk);
    }

    public bool DeselectPerk(PerkKind perk)
    {
      return SelectedPerks.Remove(perk);
    }

    public void DeselectAllPerks()
    {
      SelectedPerks.Clear();
    }

    public void ActivatePerks()
    {
      foreach (var perk in SelectedPerks)
      {
        Debug.Log($"{perk} activated.");
        // One PerkActivation model per selected perk; that model applies the perk's effects when
        // it is created.
        World.Add(new PerkActivation(perk));
      }
    }

    public void DeactivatePerks()
    {
      // ToArray copies the matches before discarding, so the world's collection is not changed
      // while it is being enumerated.
      World.All<PerkActivation>().Where(p => p.Perk.Race == Race).ToArray().ForEach(p => p.Discard());
    }

    /// <summary>
    /// The change is added as given, with no lower or upper bound.
    /// </summary>
    public void ChangeSatisfaction(int byHowMuch)
    {
      SatisfactionLevel += byHowMuch;
      TriggerChange();
    }

    public void AdvanceToNextLevel()
    {
      World.Only<CommandIssuer>().Issue(new AdvanceRaceToNextLevel(World, this));
    }

    public void Activate() => SetActive(true);
    public void Deactivate() => SetActive(false);

    private void SetActive(bool active)
    {
      IsActive = active;
      // The argument array alternates names and values: "member" then this, "status" then the new
      // flag.
      World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.CouncilMemberStatusChanged, new object[]
      {
        "member", this, "status", active
      });
      TriggerChange();
    }
  }
}
