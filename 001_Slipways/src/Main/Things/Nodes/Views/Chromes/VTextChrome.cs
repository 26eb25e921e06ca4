using System.Collections.Generic;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Billboards;
using Slipways.General.Canvases;
using static Slipways.General.G;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views.Chromes {

[UsesPrefab("Chrome/VTextChrome")]
public class VTextChrome: View<IModel>,
    IChromeView 
{
    Latch<string> _lastText = new Latch<string>(null);
    Latch<Color?> _lastBg = new Latch<Color?>(null);
    Latch<string> _lastIcon = new Latch<string>(null);
    Latch<bool> _hiddenBecauseOfNodePills = new Latch<bool>(false);

    ChromeDisplay _displayProps;
        
    public Image bgImage;
    public Image iconImage;
    public LayoutElement iconLayout;
    public TMP_Text displayedText;
    public RectTransform containerRT;
    public GameObject textGob;
        
    public override Transform DetermineHost() => 
        Services.Get<CanvasService>().Layer(CanvasLayer.Labels);

    /// <summary>
    /// Pins the label to the main view, just inside its radius above the centre.
    /// </summary>
    protected override void OnMount() {
        var mainView = (IViewWithRadius)Target.MainView;
        Services.Get<CanvasService>().StickTogether(
            GetComponent<RectTransform>(), 
            mainView.transform, 
            (mainView.ObjectRadius - 0.1f) * Vector3.up);
    }

    public void InitializeChromeFrom(IDictionary<object, object> dict) =>
        UpdateChromeFrom(dict);

    public void UpdateChromeFrom(IDictionary<object, object> dict) {
        _displayProps = dict.GetAsOrDefault<object, ChromeDisplay?>("display") ?? 
                        default(ChromeDisplay);
        var text = dict.GetAsOrDefault<object, string>("text");
        var bg = dict.GetAsOrDefault<object, Color?>("bg_color");
        var iconName = dict.GetAsOrDefault<object, string>("icon");
        var closet = World.Only<Main.Things.Nodes.Lenses.ViewModes>();
        var hideTextForPills = closet.ActiveMode.AreNodePillsUsed && 
                               dict.GetAsOrDefault<object, bool>("hide_text_for_node_pills");
        // Each latch is checked separately so every one records the new value, even when an
        // earlier one already differs.
        var textDiffers = _lastText.WasNot(text);
        var bgDiffers = _lastBg.WasNot(bg);
        var iconDiffers = _lastIcon.WasNot(iconName);
        var pillsStatusDiffers = _hiddenBecauseOfNodePills.WasNot(hideTextForPills);
        // Nothing changed since the last call, so the display is left as it is and no bump is
        // played.
        if (!iconDiffers && !textDiffers && !bgDiffers && !pillsStatusDiffers) return;
        displayedText.text = (text ?? "").ProcessString();
        // An empty or missing text hides the text object.
        textGob.SetActive(!string.IsNullOrEmpty(text));
        if (bg != null) bgImage.color = bg.Value;
        if (iconName != null) {
            var iconToUse = iconName;
            IconResolver.SetOnImageWithLayoutElement(
                iconImage, iconLayout, iconToUse, 32f);
            // An icon name that resolves to no sprite hides the icon.
            iconImage.gameObject.SetActive(iconImage.sprite != null);
        } else {
            iconImage.gameObject.SetActive(false);
        }

        if (hideTextForPills) {
            // A single space instead of an empty string, so the text object stays active and keeps
            // its layout.
            displayedText.text = " ";
            bgImage.color = Color.clear;
        }
            
        // Only text and icon changes bounce the label; colour and pill changes do not.
        if (textDiffers || iconDiffers) Bump();
    }

    public ChromeDisplay DisplayProperties => _displayProps;
        
    /// <summary>
    /// Kills any running bump first so bounces never overlap. The offset bounces three times and
    /// decays to zero at v = 1, peaking below 20 units.
    /// </summary>
    Tween Bump() {
        DOTween.Kill(this);
        var transition = 0f;
        return DOTween.To(() => transition, v => { 
            transition = v;
            var offVal = Mathf.Abs(Mathf.Sin(v * v * Mathf.PI * 3) * (1 - v));
            containerRT.anchoredPosition = Vector2.up * offVal * 20f;
        }, 1, 0.6f).SetId(this);
    }
}
}
