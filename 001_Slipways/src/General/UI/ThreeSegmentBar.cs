/*
 * Draws a bar from three stacked rects by moving each one's right anchor. The filled rect ends at
 * FullSize, the transition rect at that point plus the magnitude of transition plus projection,
 * and the empty rect at 1. SetState records the values and restarts the delay. Update then waits
 * transitionDelay seconds and shrinks TransitionSize toward zero each frame, redrawing only while
 * it changes.
 */
using UnityEngine;

namespace Slipways.General.UI;

/// <summary>
/// A progress bar spilt into three segments; the filled region, the transition bar,
/// and the free space.<br/>
/// Use <see cref="SetState"/> to control the bar.
/// </summary>
public class ThreeSegmentBar : MonoBehaviour
{
    public RectTransform? empty;
    public RectTransform? transition;
    public RectTransform? filled;
    
    public float transitionDelay = 0.2f;
    public float transitionSpeed = 0.9f;
    
    public float FullSize { get; private set; } = 1f;
    public float ProjectionSize { get; private set; }
    public float TransitionSize { get; private set; }

    public float RemainingDelay { get; private set; }
    
    private void Update()
    {
        if (LerpTransition()) UpdateBars();
    }

    public void SetState(float full, float projection = 0f, float transition = 0f)
    {
        FullSize = full;
        TransitionSize = transition;
        ProjectionSize = projection;
        RemainingDelay = transitionDelay;
        UpdateBars();
    }
    
    private bool LerpTransition()
    {
        if (RemainingDelay >= 0f)
        {
            RemainingDelay -= Time.deltaTime;
            return false;
        }
        if (TransitionSize != 0f)
        {
            // Lerp from 0 equals TransitionSize times speed^(dt·60). At 60 fps with speed 0.9 it
            // loses 10% per frame (0.5, 0.45, 0.405…), independent of frame rate.
            TransitionSize = Mathf.Lerp(0f, TransitionSize, Mathf.Pow(transitionSpeed, Time.deltaTime * 60f));
            // Snaps tiny values to zero so the lerp ends and Update stops redrawing.
            if (Mathf.Abs(TransitionSize) < 0.001f) TransitionSize = 0f;
            return true;
        }

        return false;
    }
    
    private void UpdateBars()
    {
        var beginning = FullSize;
        var mag = Mathf.Abs(TransitionSize + ProjectionSize);

        // A negative sum draws the segment back from FullSize. For example, full 0.6 with
        // transition -0.2 fills to 0.4 and draws the transition from 0.4 to 0.6.
        if (TransitionSize + ProjectionSize < 0f) beginning -= mag;
        
        SetBar(filled, beginning);
        SetBar(transition, beginning + mag);
        SetBar(empty, 1f);
    }

    /// <summary>
    /// Anchors are fractions of the parent's width, so the endpoints run from 0 to 1; only the x of
    /// anchorMax changes.
    /// </summary>
    private static void SetBar(RectTransform bar, float endpoint)
        => bar.anchorMax = new Vector2(endpoint, bar.anchorMax.y);
}
