/*
 * Value-like badge pairing a text with an important flag; badges of the same runtime type are
 * equal when both fields match.
 */
namespace Slipways.Main.Empires.HUDs
{
  public class HUDBadge
  {
    public string text;
    public bool important;

    protected bool Equals(HUDBadge other)
    {
      return text == other.text && important == other.important;
    }

    public override bool Equals(object obj)
    {
      if (obj is null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((HUDBadge)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The text hash is scaled before being XORed with the flag, and unchecked lets any
        // overflow wrap instead of throwing.
        return ((text != null ? text.GetHashCode() : 0) * 397) ^ important.GetHashCode();
      }
    }
  }
}
