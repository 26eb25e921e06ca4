/*
 * Describes where a gamepad hint is shown: in a top-level list ordered by a sort value, as an
 * erase marker, or attached to a UI element. A UI location pairs a locator function with a
 * UIPositioning. The locator is run against a World only when a view needs the anchor, and the
 * positioning places the hint relative to that anchor. The static creators bundle a locator with a
 * fixed anchor, offset and pivot for the tab, undo and turn buttons.
 */
using Meve.Worlds;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.UI;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Views;
using UnityEngine;

namespace Slipways.General.Gamepads.Hints {
    public abstract class HintLocation {
        
    }

    /// <summary>
    /// VInputHintsTopLevel sorts by the negated SortOrder, so a hint with SortOrder 10 is listed
    /// above one with SortOrder 2.
    /// </summary>
    public class TopLevelHintLocation(int sortOrder) : HintLocation {
        public int SortOrder { get; } = sortOrder;
    }

    public class EraseLocation : HintLocation {
        public static readonly EraseLocation Instance = new();
    }
    
    /// <summary>
    /// Used to position hints that are relevant specifically to a UI display.
    /// </summary>
    public class UIHintLocation(UIHintLocation.LocatorFn anchorLocator, UIPositioning relativePosition) : HintLocation {
        /// <summary>
        /// Takes the World as an argument, so the anchor is looked up when HVUIInputHint sets
        /// itself up, not when the location is created.
        /// </summary>
        public delegate RectTransform LocatorFn(World world);
        
        public LocatorFn AnchorLocator { get; } = anchorLocator;
        public UIPositioning RelativePosition { get; } = relativePosition;
        
        #region --- STATIC CREATORS BEGIN ---
        
        /// <summary>
        /// The tabIndex must equal the index of a VTabButton in the tab HUD at the time the locator
        /// runs.
        /// </summary>
        public static UIHintLocation TabButton(int tabIndex) =>
            new(TabButtonLocator(tabIndex),
                new UIPositioning {
                    Anchor = new Vector2(.5f, 0),
                    Offset = new Vector2(25, 25),
                    Pivot = new Vector2(.5f, .5f),
                }
            );
        
        public static UIHintLocation UndoButton() =>
            new(HudButtonLocator<CommandIssuer, VUndoButton>(),
                new UIPositioning {
                    Anchor = new Vector2(0, 0),
                    Offset = new Vector2(0, -2),
                    Pivot = new Vector2(.5f, .5f),
                }
            );
        
        public static UIHintLocation TurnButton() =>
            new(HudButtonLocator<Slipways.Main.Empires.Time, VTurnButton>(),
                new UIPositioning {
                    Anchor = new Vector2(1, 0),
                    Offset = new Vector2(10, -2),
                    Pivot = new Vector2(1, .5f),
                }
            );
        
        #endregion --- STATIC CREATORS END ---
        #region --- LOCATORS BEGIN ---

        /// <summary>
        /// Scans every view of the single UIMTabHUD and takes the first VTabButton with a matching
        /// index. Its transform must be a RectTransform for the cast to succeed.
        /// </summary>
        private static LocatorFn TabButtonLocator(int tabIndex) => w =>
            (RectTransform)w.Only<UIMTabHUD>().AllViews.FirstOrDefault(v => v is VTabButton vtb && vtb.index == tabIndex)!.transform;
            
        
        /// <summary>
        /// Uses the only model of type TModel in the world and its TView view. That view's
        /// transform must be a RectTransform, or the cast throws.
        /// </summary>
        private static LocatorFn HudButtonLocator<TModel, TView>() where TModel : class, IModel where TView : class, IView =>
            w => (RectTransform)w.Only<TModel>().View<TView>().transform;
        
        #endregion --- LOCATORS END ---
    }
}
