/*
 * Draws the text tag under a node, listing its needs and products as inline sprites, and resolves
 * a tooltip for each icon. UpdateView asks the active view mode for the needs, offers and flags to
 * show. It turns them into text, or hands them to an industry's custom formatter, animates the tag
 * when it becomes shown, and raises TextChanged. While the tag is hovered, a coroutine maps each
 * rendered resource sprite back to its need or product. Every frame it then picks the sprite
 * nearest the mouse as the tooltip target, raising TooltipChanged when the target changes.
 */
using DG.Tweening;
using Meve.Enums;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.General.GameData;
using Slipways.General.Templates;
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Routes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views
{
	public class VNodeTag : View<INode>, IHoverableView, ITooltipped
	{
		/// <summary>
		/// Both latches hold the previous value so WasNot can detect changes; the tag starts as not
		/// shown, so the first update that shows it animates.
		/// </summary>
		private Latch<bool> _shown = false;
		private Latch<TooltipTarget> _targeted = null;
		/// <summary>
		/// Rebuilt at the start of each hover, with one entry per matched resource sprite.
		/// </summary>
		private List<TooltipTarget> _tooltipLookup = new List<TooltipTarget>();

		[Serializable]
		public class Setting
		{
			public string key;
			public float smallestSize;
			public float furthestZoom;
			public float disappearsAt;
		}

		public static class Events
		{
			public static readonly Event<string> TextChanged = new Event<string>(nameof(TextChanged));
		}

		public Setting[] settings;
		public TextMeshProUGUI text;
		public VCZoomAdapter zoom;
		public CanvasGroup group;

		public INode Node => Target;

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
		}

		protected override void OnInitialize()
		{
			// Pins the tag below the node's main view, one object radius down.
			Services.Get<CanvasService>().StickTogether(
				GetComponent<RectTransform>(),
				Target.MainView.transform,
				Vector3.down * Target.NodeView.ObjectRadius
			);
			ListenTo(Hovering.Events.HoverChanged, (Action<bool>)WhenHoverChanges, this);
		}

		public void ChangeSetting(string key)
		{
			// First throws if no setting has this key. A disappearsAt of zero or less disables the
			// fade group and falls back to a threshold of 10.
			var setting = settings.First(s => s.key == key);
			zoom.highZoom = setting.furthestZoom;
			zoom.highSize = setting.smallestSize;
			zoom.disappearingGroup = group;
			group.enabled = setting.disappearsAt > 0;
			zoom.disappearThreshold = setting.disappearsAt > 0 ? setting.disappearsAt : 10f;
		}

		public void UpdateView()
		{
			// The tag is shown if the node has any need or product, or if its industry defines a
			// custom tag formatter even when it has none.
			bool shown = Node.Needs.Count > 0 || Node.Products.Count > 0;
			shown = shown || Node.Industry?.Kind.Rules.infoNodeTag != null;
			gameObject.SetActive(shown);
			if(shown)
			{
				var (needed, offered, flags) = World.Only<ViewModes>().ActiveMode.GenerateTag(Node);
				var custom = Node.Industry?.Kind.Rules.infoNodeTag;
				var tagText = ResourceText.StringifyInputOutput(
					needed, offered,
					ResourceText.InputTagSpacing, ResourceText.OutputTagSpacing,
					flags
				);
				if(custom != null)
				{
					// The custom formatter replaces the default text, but its helpers are built
					// from the same needs, offers and flags.
					tagText = custom(Node, new CustomNodeTagFns(needed, offered, flags));
				}

				text.text = tagText;
			}

			// Animate in when shown goes from false to true.
			if(_shown.WasNot(shown) && shown)
			{
				AnimateIn();
			}

			// Raised on every update, even when the tag is hidden or its text is unchanged.
			Trigger(Events.TextChanged, text.text);
		}

		public class CustomNodeTagFns
		{
			private DisplayedResource[] _needs, _products;
			private ResourceIOFlags _flags;

			public CustomNodeTagFns(DisplayedResource[] needs, DisplayedResource[] products, ResourceIOFlags flags)
			{
				_needs = needs;
				_products = products;
				_flags = flags;
			}

			public string NeedsText() => ResourceText.StringifyResources(_needs, ResourceText.InputTagSpacing);
			/// <summary>
			/// Keeps only needs drawn in normal style, which StandardNodeTag gives to met needs.
			/// </summary>
			public string OnlySuppliedNeeds() => ResourceText.StringifyResources(_needs.Where(n => n.flags == ResourceDisplayFlags.NormalStyle), ResourceText.InputTagSpacing);
			public string ProductsText() => ResourceText.StringifyResources(_products, ResourceText.OutputTagSpacing);

			public string DefaultText() => ResourceText.StringifyInputOutput(
				_needs, _products, ResourceText.InputTagSpacing, ResourceText.OutputTagSpacing, _flags
			);
			
			public string Plus() => "<sprite name=\"plus\">";
			public string Arrow() => "<sprite name=\"arrow\">";
			public string CountedResource(int count, Resource resource) => TextStyle.ResourceCount.Apply(count.ToString()) + resource.SpriteText;
			public string CountedResource(string count, Resource resource) => TextStyle.ResourceCount.Apply(count) + resource.SpriteText;
		}

		public static (DisplayedResource[] needed, DisplayedResource[] offered, ResourceIOFlags flags) StandardNodeTag(INode node)
		{
			// Each need expands to ImportCount identical icons, with at least one. For example,
			// ImportCount 3 gives three icons, which BuildTooltipLookup matches as copies 0, 1 and
			// 2. The resource falls back from MetWith to AskingFor to the "?" resource.
			var needsShown = node.Needs.SelectMany(n =>
			{
				var r = new DisplayedResource()
				{
					resource = n.MetWith ?? n.AskingFor ?? StackedDataDriven<Resource>.All["?"],
					icon = n.Icon,
					flags = n.IsMet ? ResourceDisplayFlags.NormalStyle : ResourceDisplayFlags.GrayedOut
				};
				return Enumerable.Repeat(r, n.ImportCount > 1 ? n.ImportCount : 1);
			}).ToArray();
			var productsShown = TidyProducts(node.Products).Select(ShowProduct).ToArray();

			// When any product is not real, the lock flag goes on the last shown product,
			// whichever product that is.
			if(!node.Products.All(p => p.IsReal) && productsShown.Length > 0)
			{
				productsShown[^1].flags |= ResourceDisplayFlags.Locked;
			}

			var ioFlags = ResourceIOFlags.NormalStyle;
			return (needsShown, productsShown, ioFlags);
		}

		public static (DisplayedResource[] needed, DisplayedResource[] offered, ResourceIOFlags flags) OnlyMissingAndSurplusTag(INode node)
		{
			// Only unmet needs are kept, with one icon each.
			var needsShown = node.Needs.Where(n => !n.IsMet).Select(n =>
			{
				return new DisplayedResource()
				{
					resource = n.MetWith ?? n.AskingFor ?? StackedDataDriven<Resource>.All["?"],
					icon = n.Icon,
					flags = ResourceDisplayFlags.HalfDimmed
				};
			}).ToArray();
			var productsShown =
				TidyProducts(node.Products).
				Where(p => p.IsAvailable && p.Resource.IsExportable).
				Select(ShowProduct).
				ToArray();

			var ioFlags = ResourceIOFlags.AlwaysShowArrow;
			return (needsShown, productsShown, ioFlags);
		}

		/// <summary>
		/// Groups runs of adjacent products that share a resource and moves the unavailable ones to
		/// the front of their run, yielding lazily. For example, A available, A unavailable, B
		/// gives A unavailable, A available, B. Because each unavailable product is inserted at
		/// index 0, unavailable products end up in reverse order among themselves.
		/// </summary>
		public static IEnumerable<Product> TidyProducts(IEnumerable<Product> original)
		{
			Resource current = null;
			List<Product> ofCurrentType = new List<Product>();
			foreach(var p in original)
			{
				if(p.Resource != current)
				{
					foreach(var op in ofCurrentType)
					{
						yield return op;
					}
					ofCurrentType.Clear();
					current = p.Resource;
				}

				if(p.IsAvailable)
				{
					ofCurrentType.Add(p);
				}
				else
				{
					ofCurrentType.Insert(0, p);
				}
			}
			foreach(var op in ofCurrentType)
			{
				yield return op;
			}
		}

		private static DisplayedResource ShowProduct(Product p)
		{
			// Later checks override earlier ones, so a route offer makes a product invisible even
			// if it is unavailable or not real.
			var flags = ResourceDisplayFlags.NormalStyle;
			if(!p.IsAvailable || p.Resource == Resource.Unknown)
			{
				flags = ResourceDisplayFlags.GrayedOut;
			}
			if(!p.IsReal)
			{
				flags = ResourceDisplayFlags.HalfDimmed;
			}
			if(p.HasElement<RouteOffer>())
			{
				flags = ResourceDisplayFlags.Invisible;
			}
			return new DisplayedResource()
			{
				resource = p.Resource,
				icon = p.Resource.Icon,
				flags = flags
			};
		}

		private void AnimateIn()
		{
			// The scale restarts at 0 and eases out to 1 over 0.15 seconds.
			zoom.LayeredScale = 0;
			DOTween.To(() => zoom.LayeredScale, v => zoom.LayeredScale = v, 1f, 0.15f).SetEase(Ease.OutQuad);
		}

		public UIResult Handle(Meve.Worlds.UI.Events.UIEvent evt)
		{
			return new UIResult();
		}

		public Tooltip GenerateTooltip()
		{
			// _targeted is set by UpdateTooltipTarget; a null target yields an empty tooltip.
			var tooltip = GenerateTooltipFor(_targeted.Value);
			tooltip.delay = 0.3f;
			return tooltip;
		}

		private void WhenHoverChanges(bool hovered)
		{
			if(hovered)
			{
				StartCoroutine(KeepTooltipCorrect());
			}
		}

		private IEnumerator KeepTooltipCorrect()
		{
			// The lookup is built once per hover, and the loop then retargets every frame until
			// hovering ends.
			BuildTooltipLookup();

			var hovering = World.Only<Hovering>();
			while(hovering.IsHovered(this))
			{
				UpdateTooltipTarget();
				yield return null;
			}
		}
		
		private void UpdateTooltipTarget()
		{
			var mousePos = (Vector2)Input.mousePosition;
			// Picks the lookup entry whose anchor is closest to the mouse position.
			var closest = _tooltipLookup.MinByOrDefault(tuple => Vector2.Distance(mousePos, tuple.anchor));
			
			if(_targeted.WasNot(closest))
			{
				Trigger(Tooltip.Events.TooltipChanged, this);
			}
		}
		
		private void BuildTooltipLookup()
		{
			_tooltipLookup.Clear();
			// The order must match the tag text: every need first, then every product, as
			// StandardNodeTag emits them.
			var needs = Target.Needs.Cast<object>().Concat(Target.Products).ToArray();
			// When in the "show what you want and need" mode,
			// products that aren't sent out are not available for tooltips.
			if(World.Only<ViewModes>().ActiveMode?.ViewID == "needs_products")
			{
				needs = needs.Where(o =>
				{
					if(o is Need n) return !n.IsMet;
					if(o is Product p) return p.IsAvailable && p.Resource.IsExportable;
					return false;
				}).ToArray();
			}
			var info = text.textInfo.characterInfo;
			var transform = text.transform;
			int resourceIndex = 0;
			int copy = 0;
			// Walks rendered characters and resources in step. A sprite that doesn't match the
			// current resource's icon advances to the next resource and retries the same
			// character, so resources without a matching sprite are passed over.
			for(int charIndex = 0; charIndex < info.Length && resourceIndex < needs.Length; charIndex++)
			{
				var c = info[charIndex];
				if(c.elementType != TMP_TextElementType.Sprite)
				{
					continue;
				}
				var spriteName = c.spriteAsset.spriteCharacterTable[c.spriteIndex].name;
				switch(spriteName)
				{
					case "arrow":
					case "locked":
					case "plus":
						continue;
				}

				var target = needs[resourceIndex];
				bool correctIcon = false;
				if(target is Need n)
				{
					correctIcon = n.Icon == spriteName;
				}
				else if(target is Product p)
				{
					correctIcon = p.Resource.Icon == spriteName;
				}
				if(!correctIcon)
				{
					resourceIndex++;
					copy = 0;
					// Retry this character against the next resource.
					charIndex--;
					continue;
				}

				// The centre of the glyph box in the text's local space is kept as the tooltip
				// offset, and its transformed point is the anchor.
				var vChar3 = (c.bottomLeft + c.topRight) * 0.5f;
				var offset = (Vector2)vChar3;
				vChar3 = transform.TransformPoint(vChar3);

				_tooltipLookup.Add(new TooltipTarget()
				{
					anchor = vChar3,
					needOrProduct = target,
					offset = offset,
					copy = copy,
				});

				// A product takes one sprite, while a need takes ImportCount sprites; for example,
				// ImportCount 2 records copies 0 and 1 before moving on.
				if(target is Product)
				{
					resourceIndex++;
					copy = 0;
					continue;
				}
				else if(target is Need n2 && copy + 1 >= n2.ImportCount)
				{
					resourceIndex++;
					copy = 0;
					continue;
				}

				copy++;
			}
		}

		private class TooltipTarget
		{
			public Vector2 anchor;
			public object needOrProduct;
			public Vector2 offset;
			public int copy;
		}

		#region Tooltip generation

		private Tooltip GenerateTooltipFor(TooltipTarget target)
		{
			if(target == null)
			{
				return Tooltip.Empty;
			}
			
			// The tooltip opens downward, 10 units below the glyph centre.
			var offset = Vector2.down * 10 + target.offset;

			if(target.needOrProduct is Need n)
			{
				// Passes copy so the need tooltip knows which of the repeated icons is under the
				// mouse.
				return Tooltip.With(TooltipResolving.NeedTooltip(n, target.copy), -1, Tooltip.Direction.Down, offset);
			}
			if(target.needOrProduct is Product p)
			{
				return Tooltip.With(TooltipResolving.ProductTooltip(p), -1, Tooltip.Direction.Down, offset);
			}
			return Tooltip.Empty;
		}

		#endregion
	}
}
