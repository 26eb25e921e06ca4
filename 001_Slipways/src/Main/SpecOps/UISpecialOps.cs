/*
 * UI extension that only acts when the mod list reports developer mode. Before a node view handles
 * a Ctrl+left press, it takes the press and starts a drag. On each later left drag involving that
 * view, it moves the node to the cursor's world position and clears the tracked view when the drag
 * ends. As a handler, it maps keys to resource changes, global unlocks and a command autocomplete.
 * In the editor it adds nebula regeneration, fog removal, redo, logging and fake quest progress.
 */
using System;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.Views;
using Slipways.Debugging.Autocompletes;
using Slipways.General.Features;
using Slipways.General.Modding.Mods;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.GameCameras.Views;
using Slipways.Main.Things.Nebulas;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Structures;
using Slipways.Main.Unlocks;
using Slipways.Toplevel.Governing;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.SpecOps;

[Transient]
public class UISpecialOps : Element<UISystem>, IUIExtension
{
    /// <summary>
    /// A missing ModList counts as disabled.
    /// </summary>
    public bool IsEnabled => World.Any<ModList>()?.DeveloperMode ?? false;

    public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt)
    {
        if (!IsEnabled) return UIResult.Ignored;
        
        if (evt is UIEMouseDown { IsLeft: true } mouseDown
            && handler is INodeView nodeView
            && mouseDown.Modifiers.Are(KeyModifiers.Control))
        {
            // Both node-moving paths set the "tweaks" flag in the governor's custom data, so any
            // game in which a node was moved this way carries that flag.
            World.Only<IGameGovernor>().CustomData.Set("tweaks", true);
            // Returning Handled keeps the node view from receiving the press itself. _dragged
            // records which view later drag events must involve.
            World.Only<Dragging>().InitiateDrag(nodeView, mouseDown, true, null, false);
            _dragged = nodeView;
            return UIResult.Handled;
        }

        if (evt is UIEDrag uied
            && _dragged is not null
            && uied.IsLeft
            && uied.InteractionStack.Contains(_dragged))
        {
            World.Only<IGameGovernor>().CustomData.Set("tweaks", true);
            var node = _dragged.Node;
            Vector2 pos = Services.Get<CameraService>().WorldPositionFromScreenAtZ(uied.Position, 0);
            node.MoveTo(pos);
            // The end event is also a UIEDrag, so the final position is applied before the tracked
            // view is cleared.
            if (evt is UIEEndDrag)
                _dragged = null;
        }
        
        // Drag moves return Ignored, so other handlers still receive them.
        return UIResult.Ignored;
    }

    public UIResult BeforeDelivery(UIEvent evt) => UIResult.Ignored;

    public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

    public UIEventDelivery AfterDelivery(UIEventDelivery delivery) => delivery;

    public UIResult Handle(UIEvent evt)
    {
        if (!IsEnabled) return UIResult.Ignored;
        
        var vs = Services.Get<ViewSystem>();
        if (evt is UIEKeyDown keyDown)
        {
            var camService = Services.Get<CameraService>();
            Vector2 mousePos = camService.WorldPositionFromScreenAtZ(Input.mousePosition, 0);
            
            switch (keyDown.Key)
            {
                // Plus adds 25 cash and 10 science. Minus removes 5 cash and 3 science by passing
                // negative amounts to Receive.
                case KeyCode.Equals or KeyCode.KeypadPlus:
                    World.Only<Stock>().Receive(Resource.Cash, 25);
                    World.Only<Stock>().Receive(Resource.Science, 10);
                    return UIResult.Handled;
                case KeyCode.Minus or KeyCode.KeypadMinus:
                    World.Only<Stock>().Receive(Resource.Cash, -5);
                    World.Only<Stock>().Receive(Resource.Science, -3);
                    return UIResult.Handled;
                case KeyCode.RightBracket:
                {
                    var ur = World.Only<UnlockRegistry>();
                    foreach (var kind in StructureKind.All.Values)
                        ur.UnlockGlobally(kind.TypedID, UnlockRegistry.UnlockSource.Runtime);
                    // Break instead of return leaves the result Ignored after unlocking. In the
                    // editor the key also reaches the second switch, which has no case for it.
                    break;
                }
                case KeyCode.P:
                {
                    Func<string, HVAutocomplete> completer = s => HVAutocomplete.Spawn(vs, s, Completions.AllCompletions(Services, Input.mousePosition));
                    
                    completer("Command:");
                    keyDown.EatPaired();
                    return UIResult.Handled;
                }
            }

            if (FeatureFlags.InEditor)
            {
                switch (keyDown.Key)
                {
                    case KeyCode.N:
                        if (FeatureFlags.InEditor)
                        {
                            World.Only<NebulaBackground>().GenerateNewRandom();
                            return UIResult.Handled;
                        }
                        break;
                    case KeyCode.Slash:
                        var concatenated = World.Only<UISystem>().MouseInteractionStack.Select(e => e.ToString()).JoinToString("//");
                        Debug.Log("Interaction stack: " + concatenated);
                        return UIResult.Handled;
                    case KeyCode.V:
                        // The first press adds a CompleteFogRemover and sets the game camera zoom
                        // to 2.5. Later presses reveal every potential whose signal is not
                        // "nothing".
                        if (World.Any<CompleteFogRemover>() is null)
                        {
                            Debug.Log("Uncovered everything.");
                            World.Add(new CompleteFogRemover());
                            World.Only<GameCamera>().View<VGameCamera>().zoomFactor = 2.5f;
                        }
                        else
                        {
                            foreach (var e in World.All<Potential>().ToList())
                            {
                                if (e.Signal.Contents == "nothing") continue;
                                e.Reveal();
                            }
                        }
                        return UIResult.Handled;
                    case KeyCode.Y:
                        // AttemptRedo reports whether a redo happened; the result is only logged.
                        bool didRedo = World.Only<CommandIssuer>().AttemptRedo();
                        Debug.Log($"Redo: {didRedo}.");
                        return UIResult.Handled;
                    case KeyCode.Alpha1 or KeyCode.Alpha2 or KeyCode.Alpha3:
                        // Keys 1 to 3 map to indexes 0 to 2 of the active quests; for example,
                        // Alpha3 minus Alpha1 gives 2, the third quest. That quest's Python
                        // condition then has its trigger_fake_advance method called with no
                        // arguments.
                        var index = (int) keyDown.Key - (int) KeyCode.Alpha1;
                        var quest = World.Only<NewStyleQuests>().ActiveQuests.ToArray()[index];
                        var condition = quest.QuestCondition.PythonObject;
                        Services.Get<ScriptingService>().GetMethodOf<Action>(condition, "trigger_fake_advance")();
                        return UIResult.Handled;
                }
            }
        }
        
        return UIResult.Ignored;
    }

    private INodeView? _dragged;
}
