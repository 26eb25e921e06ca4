/*
 * A property tweak that adds a fixed amount to a float property's value on every read and leaves
 * written values unchanged. Its bonus type is kept so the registry can find the bonus property to
 * remove it from.
 */
using Meve.Worlds.Properties;
using Meve.Worlds.Properties.Tweaks;

namespace Slipways.Main.Things.Constants
{
  public class BonusTweak : Meve.Worlds.Properties.Tweaks.IPropTweak<float>
  {
    public BonusType Type { get; }
    public float Amount { get; }

    public BonusTweak(BonusType type, float amount)
    {
      Type = type;
      Amount = amount;
    }

    public int Priority => 0;

    public void OnApplied(Meve.Worlds.Properties.Prop<float> prop) { }
    public void OnRemoved(Meve.Worlds.Properties.Prop<float> prop) { }

    public float OnGetValue(Meve.Worlds.Properties.Prop<float> prop, float baseValue, float currentValue)
      => currentValue + Amount;
    public float OnSetValue(Meve.Worlds.Properties.Prop<float> prop, float baseValue, float currentValue)
      => currentValue;
  }
}
