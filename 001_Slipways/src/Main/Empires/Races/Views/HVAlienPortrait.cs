/*
 * Shows a race's portrait and its backdrop as a headless view. Spawn sets the race and the display
 * settings, then sizes the images from the race's assets combined with those settings. The
 * overload that takes an owning view discards the portrait when that owner is discarded. Both
 * images are hidden when the race has no portrait sprite.
 */
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Modding;
using Slipways.General.Modding.API;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using UnityEngine;
using UnityEngine.UI;
using Slipways.Toplevel.Persistent;

namespace Slipways.Main.Empires.Races.Views
{
  [UsesPrefab("Aliens/HVAlienPortrait")]
  public class HVAlienPortrait : HeadlessView
  {
    public Image portraitImage;
    public Image backdropImage;

    public class Settings
    {
      public float portraitScale = 1;
      public Vector2 backdropScale = Vector2.one;
    }

    private Settings _settings;
    public Race Race { get; private set; }

    public static HVAlienPortrait Spawn(ViewSystem views, Race race, Transform parent, Settings settings)
    {
      var portrait = views.SpawnHeadless<HVAlienPortrait>(parent);
      portrait.Setup(race, settings);
      return portrait;
    }

    public static HVAlienPortrait Spawn(View owner, Race race, Transform parent, Settings settings)
    {
      var hv = Spawn(owner.ViewSystem, race, parent, settings);
      // Ties the portrait's lifetime to the owner, so it is discarded right after the owner view.
      owner.ListenTo(View.Events.AfterViewDiscarded, () => hv.Discard(), hv);
      return hv;
    }

    private void Setup(Race race, Settings settings)
    {
      Race = race;
      _settings = settings;
      UpdatePortraitImage();
    }

    public void SetDarkened(bool darkened)
    {
      // Darkened portraits take the race's shadow colour; otherwise the sprite is left untinted.
      portraitImage.color = darkened ? Race.Assets.shadowColor : Color.white;
    }

    private void UpdatePortraitImage()
    {
      var assets = Race.Assets;
      // Hidden when the race has no assets or no portrait sprite; the backdrop follows this flag
      // below.
      portraitImage.enabled = assets?.portrait != null;
      if (portraitImage.enabled)
      {
        portraitImage.sprite = assets?.portrait;
        portraitImage.SetNativeSize();
        var rect = portraitImage.GetComponent<RectTransform>();
        // Size is scaled by both factors, but the offset only by the settings. Example: settings 2
        // and asset 1.5 give three times the native size and twice the asset offset.
        rect.sizeDelta *= _settings.portraitScale * assets.portraitScale;
        rect.anchoredPosition = assets.portraitOffset * _settings.portraitScale;
      }
      // The backdrop is scaled per axis by its own scale times the portrait scale.
      var scale = _settings.backdropScale * _settings.portraitScale;
      backdropImage.transform.localScale = new Vector3(scale.x, scale.y, 1);
      backdropImage.enabled = portraitImage.enabled;
    }
  }
}
