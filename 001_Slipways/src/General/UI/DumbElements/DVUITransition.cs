using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// Moves, scales and fades its rect transform in and out
/// based on its in-between state. <br/>
/// Use <see cref="Setup"/> to calculate the reference position before you start, otherwise this will be broken.
/// </summary>
public class DVUITransition : MonoBehaviour
{
    public CanvasGroup? group;
    public RectTransform? targetRect;

    public Vector2 moveOffset = Vector2.zero;
    public float entryScale = 1f;

    public float entryAlpha;
    public float delay = 0f;


    /// <summary>
    /// Stays null until Setup or ChangeReferences. ApplyTransition then works from the origin.
    /// </summary>
    private Vector2? _referencePosition;

    /// <summary>
    /// The current transition value, as last passed to <see cref="ApplyTransition"/>.
    /// </summary>
    public float Transition => _transition;
    private float _transition;
    
    /// <summary>
    /// Subclasses with more complicated equations can use this.
    /// </summary>
    public float Factor => Mathf.Clamp01(Mathf.InverseLerp(delay, 1f, _transition));

    /// <summary>Must be called before <see cref="ApplyTransition"/>.</summary>
    public void Setup(float initialTransition = 0f, float motionLimiting = 0f)
    {
        // ??= keeps the first position, so calling Setup again does not pick up a position that
        // was already moved.
        _referencePosition ??= targetRect!.anchoredPosition;
        ApplyTransition(initialTransition, motionLimiting);
    }

    public void ChangeReferences(Vector2 referenceAnchor, Vector2 newOffset)
    {
        _referencePosition = referenceAnchor;
        moveOffset         = newOffset;
    }

    public void ApplyTransition(float newValue, float motionLimiting = 0f)
    {
        _transition = newValue;
        float factor = Factor;
        targetRect!.anchoredPosition = (_referencePosition ?? Vector2.zero)
                                      + moveOffset * (1 - factor) * (1 - motionLimiting);
        targetRect.localScale = Vector3.one * Mathf.Lerp(entryScale, 1f, Mathf.Lerp(factor, 1f, motionLimiting)); 

        if (group != null)
        {
            group.alpha = Mathf.Lerp(entryAlpha, 1f, factor);
        }
    }
}
