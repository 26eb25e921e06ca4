/*
 * Adapts a script object to the IPage interface. The constructor maps the object's members onto
 * Script delegates and calls bind with this page before any other hook runs. Each page call
 * forwards to the matching delegate. Breadcrumb and button handling are optional and fall back to
 * DoNotConsume and no buttons when the script leaves them out. RNG and ScriptName give scripts a
 * seeded random source and a readable name.
 */
using Meve.Randomizing;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using static Slipways.General.G;
using Slipways.General.UI.Paged;
using Slipways.Main.Rules.Attributes;
using Slipways.Toplevel.Governing;

namespace Slipways.Menus.TechnicalPages;

[Transient]
public class PageScriptedInteraction : Model, IPage
{
    private object PythonObject { get; }
    
    
    
    /// <summary>
    /// Evaluates the expression string through Scripting and wraps the resulting object.
    /// </summary>
    public PageScriptedInteraction(string pyExpression) : this(Scripting.RunCommand(pyExpression))
    {
        
    }

    public PageScriptedInteraction(object pythonObject)
    {
        PythonObject = pythonObject;
        PythonScript = Scripting.SetupMethodAccess<Script>(new Script(), PythonObject);
        // Hands the script this page before any lifecycle call, so later hooks can use its
        // PagedUI, RNG and World.
        PythonScript.bind(this);
    }

    private Script PythonScript { get; set; }

    /// <summary>
    /// The generator is built from the current game's seed and the caller's tag.
    /// </summary>
    public IRNG RNG(string tag)
    {
        var seed = World.Only<IGameGovernor>().GameSeed;
        return Randomness.SeededRNG(seed, tag);
    }

    public string ScriptName {
        get
        {
            // Objects without a "__class__" member are reported as "<unknown>".
            if (!Scripting.HasMember(PythonObject, "__class__")) 
                return "<unknown>"; 
            
            var cls = Scripting.GetPropertyOf(PythonObject, "__class__");
            return Scripting.GetClassName(cls);
        }
    }

    public PagedUI PagedUI { get; set; }

    public void Begin() => PythonScript.initialize();
    public void MoveIn() => PythonScript.moveIn();
    public void Reset() => PythonScript.reset();

    public object Complete() => PythonScript.complete();

    public bool BackOut() => PythonScript.backOut();
    public float Delay() => PythonScript.delay();

    /// <summary>
    /// Falls back to DoNotConsume when the script or its breadcrumb delegate is null.
    /// </summary>
    public BreadcrumbResult FeedBreadcrumb(string breadcrumb) => 
        PythonScript?.breadcrumb?.Invoke(breadcrumb) ?? 
        BreadcrumbResult.DoNotConsume;

    /// <summary>
    /// Without a buttons delegate the page offers none. Otherwise only entries of type
    /// PageBarButton are kept.
    /// </summary>
    public System.Collections.Generic.IEnumerable<PageBarButton> OfferedButtons =>
        PythonScript.buttons == null
            ? System.Linq.Enumerable.Empty<PageBarButton>()
            : System.Linq.Enumerable.OfType<PageBarButton>(PythonScript.buttons());
    
    public bool IsAutoSkipped => PythonScript.autoSkip();

    public class Script
    {
        public System.Action? initialize;
        public System.Action? moveIn;
        public System.Action? reset;
        public System.Func<object?>? complete;
        public System.Func<bool>? backOut;

        public System.Action<PageScriptedInteraction>? bind;
        public System.Func<float>? delay;
        public System.Func<bool>? autoSkip;

        /// <summary>
        /// These two members carry OptionalRule, and the code above checks them for null; the
        /// remaining delegates are called without checks.
        /// </summary>
        [OptionalRule] public System.Func<string, BreadcrumbResult>? breadcrumb;
        [OptionalRule] public System.Func<System.Collections.IList> buttons;
    }
}
