/*
 * Places a draggable copy of a product's resource icon over that icon inside the producer's node
 * tag text, and starts a GrabbedProduct drag from a left click or gamepad select. It waits a
 * frame, then waits until the tag view exists, reparents itself under the tag, and repositions at
 * the end of any frame in which the tag text changed. Update bobs the overlay while the MapObjects
 * interaction layer is enabled and no drag is running. During a drag the overlay is greyed, and it
 * is restored when the GrabbedProduct is discarded.
 */
using System;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using System.Collections;
using TMPro;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.Cursors;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.General.Gamepads;
using Slipways.General.Canvases;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Hints;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Things.Routes.Views;

[UsesPrefab("UI/VProductGrabber")]
public class VProductGrabber : View<Product>, IHoverableView, IUIAware, ICursorOnHover, IInteractionLayerMember, ISupportsPad {
    public TMP_Text overlayText;
    public RectTransform gamepadArea;

    public Product Product => Target;
    public VNodeTag NodeTagView => Target.Producer.View<VNodeTag>();

    public MouseCursor Cursor => MouseCursor.WinchHand;

    protected override void OnMount() {
        StartCoroutine(InitialConnect());
    }

    private IEnumerator InitialConnect() {
        // Waiting a frame and then polling lets the producer's VNodeTag be spawned before this
        // view attaches to it.
        yield return new WaitForEndOfFrame();
        while (NodeTagView == null) {
            yield return null;
        }

        NodeTagView.ListenTo(VNodeTag.Events.TextChanged, () => StartCoroutine(UpdateAtEndOfFrame()), this);

        transform.SetParent(NodeTagView.transform, false);
        UpdateView();
        SetupGamepad();
    }

    private IEnumerator UpdateAtEndOfFrame() {
        yield return new WaitForEndOfFrame();
        UpdateView();
    }


    /// <summary>
    /// Splits rich text into whole tags or single characters; the lazy match keeps each tag as a
    /// separate token.
    /// </summary>
    private static readonly Regex RCharToken = new(@"(<.*?>|.)");

    private void UpdateView() {
        TMP_Text text = NodeTagView.text;

        string icon = Target.Resource.Icon;
        string txt = text.text;

        // Single characters and sprite tags are the tokens that become TMP characters, so the kept
        // tokens line up with textInfo.characterInfo indices.
        var matches = RCharToken.Matches(txt).Cast<Match>()
            // if it's a glyph char or an opening <sprite> tag
            .Where(m => m.Value.Length == 1 || m.Value.StartsWith("<sprite"))
            .ToList();

        int matchesIndex = 0;
        int matchIndex = -1;
        bool foundIconArrow = false;
        // This product's index among the producer's tidied products of the same resource, which
        // selects the occurrence of the icon to land on.
        int myTargetProductIndex = VNodeTag.TidyProducts(Target.Producer.Products).Where(p => p.Resource == Target.Resource)
            .ToList().IndexOf(Target);
        // Counts tokens until the n-th icon that comes after the first arrow or plus token. For
        // example, tokens [A, arrow, icon, icon] with index 1 skip the first icon and stop with
        // matchesIndex 3. If no icon matches, matchesIndex ends at the token count.
        foreach (Match match in matches) {
            bool isIcon = match.Value.Contains(icon);
            foundIconArrow = foundIconArrow || match.Value.Contains("arrow") || match.Value.Contains("plus");
            if (isIcon && foundIconArrow) {
                matchIndex++;
                if (matchIndex == myTargetProductIndex) {
                    break;
                }
            }

            matchesIndex++;
        }

        // ForceMeshUpdate refreshes textInfo so the character bounds match the current text.
        text.ForceMeshUpdate();
        if (matchesIndex > text.textInfo.characterCount) {
            Debug.LogWarning("Could not find a match for product grabber.");
        } else {
            TMP_CharacterInfo character = text.textInfo.characterInfo[matchesIndex];

            // Uses the centre of the found character, moved down 9 units.
            Vector2 pos = (character.bottomLeft + character.topRight) * .5f;

            pos += Vector2.down * 9;

            GetComponent<RectTransform>().anchoredPosition = pos;
        }

        overlayText.text = Product.Resource.SpriteText;

        _overlayRT = overlayText.GetComponent<RectTransform>();
        // Resetting the start time restarts the bob each time the overlay is repositioned.
        _startTime = Time.time;
    }

    private float _startTime;
    private RectTransform _overlayRT;
    private bool _dragged;


    private void Update() {
        if (_overlayRT == null) {
            return;
        }

        float time = Time.time - _startTime;
        float amp = _dragged ? 0 : 4;
        float sinF = Mathf.Abs(Mathf.Sin(time * 5));
        sinF = Mathf.Sqrt(sinF); // we want it to be longer in the resting position
        sinF = (GameState.Current.LayerEnabled(InteractionLayer.MapObjects) ? 1 : 0) * sinF;

        // With amplitude 4 the offset runs from -1.6 to 2.4 units. A disabled layer holds it at
        // -1.6, and a drag holds it at 0.
        _overlayRT.anchoredPosition = Vector2.up * (sinF - .4f) * amp;
    }

    public UIResult Handle(UIEvent evt) {
        if (evt is UIEMouseDown down && down.IsLeft && down.WithoutModifiers) {
            StartDrag(down);
            return UIResult.Handled;
        }

        return UIResult.Ignored;
    }

    public InteractionLayer InteractionLayer => InteractionLayer.MapObjects;

    private void StartDrag(UIEvent evt) {
        GrabbedProduct product = World.Add(new GrabbedProduct(Product));

        if (evt is UIEMouseDown uiEmsd) {
            // Mouse drags go straight to the Dragging service. A pad drag starts from the
            // overlay's screen-space center and adds a PadDragHandler with its own cancel buttons.
            World.Only<Dragging>().InitiateDrag(product.MainView as IUIAware, uiEmsd, true);
        } else if (evt is UIEPadButtonDown padDown) {
            Vector2 position = Services.Get<CanvasService>()
                .ScreenSpaceRect(overlayText.GetComponent<RectTransform>()).center;

            DragInProgress padDrag = World.Only<Dragging>().InitiatePadDrag(product.MainView as IUIAware, padDown,
                position);

            World.Add<PadDragHandler>(new PadDragHandler(padDrag, new() { cancelButtons = new[]{1, 5, 2, 3} }));
        }

        UpdateDragState(true);
        // Listening for the grabbed product's discard restores the overlay however the drag ends.
        product.ListenTo<Model>(Model.Events.AfterDiscarded, () => UpdateDragState(false), this);

    }

    private void UpdateDragState(bool beingDragged) {
        _dragged = beingDragged;
        string ts = Product.Resource.SpriteText;
        if (beingDragged) {
            ts = ts.TintSprites(new Color(.4f, .4f, .4f, 1));
        }

        overlayText.text = ts;
    }

    public PadAware PadLogic { get; private set; }

    private void SetupGamepad() {
        PadLogic = PadAware.Setup(this, pa => {
            pa.SupportsHover();
            pa.Transform(gamepadArea);

            // Gamepad button 0 starts the same drag as a left click, passing its pad event to
            // StartDrag.
            pa.Button(0).Hint("select", HintPriority.Action)
                .Do(StartDrag);
        });
    }
}
