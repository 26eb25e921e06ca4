/*
 * Sets a star image's sprite from an icon key and scales it uniformly by size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Stats;

public class BlkBigStar : MonoBehaviour
{
  public Image starImage;

  public void SetIcon(string icon, float size)
  {
    starImage.sprite = General.G.IconResolver.Resolve(icon);
    starImage.transform.localScale = size * Vector3.one;
  }
}
