namespace Slipways.General.UI.Tooltips;

/// <summary>
/// Una envoltura para evitar que la generación de textos sea desperdiciada
/// cuando no es necesario.
/// </summary>
public class LazyTooltip
{
  /// <summary>
  /// Invoked on every Resolve call; results are not cached.
  /// </summary>
  private System.Func<object> _resolver;

  public LazyTooltip(System.Func<object> resolver)
  {
    _resolver = resolver;
  }

  public object Resolve()
  {
    return _resolver();
  }
}
