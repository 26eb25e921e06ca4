/*
 * Service that turns icon name strings into sprites. _sprites is built with FindSprite as its
 * factory, and Resolve reads through it. FindSprite tries its rules in a fixed order: bundled
 * icons, race keys, planet names (rewritten and looked up again), structure icons from Resources,
 * gamepad icons, then each general atlas in turn. The two SetOnImage methods put the sprite on an
 * image at its native size and can shrink it to fit a reference size. One applies the shrink
 * through scale, the other through a LayoutElement.
 */
using System;
using System.Collections.Generic;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Services;
using Slipways.General.Data;
using Slipways.General.GameData;
using Slipways.General.Strings;
using Slipways.Main.Empires.Races;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Slipways.General.UI;

/// <summary>
/// Handles resolving icon names to sprites.
/// </summary>
public class IconResolver: MonoBehaviourService
{
    public SpriteAtlas[] atlases;
    public KeyedSpriteAtlas[] namedAtlases;
    
    private Dictionary<string, SpriteAtlas> _namedAtlases;
    private DefaultDict<string, Sprite> _sprites;

    public override void OnInitialize()
    {
        // OnInitialize must run before Resolve or FindGamepadIcon is used, since both rely on the
        // fields set here.
        _sprites = new DefaultDict<string, Sprite>(FindSprite);
        _namedAtlases = namedAtlases.Collect();
    }
    
    public Sprite Resolve(string? iconName)
    {
        // A null name returns null without touching the dictionary.
        if (iconName == null) return null;
        return _sprites[iconName];
    }

    public void SetOnImage(Image uiImage, string? iconName, 
        float? referenceSize = null, bool hideWhenNotFound = false)
    {
        uiImage.sprite = Resolve(iconName);
        if (uiImage.sprite == null)
        {
            // If the sprite is not found and hideWhenNotFound is false, the image's enabled state
            // is left as it was, now with a null sprite.
            if (hideWhenNotFound)
            {
                uiImage.enabled = false;
            }
            return;
        }
        
        uiImage.enabled = true;
        uiImage.SetNativeSize();
        if (referenceSize is float rs)
        {
            // Min(1, …) only ever shrinks and keeps the aspect ratio. Example: native size 128x64
            // with reference 32 gives scaleX 0.25 and scaleY 0.5, so the scale is 0.25; a 16x16
            // icon stays at 1.
            float scaleX = Mathf.Min(1, rs / uiImage.rectTransform.rect.width);
            float scaleY = Mathf.Min(1, rs / uiImage.rectTransform.rect.height);
            float scaleBy = Mathf.Min(scaleX, scaleY);
            
            // The rect keeps its native size and only localScale changes, so layout still sees the
            // unscaled size.
            uiImage.rectTransform.localScale = Vector3.one * scaleBy;
        }
    }
    
    public void SetOnImageWithLayoutElement(
        Image uiImage, LayoutElement le, string? iconName, 
        float? referenceSize = null)
    {
        uiImage.sprite = Resolve(iconName);
        // Unlike SetOnImage, this never disables the image and leaves the LayoutElement as it was.
        if (uiImage.sprite == null)
        {
            return;
        }
        
        uiImage.SetNativeSize();
        if (referenceSize is float rs)
        {
            var rect = uiImage.rectTransform.rect;
            float scaleX = Mathf.Min(1, rs / rect.width);
            float scaleY = Mathf.Min(1, rs / rect.height);
            float scaleBy = Mathf.Min(scaleX, scaleY);
            
            // Here the fitted size goes to the LayoutElement instead of the scale, so layout
            // groups see the reduced size.
            le.preferredWidth = scaleBy * rect.width;
            le.preferredHeight = scaleBy * rect.height;
        }
    }

    public Sprite FindSprite(string? iconName)
    {
        if (iconName == null) return null;
        
        var bundled = G.Assets.GetBundledIcon(iconName);
        if (bundled != null)
        {
            return bundled;
        }
        if (Race.All.ContainsKey(iconName))
        {
            return Race.All[iconName].Assets.miniFace;
        }
        // Both prefixes are seven characters long. Example: "planet_ocean" becomes
        // "Sprite_PlanetShot_Ocean", which is then looked up again through the rules above and
        // below.
        if (iconName.StartsWith("planet_") || iconName.StartsWith("planet:"))
        {
            string planetType = "Sprite_PlanetShot_" + iconName.Substring(7).CapitalizeFirst();
            return FindSprite(planetType); // will be resolved by a different rule.
        }
        if (iconName.StartsWith("structure_"))
        {
            // "structure_" is ten characters long; the rest of the name goes through ToUpperCamel
            // to form the Resources path.
            var skinKey = IdentifierStyles.ToUpperCamel(iconName.Substring(10));
            return Resources.Load<Sprite>("Main/Structures/Icons/Sprite_Structure_" + skinKey);
        }

        if (iconName.StartsWith("pad_"))
        {
            return FindGamepadIcon(iconName);
        }
        
        // Atlases are searched in array order and the first match wins.
        foreach (var atlas in atlases)
        {
            var sprite = atlas.GetSprite(iconName);
            if (sprite != null) return sprite;
        }
        
        return null;
    }

    public Sprite FindGamepadIcon(string iconName)
    {
        // The Dictionary indexer throws if namedAtlases gave no atlas under the key "pad_xbox".
        var atlas = _namedAtlases[CurrentGamepadAtlas];
        return atlas.GetSprite(iconName);
    }

    private string CurrentGamepadAtlas => "pad_xbox";
}
