/*
 * Wraps one scripted reward for reaching a race level. The Python object it holds is bound to a
 * Script of delegates for its description, and the raw object is handed to the command issuer when
 * the reward is applied.
 */
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.GameData.Effects;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using UnityEngine;

namespace Slipways.Main.Empires.Races
{

  public class LevelReward
  {
    public class Script
    {
      public System.Func<LocalizedString> description;
      public System.Action apply;
      public System.Action revert;
    }

    public int Level { get; }
    public object PythonObject { get; }

    private Script _script;

    public LevelReward(int level, object pythonObject)
    {
      Level = level;
      PythonObject = pythonObject;
      // Binds the script's description, apply and revert delegates to the matching members of the
      // Python object.
      _script = G.Scripting.SetupMethodAccess(new Script(), pythonObject);
    }

    public string LDescription => (string)_script.description();

    public void Apply(CommandIssuer commands)
    {
      // The stored apply delegate is not called here; the command issuer receives the raw Python
      // object as a scripted consequence.
      commands.IssueScriptedConsequence(PythonObject);
    }
  }

}
