/*
 * Loads game constants from the merged Constants data into named properties and computes their
 * effective values with bonuses applied. Each row becomes a float, float-list or string property,
 * and bracketed prefixes can restrict a row to enabled game variants. Bonuses are tweaks on
 * separate per-context bonus properties. A dirtiable cache sums the bonuses of every applicable
 * context, and Float combines the base value with those percentage and flat sums. Bonus properties
 * made on demand survive data reloads, so applied bonuses stay in force.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Collections;
using Meve.Worlds.Persistence.Attributes;
using Meve.Extensions;
using Meve.Worlds.Properties;
using Slipways.Main.Costs;
using Slipways.General.Data;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using Slipways.Main.Scripts;
using Dorsadex;
using Meve;

namespace Slipways.Main.Things.Constants
{
  [Transient]
  public class ConstantRegistry : Meve.Worlds.Models.Model, Slipways.General.GameData.IReloadableData
  {
    /// <summary>
    /// Keyed by property name and bonus type; holds the summed bonus over the applicable bonus
    /// properties and is recalculated once one of them is marked dirty.
    /// </summary>
    DirtiableCache<(string propertyName, BonusType type), string, float> _cachedBonuses;
    /// <summary>
    /// Bonus properties created by ApplyBonus; ReloadData never discards these.
    /// </summary>
    HashSet<string> _adHocProps = new();

    static readonly System.Text.RegularExpressions.Regex RVariantReq =
      new("^\\[([a-zA-Z0-9_:]+)\\]");

    protected override void OnCreate()
    {
      ReloadData();
      Services.Get<ScriptingService>().RegisterPersistentGlobal("constants", this, this);
    }

    protected override void OnInitialize()
    {
     InitializeBonusCache();
    }

    public void ReloadData()
    {
     IReadOnlyList<string> variants = Services.Get<GameSetupService>().EnabledVariants;

     // Starts as every existing property name; names seen again in the data or created by
     // ApplyBonus are removed below, and the rest are discarded.
     HashSet<string> adhocPropsToDiscard = Props.All().Select(prop => prop.Name).ToSet();
     HashSet<string> freshProperties = new();

     foreach (IDataRow row in Dorsadex.DataSources.Data(Services.Get<GameSetupService>().MergedData, "Constants")) {
       bool skip = false;
       string id = row.ID();

       // Strips variant prefixes one at a time, and every one must be enabled: with variant hard
       // enabled, "[hard] mining.rate" becomes "mining.rate"; otherwise the row is skipped.
       while (id.StartsWith("[")) {
         Match match = ConstantRegistry.RVariantReq.Match(id);
         if (!match.Success) {
           throw new Dorsadex.Exceptions.ParseException("ID starts with '[', but does not contain a correct variant condition: " + row.ID());
         }

         string requiredVariant = match.Groups[1].ToString();
         if (!variants.Contains(requiredVariant)) {
           skip = true;
           break;
         }

         id = ConstantRegistry.RVariantReq.Replace(id, "").Trim();
       }

       if (skip) {
         continue;
       }

       // A name already present, whether from before the reload or from an earlier row in this
       // pass, keeps its property and only gets a new base value, so a repeated ID ends up with
       // the last row's value.
       bool alreadyExisted = adhocPropsToDiscard.Contains(id) || freshProperties.Contains(id);
       var isNumber = row.IsNumber("Value");
       // Numbers take precedence; a non-numeric value containing a comma becomes a float list,
       // e.g. "1, 2.5" gives [1, 2.5], and anything else becomes a string.
       var isList = row.String("Value")?.Contains(",") ?? false;

       if (alreadyExisted) {
         if (isNumber) {
           Props.ByName<float>(id).BaseValue = row.Float("Value");
         }
         else if (isList) {
           Props.ByName<List<float>>(id).BaseValue = ParseList(row.String("Value"));
         }
         else {
           Props.ByName<string>(id).BaseValue = row.String("Value");
         }
       }
       else {
         if (isNumber) {
           Props.Make<float>(id, row.Float("Value"));
         }
         else if (isList) {
           Props.Make<List<float>>(id, ParseList(row.String("Value")));
         }
         else {
           Props.Make<string>(id, row.String("Value"));
         }
       }

       freshProperties.Add(id);
     }

     adhocPropsToDiscard.ExceptWith(freshProperties);
     adhocPropsToDiscard.ExceptWith(_adHocProps);
     foreach (string name in adhocPropsToDiscard) {
       Props.Discard(name);
     }

     // Cached bonus sums are dropped so they are recomputed against the reloaded properties.
     _cachedBonuses.Clear();
    }

    List<float> ParseList(string list) => list.Split(',')
      .Select(s => float.Parse(s.Trim())).ToList();

    public float BaseConstant(string name) {
      try {
        return Props.ByName<float>(name).Value;
      }
      catch (KeyNotFoundException) {
        throw new KeyNotFoundException($"Constant '{name}' missing from configuration file.");
      }
    }

    public bool IsPresent(string constantName) {
     return Props.Exists(constantName);
    }

    float this[string name] => BaseConstant(name);

    /**
     * Apply a bonus to the specified property
     */
    public BonusTweak ApplyBonus(string contextName, BonusType type, float bonusAmount) {
      // The bonus property is created on demand at 0 and recorded as ad hoc; its value is 0 plus
      // the Amount of every applied tweak, e.g. bonuses of 10 and 5 give 15.
      string bonusProp = BonusProperty(contextName, type);
      if (!Props.Exists(bonusProp)) {
        Props.Make(bonusProp, 0f);
        _adHocProps.Add(bonusProp);
      }
      Prop<float> bonus = Props.ByName<float>(bonusProp);

      BonusTweak change = new(type, bonusAmount);
      bonus.Apply(change);
      // The cache is marked by this bonus property's name, which is one of the names
      // CalculateBonusPropertiesFor returns for each affected key.
      _cachedBonuses.MarkDirty(bonusProp);

      // The change event is raised only once an event for this name exists, that is, after
      // ConstantChanged has been called for it.
      if (Events.EventListenedTo(contextName)) {
        Trigger(Events.ConstantChanged(contextName), this);
      }

      return change;
    }

    public void RemoveBonus(string contextName, BonusTweak tweak) {
      string bonusProp = BonusProperty(contextName, tweak.Type);
      Props.ByName<float>(bonusProp).Unapply(tweak);
      _cachedBonuses.MarkDirty(bonusProp);

      if (Events.EventListenedTo(contextName)) {
        Trigger(Events.ConstantChanged(contextName), this);
      }
    }

    public float Distance(string calculatedPropertyName, float baseValue) {
      float rawDistanceInMeters = Float(calculatedPropertyName, baseValue);
      // The scale is applied after bonuses: a bonused value of 3 with distance.scale 2 gives 6.
      float distanceScale = Float("distance.scale");
      return rawDistanceInMeters * distanceScale;
    }

    public float Distance(string constantName) => Distance(constantName, this[constantName]);

    public TimeCost Time(string constantName) => TimeCost.Of(Int(constantName));

    public float Float(string propertyName, float baseValue) {
      /**
       * Meanings of `baseValue` sign for flat bonuses:
       * * Positive = "make higher"/discount (base test: timeBuild cost)
       * * Zero = bunk/avoid (base test: feat.book.unlocks)
       * * Negative = penalty (sucking exhaust = exhaust.conversion.efficiency)
       */
      float percentageBonus = CurrentBonus(propertyName, BonusType.Percentage);
      float flatBonus = CurrentBonus(propertyName, BonusType.Flat);

      // E.g. base 10, percentage 20 and flat −3 give 10 × 1.2 − 3 = 9; with flat −15 the raw −3 is
      // clamped to 0 below.
      float result = ((((baseValue * (1f + (percentageBonus * 0.01f))) + flatBonus)));

      // The result never crosses zero from the base's side: a non-negative base floors at 0 and a
      // negative base caps at 0, e.g. base −4, percentage 50 and flat 10 give −6 + 10 = 4, which
      // is clamped to 0.
      if (baseValue >= 0) {
        // no negative results
        result = Mathf.Max(result, 0f);
      }
      else if (baseValue < 0) {
        result = Mathf.Min(result, 0f);
      }

      return result;
    }

    public float Float(string constantName) => Float(constantName, this[constantName]);

    public float FloatOrDefault(string constantName, float defaultBase) {
      // Bonuses still apply when the constant is missing, with the default used as the base.
      float rawValue = IsPresent(constantName)
        ? this[constantName]
        : defaultBase;
      return Float(constantName, rawValue);
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public int Int(string propertyName, int baseValue)
      => Mathf.RoundToInt(Float(propertyName, baseValue));

    public int Int(string constantName) => Mathf.RoundToInt(Float(constantName));

    public int IntOrDefault(string constantName, int defaultBase)
      => Mathf.RoundToInt(FloatOrDefault(constantName, defaultBase));

    public string String(string constantName) => Props.ByName<string>(constantName);

    public string StringOrDefault(string constantName, string defaultValue) {
      if (!Props.Exists(constantName)) {
        return defaultValue;
      }
      return String(constantName);
    }

    public int ListCount(string constantName) => Props.ByName<List<float>>(constantName).Value.Count;

    /// <summary>
    /// With saturate the index is clamped, e.g. index 5 in a three-element list reads element 2;
    /// without it, an out-of-range index throws. The list constant's bonuses apply to whichever
    /// element is read.
    /// </summary>
    public float FloatAt(string constantName, int index, bool saturate = false) {
      List<float> data = Props.ByName<List<float>>(constantName).Value;
      if (saturate) {
        if (index < 0) index = 0;
        if (index >= data.Count) index = data.Count - 1;
      }
      float rawValue = data[index];
      return Float(constantName, rawValue);
    }

    public float CurrentBonus(string baseProperty, BonusType type) => _cachedBonuses.Retrieve((baseProperty, type));

    void InitializeBonusCache() {
      /*
      Keeping a cached dictionary of all bonuses so that everything else can simply read the variables, without worrying 
      about correct bonus wildcard resolution.
      */
      _cachedBonuses = new(CalculateBonusPropertiesFor,
        CalculateBonusValueFor);
    }

    static IEnumerable<string> CalculateBonusPropertiesFor((string propertyName, BonusType type) bonusKey) {
      var (propertyName, type) = bonusKey;
      foreach (string context in Wildcards.ApplicableContexts(propertyName)) {
        yield return BonusProperty(context, type);
      }
    }

    float CalculateBonusValueFor((string propertyName, BonusType type) bonusKey, string[] bonusProps) {
      float sum = 0f;

      foreach (string prop in bonusProps) {
        if (Props.Exists(prop)) {
          sum += Props.ByName<float>(prop).Value;
        }
      }

      return sum;
    }

    /// <summary>
    /// E.g. ("mining.rate", Percentage) gives "mining.rate.percentage_bonus".
    /// </summary>
    static string BonusProperty(string baseProperty, BonusType type)
      => baseProperty + "." + type.ToString().ToLowerInvariant() + "_bonus";

    public static class Events
    {
      /// <summary>
      /// One event per constant name, created on first request and named "ConstantChanged."
      /// followed by the name; its presence is what EventListenedTo reports.
      /// </summary>
      static DefaultDict<string, Event<ConstantRegistry>> s_eventCache = new(MakeEvent);

      public static Event<ConstantRegistry> ConstantChanged(string constantName) => s_eventCache[constantName];
      public static bool EventListenedTo(string constantName) => s_eventCache.ContainsKey(constantName);

      static Event<ConstantRegistry> MakeEvent(string constantName) => new($"ConstantChanged.{constantName}");
    }
  }
}
