using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Buttons;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Views
{
  /// <summary>
  /// Tab button for the bottom HUD; which tab it opens, its hotkey and its tooltip key all follow
  /// from index.
  /// </summary>
  public class VTabButton : View<UIMTabHUD>, IUIAware, IHoverableView, IInteractionLayerMember, IGlobalKeyHandler, ITooltipped, ICursorOnHover, ISupportsPad
  {
    public RectTransform imageContainer;
    public Image highlight;
    public Image hover;
    public Image shadow;
    public Image icon;
    public float iconDepth = 5f;
    
    [Header("Badge")]
    public RectTransform badgeHolder;
    public Image badgeImage;
    public TMP_Text badgeText;
    public Color badgeNormalBG = Color.white;
    public Color badgeNormalFG = Color.black;
    public Color badgeImportantBG = Color.red;
    public Color badgeImportantFG = Color.white;

    public int index;
    
    /// <summary>
    /// Latches keep the last applied state and badge so animations and badge updates run only when
    /// the value actually changes.
    /// </summary>
    private Latch<StickyButtonState> _currentState = StickyButtonState.Neutral;
    private Latch<HUDBadge> _displayedBadge = default(HUDBadge);

    private Vector2 _iconNeutral;

    /// <summary>
    /// Only tabs 1 to 3 have hotkeys; other indices fall through to no binding.
    /// </summary>
    static readonly Dictionary<int, Setting<TwoSlotKeyBinding>> KeyBindingsForTabs = new Dictionary<int, Setting<TwoSlotKeyBinding>>()
    {
      {1, SettingKinds.KeyBuild},
      {2, SettingKinds.KeyTechnology},
      {3, SettingKinds.KeyInformation},
    };

    /// <summary>
    /// Every index a tab button uses must be listed here, or GenerateTooltip throws on the lookup.
    /// </summary>
    static readonly Dictionary<int, string> TabTooltips = new Dictionary<int, string>()
    {
      {0, "ingame_menu"},
      {1, "build"},
      {2, "technology"},
      {3, "information"},
      {4, "how_to_play"},
    };

    protected override void OnInitialize()
    {
      // The icon's layout position is captured once so hover and press offsets are always measured
      // from it, not from a mid-tween position.
      _iconNeutral = icon.GetComponent<RectTransform>().anchoredPosition;

      ListenTo(Hovering.Events.HoverChanged, ChangeState);
      Target.ListenTo(Model.Events.AfterChanged, ChangeState);
      // Runs once immediately so the button matches the current tab and badge before any event
      // fires.
      ChangeState();

      SetupGamepad();
    }

    private void ChangeState()
    {
      // WasNot stores the new value when it differs, so the following Value is already the new
      // state.
      if (_currentState.WasNot(DesiredState()))
      {
        AnimateTo(_currentState.Value);
      }

      if (_displayedBadge.WasNot(Target.Badge(index)))
      {
        ShowBadge(_displayedBadge.Value);
      }
    }

    private StickyButtonState DesiredState()
    {
      // An open tab takes priority over hover, so the pressed look stays while the pointer is over
      // it.
      if (Target.OpenedTabIndex == index)
        return StickyButtonState.Depressed;
      
      if (World.Only<Hovering>().IsHovered(this))
        return StickyButtonState.Hovered;

      return StickyButtonState.Neutral;
    }
    
    private void ShowBadge(HUDBadge badge)
    {
      // A null badge hides the holder; any other badge shows it.
      badgeHolder.gameObject.SetActive(badge != null);
      if (badge != null)
      {
        var fg = badge.important ? badgeImportantFG : badgeNormalFG;
        var bg = badge.important ? badgeImportantBG : badgeNormalBG;
        badgeImage.color = bg;
        badgeText.text = G.Templating.ProcessString(badge.text.WithColor(fg), null);

        if (badge.important)
        {
          // The flag keeps a second looping coroutine from starting when an important badge is
          // replaced by another important one.
          if (!_importantAnimRunning)
            StartCoroutine(CoAnimateImportant());
        }
        else
          BumpBadge();
      }
    }

    private Tween BumpBadge()
    {
      // The id mixes this instance's hash with a fixed string so only this button's badge bump is
      // killed, not its state tweens, which use this as their id.
      DOTween.Kill(GetHashCode() ^ "badge".GetHashCode());
      var transition = 0f;
      var rt = badgeImage.GetComponent<RectTransform>();
      return DOTween.To(() => transition, v =>
      {
        transition = v;
        // Bounce height fades over the 0.6 s tween: at v = 0.5 it is abs(sin(0.75 * pi)) * 0.5,
        // about 0.35, so 7 units up.
        var p = Mathf.Abs(Mathf.Sin(v * v * Mathf.PI * 3f) * (1f - v));
        rt.anchoredPosition = Vector2.up * p * 20f;
      }, 1f, 0.6f).SetId(GetHashCode() ^ "badge".GetHashCode());
    }

    bool _importantAnimRunning = false;
    /// <summary>
    /// Bumps an important badge every 2 s while the button is neutral, skips bumps while hovered,
    /// and stops once the badge is no longer important or the tab is open.
    /// </summary>
    private IEnumerator CoAnimateImportant()
    {
      _importantAnimRunning = true;
      while (true)
      {
        if (!(_displayedBadge.Value?.important ?? false) || _currentState.Value == StickyButtonState.Depressed)
        {
          _importantAnimRunning = false;
          yield break;
        }

        if (_currentState.Value == StickyButtonState.Neutral)
        {
          BumpBadge();
        }
        yield return new WaitForSeconds(2f);
      }
    }

    public InteractionLayer InteractionLayer => InteractionLayer.HUD;

    public UIResult Handle(UIEvent evt)
    {
      // A left click is consumed here so nothing beneath the HUD also gets it.
      if (evt is UIEMouseDown mouseDownEvent && mouseDownEvent.IsLeft)
      {
        ProcessClick();
        return UIResult.Handled;
      }

      if (evt is UIEKeyDown keyDownEvent)
      {
        var keyBindingSetting = KeyBindingsForTabs.GetOrDefault(index);
        if (keyBindingSetting != null)
        {
          var keyBinding = World.Only<UserSettings>().Get(keyBindingSetting);
          if (keyBinding.MatchesEvent(keyDownEvent))
          {
            // The key matched but hotkeys are disabled, so Abort is returned rather than Continue,
            // which would let other handlers see the key.
            if (!GameState.Current.LayerEnabled(InteractionLayer.Hotkeys))
              return UIResult.NotHandledPreventFurther;
              
            ProcessClick();
            return UIResult.Handled;
          }
        }
      }

      return UIResult.Ignored;
    }

    private void ProcessClick()
    {
      Target.ToggleTab(index);
      // Tooltips are dismissed so a tab's tooltip does not stay over the menu it just opened.
      Trigger(GameState.Events.TooltipsDismissed, Target);
    }

    public Tooltip GenerateTooltip()
    {
      var openTab = World.Any<UIMTabHUD>()?.OpenedTab;
      // No tooltips while any tab is open, because they would cover the open menu.
      if (openTab != null)
      {
        return Tooltip.Empty;
      }
      string text = ("ui.bottom_tab." + TabTooltips[index]).L();
      var keyBinding = KeyBindingsForTabs.GetOr(index, null);
      if (keyBinding != null)
      {
        var primary = keyBinding.Grab(World).PrimaryKey;
        if (primary != null)
        {
          text += KeyLabels.HotKeyTag(primary);
        }
      }

      // Tabs 0 and 4 sit at the ends and use a smaller tooltip offset than the middle tabs.
      var raise = index == 0 || index == 4;
      var tooltip = Tooltip.With(text, direction: Tooltip.Direction.Up, offset: Vector2.up * (raise ? 30f : 40f));
      tooltip.stayOnTop = true;
      return tooltip;
    }

    public MouseCursor Cursor => MouseCursor.PointyHand;

    private void AnimateTo(StickyButtonState state)
    {
      // Kills unfinished state tweens so a fast hover and press cannot leave two tweens driving
      // the same property.
      DOTween.Kill(this);
      if (state == StickyButtonState.Hovered || state == StickyButtonState.Neutral)
      {
        var hoverAlpha = state == StickyButtonState.Hovered ? 1f : 0f;
        var iconRaise = state == StickyButtonState.Hovered ? 3f : 0f;

        hover.DoAlpha(hoverAlpha).SetId(this);
        highlight.DoAlpha(0f).SetId(this);
        // Undoes the 5-unit drop from the depressed state.
        imageContainer.DoAnchoredMove(Vector3.zero).SetId(this);
        shadow.DoAlpha(1f).SetId(this);
        icon.DoAnchoredMove(_iconNeutral + Vector2.up * iconRaise).SetEase(Ease.OutSine).SetId(this);
      }
      else if (state == StickyButtonState.Depressed)
      {
        // This move has no id, so the DOTween.Kill(this) call does not stop it.
        imageContainer.DoAnchoredMove(Vector3.down * 5f);
        highlight.DoAlpha(1f).SetId(this);
        hover.DoAlpha(0f).SetId(this);
        shadow.DoAlpha(0f).SetId(this);
        
        // The icon overshoots to twice iconDepth, then settles at iconDepth in 0.2 s: with the
        // default 5, it goes to 10 down, then back to 5.
        DOTween.Sequence().Append(icon.DoAnchoredMove(_iconNeutral + Vector2.down * iconDepth * 2f).SetEase(Ease.OutSine)).Append(icon.DoAnchoredMove(_iconNeutral + Vector2.down * iconDepth, 0.2f).SetEase(Ease.InSine)).SetId(this);
      }
    }
    
    public PadAware PadLogic { get; private set; }
    
    private void SetupGamepad()
    {
      PadLogic = PadAware.Setup(this, pa =>
      {
        pa.SupportsHover();
        // The hover image is used as the gamepad focus transform.
        pa.Transform(hover.transform);
        pa.Button(0).Hint("open").Do(ProcessClick);
      });
    }
  }
}
