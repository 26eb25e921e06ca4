/*
 * Mounts under the target UI element as its first child, so it draws behind that element's other
 * children. Each prefab highlight variant whose GameObject name is in HighlightTypes is activated,
 * and every other variant is destroyed.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Tutorials.Views;

[UsesPrefab("Tutorials/VUIHighlight")]
public class VUIHighlight : View<UIMUIHighlight>
{
    public RectTransform highlightPile;

    public override Transform DetermineHost()
        => Target.UIElement.transform;

    protected override void OnMount()
    {
        transform.SetSiblingIndex(0);

        var toDestroy = new List<Transform>();

        foreach (Transform child in highlightPile)
        {
            if (!Target.HighlightTypes.Contains(child.gameObject.name))
                toDestroy.Add(child);
            else
                child.gameObject.SetActive(true);
        }

        foreach (Transform t in toDestroy)
            Destroy(t.gameObject);
    }
}
