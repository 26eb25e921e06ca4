/*
 * Runs a scripted flow as a page that is always auto-skipped. On MoveIn it loads the named package
 * if needed, evaluates FlowExpression, and pushes one PageScriptedInteraction per page object the
 * script returns. BackOut unloads the package only if this page loaded it. FlowHooks activates the
 * package's starting conditions for the enabled variants once the package finishes loading, and
 * deactivates and discards those same conditions before it unloads. The remaining IPage members
 * are no-ops with neutral results.
 */
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using static Slipways.General.G;
using Slipways.General.GameData;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;

namespace Slipways.Menus.TechnicalPages;

[Transient]
public class PageScriptedFlow : Model, IPage
{
    public string PackageName {get; set; }
    public string FlowExpression { get; set; }
    /// <summary>
    /// Set only when MoveIn loaded the package itself; a package that was already loaded is never
    /// unloaded by this page.
    /// </summary>
    private bool ShouldUnloadPackage { get; set; }
    public PageScriptedFlow(string packageName, string flowExpression)
    {
        this.PackageName = packageName;
        FlowExpression = flowExpression;
    }

    public PagedUI PagedUI { get;  set; }

    public bool IsAutoSkipped => true;

    public void MoveIn()
    {
        var setup = Services.Get<GameSetupService>();
        var scripting = Services.Get<ScriptingService>();

        if (PackageName != null && !setup.IsLoaded(PackageName))
        {
            // The package is loaded together with FlowHooks, so its starting conditions are active
            // before the flow expression runs.
            setup.LoadPackageNow(PackageName, new FlowHooks(World));
            ShouldUnloadPackage = true;
        }

        var obj = scripting.RunCommand(FlowExpression);
        // The evaluated object's members are bound onto Script, so its pages function supplies the
        // page objects.
        var script = scripting.SetupMethodAccess<Script>(new Script(), obj);
        // ToList takes a snapshot of the returned pages before any are pushed. Pages are pushed in
        // the order returned, each wrapped in a scripted interaction page.
        foreach (var page in script.pages().ToList())
        {
            var npage = new PageScriptedInteraction(page);
            PagedUI.Push(npage);
        }
    }

    public bool BackOut()
    {
        var setup = Services.Get<GameSetupService>();
        if (ShouldUnloadPackage)
        {
            setup.UnloadPackageNow(PackageName);
        }
        return true;
    }

    public void Begin()
    {
        
    }

    public void Reset()
    {
        
    }

    public object Complete()
    {
        return null;
    }

    public float Delay()
    {
        return 0;
    }

    public BreadcrumbResult FeedBreadcrumb(string breadcrumb)
    {
        return BreadcrumbResult.DoNotConsume;
    }

    public System.Collections.Generic.IEnumerable<PageBarButton> OfferedButtons => System.Linq.Enumerable.Empty<PageBarButton>();
    public class Script
    {
        public System.Func<System.Collections.Generic.IList<object>> pages;
    }
}

/// <summary>
/// Tracks the condition names it activated, so unloading removes exactly that set.
/// </summary>
internal class FlowHooks : PackageHooks
{
    private Meve.Worlds.World _world;
    private System.Collections.Generic.List<string> _loadedConditions;
    private System.Collections.Generic.IReadOnlyList<string> _activeVariants;

    public FlowHooks(Meve.Worlds.World world)
    {
        _world = world;
        // The enabled variants are captured once, when the hooks are constructed, and later used
        // to pick the starting conditions.
        _activeVariants = world.Services.Get<GameSetupService>().EnabledVariants;
    }
    
    public override void FinishLoading(GamePackage package)
    {
        _loadedConditions = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(package.GetStartingConditions(_activeVariants), s => s));
        var conds = _world.Only<Main.Empires.Conds.GlobalConditions>();
        foreach (var condition in _loadedConditions)
        {
            conds.Activate(condition);
        }
    }

    public override void BeforeUnloading(GamePackage package)
    {
        var conds = _world.Only<Main.Empires.Conds.GlobalConditions>();
        // For each condition activated at load time, it is deactivated first and then discarded.
        foreach (var condition in _loadedConditions)
        {
            var cond = conds.Get(condition);
            cond.Deactivate();
            cond.Discard();
        }
    }
}
