/*
 * Shows a small UI label for one node quality on the labels canvas layer, stuck to the node's main
 * view below and to the right of it. ShowQuality fills in the background, text and two icons, and
 * it stores the quality, which the tooltip then reads. Pointing at the label is claimed as handled
 * so that tooltips appear, and a mouse-down is passed on to the node view.
 */
using Slipways.General.UI.Tooltips;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views;

[UsesPrefab("Chrome/VNodeModifierLabel")]
public class VNodeModifierLabel : View<INode>,
    ITooltipped,
    IUIAware,
    IEventSource
{
    public RectTransform mainTransform;
    public TMPro.TMP_Text mainText;
        
    public Image background;
    public Image mainIcon;
    public Image modIcon;
    
    private General.UI.IconResolver _icons;
    
    public INode Node => Target;
        
    private Latch<INodeQuality> _showing;
        
    public override Transform DetermineHost()
    {
        return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
    }

    protected override void OnMount()
    {
        _icons = Services.Get<General.UI.IconResolver>();
            
        // Rotating up by -135° gives (0.707, -0.707). For example, an object radius of 2 places
        // the label at about (1.41, -1.41) from the node.
        var posOffset = Quaternion.Euler(0, 0, -135) * Vector3.up;
        var posOffsetMeters = Target.NodeView.ObjectRadius * posOffset;
            
        Services.Get<CanvasService>()
            .StickTogether(mainTransform, Target.MainView.transform, posOffsetMeters);
    }

    public void ShowQuality(INodeQuality quality)
    {
        // Showing the same quality again does nothing, so the icons and text are not resolved a
        // second time.
        if (_showing.WasAlready(quality))
            return;
            
        var iconData = quality.Icon(Node);

        background.sprite = _icons.Resolve("modbg_" + iconData.Type);

        mainText.text = Templating.ProcessString(iconData.Text ?? "", null);
        // An empty or missing text hides the text object; each icon image is likewise hidden when
        // no sprite was set on it.
        mainText.gameObject.SetActive(!string.IsNullOrEmpty(mainText.text));
            
        _icons.SetOnImage(mainIcon, iconData.MainIcon, 27f, false);
        mainIcon.gameObject.SetActive(mainIcon.sprite != null);
        
        _icons.SetOnImage(modIcon, iconData.SubIcon, 21f, false);
        modIcon.gameObject.SetActive(modIcon.sprite != null);
    }
        
    public UIResult Handle(UIEvent evt)
    {
        if (evt is UIEPointTo)
            return UIResult.Handled; // to enable tooltips
            
        if (evt is UIEMouseDown)
            return Node.NodeView.Handle(evt);
            
        return UIResult.Ignored;
    }

    public Tooltip GenerateTooltip()
    {
        // Before any quality has been shown, the tooltip is empty.
        if (_showing.Value == null)
            return Tooltip.Empty;
            
        var text = TooltipResolving.QualityTooltip(_showing.Value, Node, true);
            
        return Tooltip.With(text, 360f, Tooltip.Direction.Up, Vector2.up*5);
    }
}
