/*
 * Implements a node quality whose behaviour comes from a script object built by running a saved
 * expression. On initialization the expression is run, and the object's methods are bound into a
 * ScriptAccess of delegates. Each member then calls its matching delegate and falls back to a
 * default when an optional rule is absent. Negation is a counter rather than a flag, and the
 * quality does not apply while the counter is positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Things.Nodes.Qualities {
public class ScriptedQuality : Model, INodeQuality {

    /// <summary>
    /// Delegate slots filled from the script object. Slots marked OptionalRule may stay unset;
    /// effects has no fallback and is called directly.
    /// </summary>
    private class ScriptAccess {
        public Func<INode, IEnumerable> effects;
            
        [OptionalRule] public Func<LocalizedString> name = 
            () => LocalizedString.Empty;
        [OptionalRule] public Func<LocalizedString> desc = 
            () => LocalizedString.Empty;
        [OptionalRule] public Func<INode, LocalizedString> descForNode;
            
        [OptionalRule] public Func<INode, int> visibility;
        [OptionalRule] public Func<INode, IDictionary<object, object>> icon;
        [OptionalRule] public Func<INode, bool> hidden;
        [OptionalRule] public Func<INode, bool> applies;
    }

    /// <summary>
    /// _access is not saved, so it is rebuilt from this expression in OnInitialize.
    /// </summary>
    [Saved] string _scriptExpression;
    [Saved] public DataDriven Source { get; set; }

    ScriptAccess _access;
    /// <summary>
    /// Count of outstanding negations; not saved.
    /// </summary>
    int _timesNegated;

    public ScriptedQuality(string expression) {
        _scriptExpression = expression;
    }
        
    ScriptedQuality() { }
        
    protected override void OnInitialize() {
        var scripting = Services.Get<ScriptingService>();
        var quality = scripting.RunCommand(_scriptExpression);
        _access = scripting.SetupMethodAccess(new ScriptAccess(), quality);
    }
        
    /// <summary>
    /// This fallback covers the name delegate being null after setup, despite its initializer.
    /// </summary>
    public LocalizedString LName => _access.name?.Invoke() ?? 
                                    "quality.unknown".LS("<quality>");

    public LocalizedString LDescription => _access.desc?.Invoke() ?? 
                                           LocalizedString.Empty;
        
    public LocalizedString DescriptionForNode(INode node) => 
        _access.descForNode?.Invoke(node) ?? LDescription;

    public string ScriptExpression => _scriptExpression;

    public int Visibility(INode node) => _access.visibility?.Invoke(node) ?? 0;

    public QualityIconData Icon(INode node) {
        var iconDict = _access.icon?.Invoke(node);
        return iconDict != null ? QualityIconData.From(iconDict) : null;
    }

    public bool IsHidden(INode node) => _access.hidden?.Invoke(node) ?? false;
        
    /// <summary>
    /// A positive negation count returns false without asking the script; with no applies rule, the
    /// quality applies.
    /// </summary>
    public bool AppliesTo(INode node) => _timesNegated > 0 ? false : 
        _access.applies?.Invoke(node) ?? true;

    /// <summary>
    /// Returns an empty sequence when the script returns null. Items are cast, so a non-effect item
    /// throws during enumeration.
    /// </summary>
    public IEnumerable<INodeEffect> GetEffects(INode node) => 
        _access.effects(node)?.Cast<INodeEffect>() 
        ?? Enumerable.Empty<INodeEffect>();

    /// <summary>
    /// Example: Negate(true) twice and then Negate(false) once leaves the count at 1, so AppliesTo
    /// stays false.
    /// </summary>
    public void Negate(bool negated) {
        _timesNegated += negated ? 1 : -1;
        TriggerChange();
    }

    public override string ToString() => 
        "Quality:" + _scriptExpression;
}
}
