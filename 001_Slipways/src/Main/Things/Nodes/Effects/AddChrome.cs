/*
 * Node effect that only carries an untyped list of chrome items, which other code reads through
 * ChromeList.
 */
using System.Collections;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public class AddChrome : INodeEffect
{
    public IList ChromeList { get; }

    public AddChrome(IList chromeList)
    {
        ChromeList = chromeList;
    }
    
    public string ShortText => null;
    public int EffectHash => 0;
}
